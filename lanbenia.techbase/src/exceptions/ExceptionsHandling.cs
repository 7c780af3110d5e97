using Serilog;

namespace lanbenia.techbase.exceptions.ExceptionsHandling
{
    /// <summary>
    /// Central handling of exceptions that would otherwise go unhandled (for example the entry of a
    /// SafeCallThread): they are logged and the process goes on.
    /// </summary>
    public static class ExceptionsHandling
    {
        /// <summary>
        /// Logs the exception with its stack trace.
        /// </summary>
        /// <param name="exception">The caught exception.</param>
        public static void HandleException(Exception exception)
        {
            Log.Error(exception, "Unhandled exception: {Message}", exception.Message);
        }
    }
}
