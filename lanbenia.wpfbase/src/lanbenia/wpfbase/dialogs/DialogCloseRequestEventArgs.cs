using System;

namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// A view model's request to close its dialog, with the result the dialog returns.
    /// </summary>
    public class DialogCloseRequestEventArgs : EventArgs
    {
        public DialogCloseRequestEventArgs(bool? dialogResult)
        {
            DialogResult = dialogResult;
        }

        public bool? DialogResult { get; }
    }
}
