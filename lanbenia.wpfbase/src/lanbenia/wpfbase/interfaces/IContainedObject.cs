namespace lanbenia.wpfbase.interfaces
{
    /// <summary>
    /// An object placed in a container.
    /// </summary>
    public interface IContainedObject
    {
        /// <summary>
        /// The container holding this object, or null.
        /// </summary>
        object Container { get; }
    }
}
