/*
 * Defines one call that shows a message box and returns the button chosen.
 */
using System.Windows;

namespace lanbenia.wpfbase.messages;

public interface IMessageService
{
    MessageBoxResult Show(string message, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None);
}
