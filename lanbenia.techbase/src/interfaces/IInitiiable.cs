namespace lanbenia.techbase.interfaces
{
    /// <summary>
    /// Marks an object that initializes itself after it was created.
    /// </summary>
    public interface IInitiiable
    {
    }
}
