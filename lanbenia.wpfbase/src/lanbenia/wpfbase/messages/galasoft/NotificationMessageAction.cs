using System;

namespace lanbenia.wpfbase.messages.galasoft
{
    /// <summary>
    /// A notification whose recipient answers by executing the sender's callback with a value.
    /// </summary>
    public class NotificationMessageAction<T>
    {
        private readonly Action<T> _callback;

        public NotificationMessageAction(string notification, Action<T> callback)
        {
            Notification = notification;
            _callback = callback;
        }

        public string Notification { get; }

        public void Execute(T value)
        {
            _callback?.Invoke(value);
        }
    }
}
