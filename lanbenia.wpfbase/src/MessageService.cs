/*
 * Implements the message-box interface by passing each argument straight to MessageBoxHelper and
 * returning its result.
 */
using System.Windows;
using lanbenia.wpfbase.dialogs;

namespace lanbenia.wpfbase.messages;

public class MessageService : IMessageService
{
    /// <summary>
    /// Callers going through the interface get the interface's default values, not these.
    /// </summary>
    public MessageBoxResult Show(string message, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
    {
        return MessageBoxHelper.Show(message, caption, button, icon);
    }
}
