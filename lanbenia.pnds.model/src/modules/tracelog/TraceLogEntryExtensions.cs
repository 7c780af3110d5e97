using System.Collections.Generic;

namespace lanbenia.pnds.model.modules.tracelog
{
    /// <summary>
    /// A trace log entry travels as a dictionary of named texts.
    /// </summary>
    public static class TraceLogEntryExtensions
    {
        private static readonly string[] EntryKeys = { "Timestamp", "Device", "LogLevel", "LogMessage" };

        /// <summary>
        /// True when the entry holds every key the trace log shows.
        /// </summary>
        public static bool IsValidStructureOfTraceLogEntry(this Dictionary<string, string> entry)
        {
            if (entry == null)
            {
                return false;
            }
            foreach (string key in EntryKeys)
            {
                if (!entry.ContainsKey(key))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
