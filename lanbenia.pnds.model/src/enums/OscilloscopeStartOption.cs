namespace lanbenia.pnds.model.enums;

/// <summary>
/// When an oscilloscope recording starts.
/// </summary>
public enum OscilloscopeStartOption : byte
{
    Manually = 0,
    AsSoonAsStopped,
    Step,
    FirstSample
}
