namespace lanbenia.pnds.model.enums;

/// <summary>
/// How the values of a channel are shown: as integers, hexadecimal, or one bit of the value.
/// </summary>
public enum OscilloscopeDataFormat : byte
{
    Integer = 0,
    Hex,
    Bit
}
