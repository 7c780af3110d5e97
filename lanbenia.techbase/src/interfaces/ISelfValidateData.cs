namespace lanbenia.techbase.interfaces
{
    /// <summary>
    /// Marks data that validates its own values.
    /// </summary>
    public interface ISelfValidateData
    {
    }
}
