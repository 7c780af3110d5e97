namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// Implemented by data entries that must update themselves before the structure is saved.
    /// </summary>
    public interface IProcessableBeforeSaving
    {
        /// <summary>
        /// Provides a callback mechanism so that data entries can process a structure before its serialization and persistence in the data storage
        /// </summary>
        /// <param name="sender">The current structure in which this callback is triggered</param>
        void ProcessBeforeSave(DataStructure sender = null);
    }
}
