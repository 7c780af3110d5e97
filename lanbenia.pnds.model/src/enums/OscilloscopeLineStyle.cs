namespace lanbenia.pnds.model.enums;

/// <summary>
/// How the samples of a channel are joined.
/// </summary>
public enum OscilloscopeLineStyle : byte
{
    Linear = 0
}
