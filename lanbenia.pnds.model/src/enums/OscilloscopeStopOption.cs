namespace lanbenia.pnds.model.enums;

/// <summary>
/// When an oscilloscope recording stops.
/// </summary>
public enum OscilloscopeStopOption : byte
{
    Timed = 0,
    Manually,
    WhenBuffersAreFilled,
    WhenStartTriggerFalse
}
