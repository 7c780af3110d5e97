/*
 * Notification record whose text fields start empty rather than null; Timestamp defaults to
 * DateTime.MinValue and Action and Type to their zero enum values until set.
 */
using lanbenia.pnds.model.enums.notification;

namespace lanbenia.pnds.model.modules.notification;

public class NotificationMessage
{
    public string Title { get; set; } = string.Empty;

    public string Content { get; set; } = string.Empty;

    public string Details { get; set; } = string.Empty;

    public bool IsRead { get; set; }
    public System.DateTime Timestamp { get; set; }
    public NotificationMessageAction Action { get; set; }
    public NotificationMessageType Type { get; set; }
}
