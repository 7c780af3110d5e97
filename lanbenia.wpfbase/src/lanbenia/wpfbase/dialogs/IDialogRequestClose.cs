using System;

namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// A view model that can ask the dialog showing it to close.
    /// </summary>
    public interface IDialogRequestClose
    {
        event EventHandler<DialogCloseRequestEventArgs> CloseRequested;
    }
}
