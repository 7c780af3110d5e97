using System.ComponentModel;

namespace lanbenia.pnds.model.modules.tracelog
{
    /// <summary>
    /// The levels of a trace log entry, named as the device library reports them; Undefined is the
    /// filter that lets every level through.
    /// </summary>
    public enum TraceLogLevel
    {
        [Description("Undefined")]
        Undefined,
        [Description("Trace")]
        Trace,
        [Description("Debug")]
        Debug,
        [Description("Info")]
        Info,
        [Description("Warning")]
        Warning,
        [Description("Error")]
        Error,
        [Description("Critical")]
        Critical
    }

    /// <summary>
    /// Limits of the trace log view.
    /// </summary>
    public static class TraceLogViewExtension
    {
        /// <summary>
        /// The most entries the view shows; the oldest goes when another comes.
        /// </summary>
        public const int MaxLogEntriesPerPage = 100;
    }
}
