namespace lanbenia.techbase.exceptions.ExceptionsHandling
{
    /// <summary>
    /// The data of a caught exception: the exception and its message, from which an error code can be
    /// extracted.
    /// </summary>
    public class ExceptionData
    {
        public ExceptionData(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public string Message => Exception.Message;
    }
}
