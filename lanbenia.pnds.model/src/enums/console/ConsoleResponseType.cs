namespace lanbenia.pnds.model.enums.console;

/// <summary>
/// Kind of a console response line.
/// </summary>
public enum ConsoleResponseType
{
    Info = 0,
    Warning,
    Error
}
