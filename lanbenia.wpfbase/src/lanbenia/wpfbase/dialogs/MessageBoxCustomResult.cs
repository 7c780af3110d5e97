namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// The answer to a question that can also be cancelled.
    /// </summary>
    public enum MessageBoxCustomResult
    {
        Yes,
        No,
        Cancel
    }
}
