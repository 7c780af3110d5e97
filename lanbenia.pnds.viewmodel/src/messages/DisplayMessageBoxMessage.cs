/*
 * Defines a request message asking a recipient to show a WPF message box and reply with its
 * MessageBoxResult. The title defaults to empty, the buttons to OK and the icon to Information.
 */
using System.Windows;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace lanbenia.pnds.viewmodel.messages
{
    public class DisplayMessageBoxMessage : RequestMessage<MessageBoxResult>
    {
        public readonly string Message;
        public readonly string Title;
        public readonly MessageBoxButton Button;
        public readonly MessageBoxImage Image;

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
