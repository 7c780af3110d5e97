using System.Windows;
using Microsoft.Win32;

namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// Opens the standard Windows file dialogs, owned by the main window when there is one.
    /// </summary>
    public class FileDialogService : IFileDialogService
    {
        public string ShowSaveFileDialog(string fileName, string filter)
        {
            SaveFileDialog dialog = new SaveFileDialog { FileName = fileName };
            if (filter != null)
            {
                dialog.Filter = filter;
            }

            return DialogDispatcher.Invoke(() =>
            {
                Window owner = Application.Current?.MainWindow;
                bool? result = owner != null && owner.IsLoaded ? dialog.ShowDialog(owner) : dialog.ShowDialog();
                return result == true ? dialog.FileName : null;
            });
        }
    }
}
