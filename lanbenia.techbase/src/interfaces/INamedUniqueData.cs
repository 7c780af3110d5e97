namespace lanbenia.techbase.interfaces
{
    /// <summary>
    /// Uniquely identified data that also carries a name.
    /// </summary>
    public interface INamedUniqueData : IUniqueData
    {
        string Name { get; }
    }
}
