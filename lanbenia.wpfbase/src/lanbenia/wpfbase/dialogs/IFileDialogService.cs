namespace lanbenia.wpfbase.dialogs
{
    public interface IFileDialogService
    {
        /// <summary>
        /// Asks where to save a file; null when the user cancels. A null filter leaves the dialog
        /// filter unset.
        /// </summary>
        string ShowSaveFileDialog(string fileName, string filter);
    }
}
