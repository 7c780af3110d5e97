/*
 * Checks two things about threads built by SafeCallThread.Create. The entry receives the argument
 * given to Run. An exception thrown by the entry is written as an error event through Serilog's
 * static Log.Logger rather than escaping the thread.
 */
using lanbenia.techbase.threading;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace lanbenia.pnds.tests.techbase;

public class SafeCallThreadTests
{
    /// <summary>
    /// Emit is called on the throwing thread while the test reads Events on its own, so both sides
    /// lock the list.
    /// </summary>
    private sealed class Capture : ILogEventSink
    {
        public List<LogEvent> Events { get; } = new();

        public void Emit(LogEvent logEvent)
        {
            lock (Events)
            {
                Events.Add(logEvent);
            }
        }
    }

    [Fact]
    public void EntryRunsOnItsThreadAndAnExceptionFromItIsLoggedInsteadOfEndingTheProcess()
    {
        object received = null;
        Thread withParameter = SafeCallThread.Create(parameter => received = parameter);
        withParameter.Run("move");
        withParameter.Join();
        Assert.Equal("move", received);

        // Unhandled on a thread this would end the test process; ExceptionsHandling logs it instead.
        var capture = new Capture();
        // The static logger is swapped for one that writes into Capture. It is restored in
        // finally, so later tests get the previous logger back even if Run or Join throws.
        ILogger previous = Log.Logger;
        Log.Logger = new LoggerConfiguration().WriteTo.Sink(capture).CreateLogger();
        var fault = new InvalidOperationException("motor fault");
        try
        {
            Thread throwing = SafeCallThread.Create(() => throw fault);
            throwing.Run();
            throwing.Join();
        }
        finally
        {
            Log.Logger = previous;
        }

        lock (capture.Events)
        {
            Assert.Contains(capture.Events, e => e.Level == LogEventLevel.Error && e.Exception == fault);
        }
    }
}
