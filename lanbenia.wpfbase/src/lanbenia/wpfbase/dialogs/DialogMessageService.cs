/*
 * Maps each kind of message onto one MessageBoxHelper call with a fixed button set and icon, then
 * turns the returned MessageBoxResult into the answer the caller needs. Information, warning and
 * error boxes return nothing. A Yes/No question returns a bool, and a question with Cancel returns
 * a MessageBoxCustomResult.
 */
using System;
using System.Windows;

namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// Shows each message through <see cref="MessageBoxHelper"/>, so it may be called from any
    /// thread.
    /// </summary>
    public class DialogMessageService : IDialogMessage
    {
        public void ShowInfo(string message, string caption)
        {
            MessageBoxHelper.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void ShowWarning(string message, string caption)
        {
            MessageBoxHelper.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public void ShowError(string message, string caption)
        {
            MessageBoxHelper.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowError(Exception exception, string caption)
        {
            // Only the exception's Message is shown, so its type and stack trace are dropped; a
            // null exception throws here before any box appears.
            ShowError(exception.Message, caption);
        }

        public bool ShowQuestion(string message, string caption)
        {
            // Any result other than Yes gives false, including No and a box closed another way.
            return MessageBoxHelper.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// A box closed without an answer counts as Cancel.
        /// </summary>
        public MessageBoxCustomResult ShowQuestionWithCancel(string message, string caption)
        {
            switch (MessageBoxHelper.Show(message, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
            {
                case MessageBoxResult.Yes:
                    return MessageBoxCustomResult.Yes;
                case MessageBoxResult.No:
                    return MessageBoxCustomResult.No;
                default:
                    return MessageBoxCustomResult.Cancel;
            }
        }
    }
}
