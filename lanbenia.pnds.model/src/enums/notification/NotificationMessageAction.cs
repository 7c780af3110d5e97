namespace lanbenia.pnds.model.enums.notification;

/// <summary>
/// What opening a notification does: only log it, or navigate to the error list.
/// </summary>
public enum NotificationMessageAction
{
    Log = 0,
    NavigateToErrorList
}
