using System;
using lanbenia.pnds.model.enums;

namespace lanbenia.pnds.service.autosetup;

/// <summary>
/// A measurement of one autosetup attempt.
/// Self-contained - the logger writes it without consulting the controller again,
/// so no identification can go stale or come back empty on the way to the log.
/// </summary>
public sealed record AutosetupTimingRecord(
    AutosetupDeviceInfo Device,
    AutosetupResult Result,
    AutosetupObservations Observations,
    DateTimeOffset StartTime,
    DateTimeOffset EndTime,
    TimeSpan AutosetupDuration,
    TimeSpan DialogDuration,
    TimeSpan TotalDuration)
{
    /// <summary>
    /// Subtraction is unclamped; a dialog marked with timestamps outside the run could make this
    /// negative.
    /// </summary>
    public TimeSpan TotalWithoutDialogDuration => TotalDuration - DialogDuration;
}
