namespace lanbenia.techbase.interfaces
{
    /// <summary>
    /// Data that is identified by a unique id.
    /// </summary>
    public interface IUniqueData
    {
        Guid ID { get; }
    }
}
