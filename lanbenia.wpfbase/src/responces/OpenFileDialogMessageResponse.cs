/*
 * Pairs the WinForms DialogResult of a file dialog with the chosen file name; both fields stay
 * public and writable.
 */
using System.Windows.Forms;

namespace lanbenia.wpfbase.messages.responces
{
    public class OpenFileDialogMessageResponse
    {
        public string FileName;
        public DialogResult DialogResult;

        public OpenFileDialogMessageResponse(DialogResult result, string dialogFileName)
        {
            FileName = dialogFileName;
            DialogResult = result;
        }
    }
}
