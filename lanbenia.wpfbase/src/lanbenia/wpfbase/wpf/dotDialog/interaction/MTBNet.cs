using System.Windows;
using lanbenia.wpfbase.dialogs;

namespace lanbenia.wpfbase.wpf.dotDialog.interaction
{
    /// <summary>
    /// Short calls for the message boxes of a view model: a warning or an error with an OK button.
    /// </summary>
    public static class MTBNet
    {
        public static MessageBoxResult ShowWarning(string message, string caption)
        {
            return MessageBoxHelper.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static MessageBoxResult ShowError(string message, string caption)
        {
            return MessageBoxHelper.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
