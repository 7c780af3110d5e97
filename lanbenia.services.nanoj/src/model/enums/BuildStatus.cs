namespace lanbenia.services.nanoj.model.enums;

/// <summary>
/// Ok is the starting value in BuildResult; Error is set by AddError.
/// </summary>
public enum BuildStatus
{
    Ok,
    Error,
    Success,

    // The spelling the service compares with; the same value as Success.
    SUCCESS = Success,
}
