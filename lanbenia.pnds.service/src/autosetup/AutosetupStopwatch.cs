/*
 * Times one autosetup attempt through a TimeProvider. StartNew records the local start time and a
 * timestamp, the Mark methods stamp the end of the autosetup and the start and end of the dialog,
 * and Stop turns these into an AutosetupTimingRecord. Every mark is optional, and an unset one
 * falls back to the stop timestamp.
 */
using System;
using lanbenia.pnds.model.enums;

namespace lanbenia.pnds.service.autosetup;

/// <summary>
/// Measures one autosetup attempt. The error dialog is kept apart so the time an
/// operator spent reading it can be subtracted.
/// </summary>
public sealed class AutosetupStopwatch
{
    private readonly TimeProvider _timeProvider;
    private readonly DateTimeOffset _startTime;
    private readonly long _startTimestamp;

    /// <summary>
    /// Null means the step was never marked; marking it again overwrites the earlier stamp.
    /// </summary>
    private long? _autosetupEndTimestamp;
    private long? _dialogStartTimestamp;
    private long? _dialogEndTimestamp;

    private AutosetupStopwatch(TimeProvider timeProvider)
    {
        _timeProvider = timeProvider;
        // Only for the record's start time; every duration is computed from timestamps.
        _startTime = timeProvider.GetLocalNow();
        _startTimestamp = timeProvider.GetTimestamp();
    }

    public static AutosetupStopwatch StartNew(TimeProvider timeProvider)
    {
        ArgumentNullException.ThrowIfNull(timeProvider);

        return new AutosetupStopwatch(timeProvider);
    }

    /// <summary>set right after the autosetup services returned - before a possible error dialog</summary>
    public void MarkAutosetupEnd() => _autosetupEndTimestamp = _timeProvider.GetTimestamp();

    public void MarkDialogStart() => _dialogStartTimestamp = _timeProvider.GetTimestamp();

    public void MarkDialogEnd() => _dialogEndTimestamp = _timeProvider.GetTimestamp();

    public AutosetupTimingRecord Stop(AutosetupResult result, AutosetupDeviceInfo device, AutosetupObservations observations)
    {
        var endTimestamp = _timeProvider.GetTimestamp();
        var endTime = _timeProvider.GetLocalNow();

        // Without MarkAutosetupEnd, the autosetup duration equals the total.
        var autosetupEndTimestamp = _autosetupEndTimestamp ?? endTimestamp;
        var autosetupDuration = _timeProvider.GetElapsedTime(_startTimestamp, autosetupEndTimestamp);

        // A dialog started at 3 s but never ended is counted up to Stop, so Stop at 5 s gives 2 s.
        // Without MarkDialogStart it is zero, even if MarkDialogEnd was called.
        var dialogDuration = _dialogStartTimestamp is { } dialogStart
            ? _timeProvider.GetElapsedTime(dialogStart, _dialogEndTimestamp ?? endTimestamp)
            : TimeSpan.Zero;

        var totalDuration = _timeProvider.GetElapsedTime(_startTimestamp, endTimestamp);

        return new AutosetupTimingRecord(device ?? AutosetupDeviceInfo.Empty, result, observations ?? AutosetupObservations.Empty,
            _startTime, endTime, autosetupDuration, dialogDuration, totalDuration);
    }
}
