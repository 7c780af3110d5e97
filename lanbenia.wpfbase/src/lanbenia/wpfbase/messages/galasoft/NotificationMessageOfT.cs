namespace lanbenia.wpfbase.messages.galasoft
{
    /// <summary>
    /// A message that carries a value together with a notification string.
    /// </summary>
    public class NotificationMessage<T>
    {
        public NotificationMessage(T content, string notification)
        {
            Content = content;
            Notification = notification;
        }

        public T Content { get; }

        public string Notification { get; }
    }
}
