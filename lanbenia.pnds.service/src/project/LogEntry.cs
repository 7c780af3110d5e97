/*
 * Holds one log line. ToString gives "[Level] HH:mm:ss.fff", a tab and the Message, such as
 * "[Info] 14:03:07.125" followed by the text, and leaves out Device and the date.
 */
using System;

namespace lanbenia.pnds.service.project;

public class LogEntry
{
    public DateTime Timestamp { get; set; }
    public string Device { get; set; }
    public string Level { get; set; }
    public string Message { get; set; }
    public override string ToString()
    {
        return $"[{Level}] {Timestamp.ToString("HH:mm:ss.fff", System.Threading.Thread.CurrentThread.CurrentUICulture)}\t{Message}";
    }
}
