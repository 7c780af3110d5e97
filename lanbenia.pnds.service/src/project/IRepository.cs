using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.moduleentries;
using System.Collections.Generic;

namespace lanbenia.pnds.service.project
{
    /// <summary>
    /// Donates a crud blueprint for all types of database entities
    /// </summary>
    /// <typeparam name="T">The data entities base type wich should be forwarded to the database</typeparam>
    public interface IRepository<T>
    {
        #region IRepository Methods
        /// <summary>
        /// Creates the database store before any other member of the repository is used.
        /// </summary>
        public void CreateDatabase();

        /// <summary>
        /// Returns a single entity specified by the entities id from the database
        /// </summary>
        /// <typeparam name="V">Specifies the data entities type which should be returned</typeparam>
        /// <param name="id">The id of the entity wich should be returned</param>
        /// <returns>The entity specified by <paramref name="id"/> of Type <typeparamref name="V"/> from the database</returns>
        public T GetByID<V>(string id) where V : T;

        /// <summary>
        /// Returns every stored entity of type V.
        /// </summary>
        public ICollection<T> GetAll<V>() where V : T;

        /// <summary>
        /// Returns only the entities of type V whose owner id is ownerID.
        /// </summary>
        public ICollection<T> GetAll<V>(string ownerID) where V : T;

        /// <summary>
        /// Two overloads: insert one entity, or insert a list of them.
        /// </summary>
        public void Insert(T entity);

        public void Insert(List<T> entities);

        /// <summary>
        /// Updates an existing entity in place.
        /// </summary>
        public void Update(T entity);

        /// <summary>
        /// Applies a change to one structure as a set of removals and a set of additions.
        /// </summary>
        public void Update(List<T> removed, List<T> added, string structureID);

        /// <summary>
        /// Deletes a single entity specified by the entities id from the database
        /// </summary>
        /// <typeparam name="V">Specifies the data entities type which should be deleted</typeparam>
        /// <param name="id">The id of the entity wich should be deleted</param>
        public void Delete<V>(string id) where V : T;
        #endregion
    }
}
