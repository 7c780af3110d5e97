namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// Implemented by all classes which are supported to be stored in the project repository.
    /// </summary>
    public interface IPnDEntity
    {
        /// <summary>
        /// Returns a SQL query string that is used to get a DB entry by id
        /// </summary>
        /// <param name="id">the DB entry id</param>
        /// <returns>a SQL query string</returns>
        public string GetByIdQuery(string id);
        /// <summary>
        /// Returns a SQL query string that is used to get alls DB entries of current type
        /// </summary>
        /// <returns>a SQL query string</returns>
        public string GetAllQuery();
        /// <summary>
        /// Returns a SQL query string that is used to get alls DB entries of current type by owner id
        /// </summary>
        /// <param name="ownerID">the owner id</param>
        /// <returns>a SQL query string</returns>
        public string GetByOwnerIdQuery(string ownerID);
        /// <summary>
        /// Returns a SQL query string that is used to insert a DB entry
        /// </summary>
        /// <returns>a SQL query string</returns>
        public string InsertQuery();
        /// <summary>
        /// Returns a SQL query string that is used to update a DB entry
        /// </summary>
        /// <returns>a SQL query string</returns>
        public string UpdateQuery();
        /// <summary>
        /// Returns a SQL query string that is used to delete a DB entry by id
        /// </summary>
        /// <param name="id">the DB entry id</param>
        /// <returns>a SQL query string</returns>
        public string DeleteQuery(string id);
        /// <summary>
        /// Returns a SQL query string that is used to delete a DB entry by owner id
        /// </summary>
        /// <param name="ownerID">the owner id</param>
        /// <returns>a SQL query string</returns>
        public string DeleteByOwnerIdQuery(string ownerID);
    }
}
