namespace lanbenia.pnds.service.autosetup;

/// <summary>
/// How an autosetup run ended.
/// </summary>
public enum AutosetupResult
{
    Completed,
    Stopped,
    Cancelled,
    NotConnected,
    Error,
}
