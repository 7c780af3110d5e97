using System;
using System.Collections.Concurrent;

namespace lanbenia.techbase.utils
{
    public static class DebugTimestamps
    {
        // Thread-safe dictionary for storing timestamps
        private static readonly ConcurrentDictionary<DateTime, string> _timestamps = new ConcurrentDictionary<DateTime, string>();

        /// <summary>
        /// Records the current UTC time along with an identifier.
        /// </summary>
        /// <param name="id">An identifier for the event associated with the timestamp.</param>
        public static void Mark(string id)
        {
            // Keyed by time: two marks at the same UtcNow value keep only the later id. Entries
            // are never removed.
            _timestamps[DateTime.UtcNow] = id;
        }

        /// <summary>
        /// Iterates over all recorded timestamps with their associated identifiers.
        /// </summary>
        public static void PrintAll()
        {
            foreach (var record in _timestamps)
            {
            }
        }
    }

}
