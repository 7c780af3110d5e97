namespace lanbenia.pnds.model.enums.notification;

/// <summary>
/// Severity of a user notification.
/// </summary>
public enum NotificationMessageType
{
    Warning = 0,
    Danger
}
