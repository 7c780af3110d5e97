namespace lanbenia.pnds.model.enums;

/// <summary>
/// Mark drawn at each sample of a channel.
/// </summary>
public enum OscilloscopeMarkStyle : byte
{
    None = 0,
    CircleMark
}
