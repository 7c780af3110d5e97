namespace lanbenia.services.nanoj.model.enums;

/// <summary>
/// Severity of a BuildMessage; Info is its default.
/// </summary>
public enum NanoJConsoleMessageType
{
    Info,
    Warning,
    Error,
}
