using lanbenia.pnds.service.project;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace lanbenia.pnds.service.ts
{
    /// <summary>
    /// The device library's logging callback: each log line it hands in is raised as a trace log
    /// entry (Timestamp, Device, LogLevel, LogMessage, Logger).
    /// </summary>
    public class TraceLogCallback : Nlc.NlcLoggingCallback
    {
        public event NanolibLoggingHandler NanolibLogging;

        /// <summary>
        /// Called by the device library; time_since_epoch is in milliseconds.
        /// </summary>
        public override void callback(string payload_str, string formatted_str, string logger_name, uint log_level, ulong time_since_epoch, ulong thread_id)
        {
            DateTime time = DateTimeOffset.FromUnixTimeMilliseconds((long)time_since_epoch).LocalDateTime;
            var item = new Dictionary<string, string>
            {
                { "Timestamp", time.ToString(System.Threading.Thread.CurrentThread.CurrentUICulture) },
                { "Device", string.Empty },
                { "LogLevel", ((Nlc.LogLevel)log_level).ToString() },
                { "LogMessage", payload_str ?? formatted_str ?? string.Empty },
                { "Logger", logger_name ?? string.Empty },
            };
            NanolibLogging?.Invoke(item);
        }
    }
}
