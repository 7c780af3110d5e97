namespace lanbenia.services.nanoj.model.enums;

/// <summary>
/// Severity of a BuildMessage; Info is its default.
/// </summary>
public enum NanoJConsoleMessageType
{
    Info,
    Warning,
    Error,

    // Other spellings the service and view model use for the same values; declared after the
    // first ones, so ToString still gives Info, Warning and Error.
    INFO = Info,
    Information = Info,
    WARNING = Warning,
    ERROR = Error,
}
