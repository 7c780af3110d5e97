using System.Globalization;
using lanbenia.pnds.service.ts;

namespace lanbenia.pnds.tests.viewmodel.modules;

// The trace log: NanoLib hands each log line to the device's TraceLogCallback, whose entry
// TraceLogService passes on to TraceLogViewModel, which reads its Timestamp (parsed in the UI
// culture), Device, LogLevel and LogMessage. The view model activates messaging (WPF here) and the
// stand-in device writes no log lines, so the callback is called as NanoLib calls it.
[Collection("nanolib")]
public class TraceLogTests
{
    [Fact]
    public void ALogLineBecomesAnEntryWithTheFieldsTheTraceLogReads()
    {
        var time = new DateTimeOffset(2026, 3, 4, 5, 6, 7, TimeSpan.Zero);
        Dictionary<string, string>? entry = null;
        using var callback = new TraceLogCallback();
        callback.NanolibLogging += item => entry = item;

        callback.callback("read 0x6041:00", "[warning] read 0x6041:00", "nanolib.canopen", (uint)Nlc.LogLevel.Warning, (ulong)time.ToUnixTimeMilliseconds(), 1);

        Assert.NotNull(entry);
        Assert.True(DateTime.TryParse(entry["Timestamp"], Thread.CurrentThread.CurrentUICulture, out DateTime parsed));
        Assert.Equal(time.LocalDateTime, parsed);
        Assert.Equal(("", "Warning", "read 0x6041:00"), (entry["Device"], entry["LogLevel"], entry["LogMessage"]));
    }
}
