namespace lanbenia.techbase.interfaces
{
    /// <summary>
    /// Marks an object whose loaded data can be repaired when it is incomplete.
    /// </summary>
    public interface IRepairable
    {
    }
}
