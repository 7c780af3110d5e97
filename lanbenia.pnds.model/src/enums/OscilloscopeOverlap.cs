namespace lanbenia.pnds.model.enums;

/// <summary>
/// How many earlier curves stay shown beside a new recording; Stop shows none.
/// </summary>
public enum OscilloscopeOverlap : byte
{
    Stop = 0,
    Ch1 = 1
}
