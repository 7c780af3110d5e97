namespace lanbenia.techbase.delegates
{
    /// <summary>
    /// Receives a log message together with the time it was raised.
    /// </summary>
    public delegate void MessageHandler(DateTime timestamp, string message);
}
