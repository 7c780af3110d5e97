namespace lanbenia.pnds.service.autosetup;

/// <summary>
/// Abstract autosetup timing logging so the orchestrator can be unit tested
/// with the real <c>AutosetupTimingLogger</c> or a no-op stub. Implementations
/// own their own serialisation (e.g. a <c>lock</c>) so concurrent calls from
/// the autosetup path and the background <c>TelemetryProductVersionUploader</c>
/// cannot race on the shared <see cref="System.IO.StreamWriter"/>.
/// </summary>
public interface IAutosetupTimingLogger
{
    /// <summary>
    /// Lets callers skip building a record when logging is off.
    /// </summary>
    bool IsEnabled { get; }
    /// <summary>
    /// Implementations serialise concurrent writes themselves, so callers need no lock of their
    /// own.
    /// </summary>
    void Write(AutosetupTimingRecord record);
}
