namespace lanbenia.pnds.model.enums;

/// <summary>
/// What a system of the project is doing. Count closes the list and counts as no activity.
/// </summary>
public enum SystemState
{
    Undefined,
    NoActivity,
    Running,
    Stopped,
    Disconnected,
    Error,
    TestModus,
    NanoJProgram,
    Count,
}
