namespace lanbenia.pnds.model.enums;

/// <summary>
/// Outcome of starting or stopping the NanoJ program on a device: what the device's start
/// command returns, and the faults the NanoJ commands report.
/// </summary>
public enum NanoJProgramStatus
{
    Unknown,
    NanoJUploaded,
    NanoJAlreadyUploaded,
    NanoJRunning,
    NanoJProgramAlreadyRunning,
    MultipleStart,
    UnableToStop,
    IsInErrorState
}
