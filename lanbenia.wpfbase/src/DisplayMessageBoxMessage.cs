/*
 * A request message whose reply is a MessageBoxResult; its read-only fields hold the text, title,
 * buttons and icon.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Windows;

namespace lanbenia.wpfbase.messages
{
    public class DisplayMessageBoxMessage : RequestMessage<MessageBoxResult>
    {
        public readonly string Message;
        public readonly string Title;
        public readonly MessageBoxButton Button;
        public readonly MessageBoxImage Image;

        /// <summary>
        /// Only the message is required; the others default to an empty title, an OK button and an
        /// Information icon.
        /// </summary>
        public DisplayMessageBoxMessage(
            string message,
            string title = "",
            MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage image = MessageBoxImage.Information)
        {
            Message = message;
            Title = title;
            Button = button;
            Image = image;
        }
    }
}
