namespace lanbenia.wpfbase.messages.galasoft
{
    /// <summary>
    /// A message that carries only a notification string; recipients tell messages apart by it.
    /// </summary>
    public class NotificationMessage
    {
        public NotificationMessage(string notification)
        {
            Notification = notification;
        }

        public string Notification { get; }
    }
}
