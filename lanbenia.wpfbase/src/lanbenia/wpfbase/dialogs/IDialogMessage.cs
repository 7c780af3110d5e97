using System;

namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// Message boxes for information, warnings, errors and questions, shown over the main window.
    /// </summary>
    public interface IDialogMessage
    {
        void ShowInfo(string message, string caption);

        void ShowWarning(string message, string caption);

        void ShowError(string message, string caption);

        void ShowError(Exception exception, string caption);

        /// <summary>
        /// True when the user answers Yes.
        /// </summary>
        bool ShowQuestion(string message, string caption);

        MessageBoxCustomResult ShowQuestionWithCancel(string message, string caption);
    }
}
