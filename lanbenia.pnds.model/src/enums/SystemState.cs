namespace lanbenia.pnds.model.enums;

/// <summary>
/// What a system of the project is doing. Count closes the list and counts as no activity.
/// Autosetup and SystemUpdating (a firmware or bootloader update) are the states the autosetup and
/// firmware update controls set while they run; a moving test sets Running.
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
    Autosetup,
    SystemUpdating,
    Count,
}
