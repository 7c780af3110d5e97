/*
 * Reply to an open-file request, holding the Windows Forms dialog result and the file name.
 */
using System.Windows.Forms;

namespace lanbenia.pnds.viewmodel.messages.responses;

public class OpenFileDialogMessageResponse(DialogResult result, string dialogFileName)
{
    public DialogResult DialogResult { get; set; } = result;

    public string FileName { get; set; } = dialogFileName;
}
