using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Serilog;
using ConfigAppConfig = lanbenia.pnds.core.AppConfig;

namespace lanbenia.pnds.service.autosetup;

/// <summary>
/// Writes one markdown log file per session under the logs folder, next to the daily
/// log. A session is the lifetime of one logger instance - not one calendar day.
/// Everything is appended, so a process that dies in the middle of an autosetup
/// still leaves the measurements of the finished tests behind.
///
/// In admin mode only.
/// </summary>
public sealed class AutosetupTimingLogger : IAutosetupTimingLogger
{
    /// <summary>only the files this service wrote - the daily logs share the folder</summary>
    public const string LogFileNameInfix = "autosetup-testing";

    private const string TimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
    private const string DateFormat = "yyyy-MM-dd";
    private const string LogFileExtension = ".md";

    /// <summary>Enough to ride out a restart race - a file name is unique for good.</summary>
    internal const int MaxCreateAttempts = 10;

    /// <summary>
    /// The quotation block reminds anyone sharing the file to remove the identifications.
    /// </summary>
    internal static readonly string FileHeader =
        string.Join(Environment.NewLine,
            "# Autosetup timing log",
            "",
            "> This log contains serial numbers and bus addresses (e.g. IP addresses) of the tested controllers.",
            "> Remove them before sharing the log outside Lanbenia.",
            "",
            "");

    private readonly object _writeLock = new();
    private readonly Func<bool> _isEnabled;
    private readonly Func<string> _logsFolder;
    private readonly TimeProvider _timeProvider;
    private string? _logFileName;

    public AutosetupTimingLogger()
        : this(() => ConfigAppConfig.IsAdminMode, () => ConfigAppConfig.Paths.LogsFolder, TimeProvider.System)
    {
    }

    internal AutosetupTimingLogger(Func<bool> isEnabled, Func<string> logsFolder, TimeProvider timeProvider)
    {
        _isEnabled = isEnabled ?? throw new ArgumentNullException(nameof(isEnabled));
        _logsFolder = logsFolder ?? throw new ArgumentNullException(nameof(logsFolder));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    /// <summary>just for tests - null until the first measurement was written</summary>
    internal string? LogFileName => _logFileName;

    public bool IsEnabled => _isEnabled();

    public void Write(AutosetupTimingRecord record)
    {
        if (record == null)
        {
            return;
        }

        try
        {
            if (!IsEnabled)
            {
                return;
            }

            var folder = _logsFolder();
            if (string.IsNullOrWhiteSpace(folder))
            {
                Log.Warning("Autosetup timing: logs folder is not configured, measurement not written.");
                return;
            }

            // The lock keeps concurrent writes of one instance from creating two session files or
            // interleaving entries.
            lock (_writeLock)
            {
                // EVERY write - so a folder removed while the service is running
                // is created again instead of failing all further measurements
                Directory.CreateDirectory(folder);

                // The file name is fixed on the first successful write and reused for the whole
                // session; a failed create leaves it null so the next write tries again.
                _logFileName ??= CreateLogFile(folder);

                File.AppendAllText(
                    Path.Combine(folder, _logFileName),
                    Format(record) + Environment.NewLine + Environment.NewLine);
            }
        }
        catch (Exception ex)
        {
            // All failures end here, so a logging problem never reaches the autosetup caller.
            Log.Error(ex, "Autosetup timing: could not write measurement to {LogFileName}.", _logFileName);
        }
    }

    private string CreateLogFile(string folder)
    {
        var prefix = _timeProvider.GetLocalNow().ToString(DateFormat, CultureInfo.InvariantCulture)
                     + "-" + LogFileNameInfix + "-";

        // Numbered after the sessions that were already there, so several instances
        // still get distinct files. Nothing in between is reclaimed: a number stays
        // spent for good.
        var lastSessionNumber = Directory.EnumerateFiles(folder, prefix + "*.md")
                                         .Select(path => SessionNumberPattern.Match(Path.GetFileName(path)))
                                         .Where(match => match.Success)
                                         .Select(match => ParseSessionNumber(match.Groups["number"].Value))
                                         .DefaultIfEmpty(0)
                                         .Max();

        // Long arithmetic so a last number of int.MaxValue still yields a valid next name.
        return CreateSessionFile(folder, prefix, lastSessionNumber + 1L);
    }

    /// <summary>
    /// The file is created by NAME and a taken name is tried again with the next one -
    /// the existence-test and the create in two statements would let two instances
    /// that enumerated the folder at the same moment hijack each other's file and
    /// interleave two log-texts.
    /// </summary>
    internal static string CreateSessionFile(string folder, string prefix, long firstSessionNumber)
    {
        for (var attempt = 0; attempt < MaxCreateAttempts; attempt++)
        {
            var fileName = prefix + (firstSessionNumber + attempt).ToString(CultureInfo.InvariantCulture) + LogFileExtension;
            var path = Path.Combine(folder, fileName);

            try
            {
                // CreateNew fails when the name exists, making existence check and creation one
                // atomic step; ReadWrite sharing lets the file be read while appended.
                using var stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.ReadWrite);
                using var writer = new StreamWriter(stream);
                writer.Write(FileHeader);

                return fileName;
            }
            catch (IOException) when (File.Exists(path))
            {
                // somebody else created it first - move on to the next name
            }
        }

        // After ten taken names the write fails and the next measurement starts the search again.
        throw new IOException($"Autosetup timing: no free log file name after {MaxCreateAttempts} attempts.");
    }

    private static int ParseSessionNumber(string digits) =>
        int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out var number) ? number : 0;

    /// <summary>
    /// The pattern matches the infix literally, so renaming LogFileNameInfix needs this pattern
    /// changed as well; the timeout bounds matching on odd file names.
    /// </summary>
    private static readonly Regex SessionNumberPattern = new(
        @"^\d{4}-\d{2}-\d{2}-autosetup-testing-(?<number>\d+)\.md$",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase,
        TimeSpan.FromSeconds(1));

    internal static string Format(AutosetupTimingRecord record)
    {
        // Invariant culture so the log reads the same on every machine locale.
        var culture = CultureInfo.InvariantCulture;
        var device = record.Device ?? AutosetupDeviceInfo.Empty;
        var observations = record.Observations ?? AutosetupObservations.Empty;

        var lines = new[]
        {
            $"## Autosetup {record.Result} - {record.StartTime.ToString(TimeFormat, culture)}",
            string.Empty,
            "- Device: " + FormatValue(device.DeviceName),
            "- Serial number: " + FormatValue(device.SerialNumber),
            "- Firmware: " + FormatValue(device.FirmwareBuildId),
            "- Nanolib device id: " + FormatValue(device.NanolibDeviceId),
            $"- Result: {record.Result}",
            "- Completed: " + FormatYesNo(observations.Completed),
            "- Start: " + record.StartTime.ToString(TimeFormat, culture),
            "- End: " + record.EndTime.ToString(TimeFormat, culture),
            "- Autosetup: " + FormatSeconds(record.AutosetupDuration),
            "- Dialog: " + FormatSeconds(record.DialogDuration),
            "- Total: " + FormatSeconds(record.TotalDuration),
            "- Total without dialog: " + FormatSeconds(record.TotalWithoutDialogDuration),
        };

        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// The values come from the controller - not from us. They are fenced
    /// with inline code so a name like "**bold**" or a backtick cannot turn the line
    /// into markdown.
    /// </summary>
    private static string FormatValue(string? value)
    {
        // Null, empty and whitespace-only values all print as unknown in italics.
        if (string.IsNullOrWhiteSpace(value))
        {
            return "_unknown_";
        }

        var sanitized = new StringBuilder(value.Length);
        // Line endings become spaces first so a value cannot break the list item across lines.
        foreach (var ch in value.ReplaceLineEndings(" "))
        {
            switch (ch)
            {
                case '`':
                    // a backtick would close the inline code and render the rest as markdown
                    sanitized.Append('\'');
                    break;

                // Remaining control characters such as tabs also become spaces.
                case var c when char.IsControl(c):
                    sanitized.Append(' ');
                    break;

                default:
                    sanitized.Append(ch);
                    break;
            }
        }

        // Trim after replacement, so a value of only line breaks yields empty backticks rather
        // than unknown.
        return $"`{sanitized.ToString().Trim()}`";
    }

    private static string FormatYesNo(bool? value) =>
        value == null ? "_unknown_" : (value.Value ? "yes" : "no");

    /// <summary>
    /// Invariant culture keeps a dot as separator, e.g. 9.3 s prints as 9.300 s.
    /// </summary>
    private static string FormatSeconds(TimeSpan duration) =>
        $"**{duration.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture)} s**";
}
