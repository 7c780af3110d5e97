namespace lanbenia.pnds.model.enums;

/// <summary>
/// How often a moving test runs: once, endlessly, or a defined number of cycles.
/// </summary>
public enum MovingTestLoopType
{
    Once = 0,
    Endless,
    Defined
}
