/*
 * A request message whose reply is an OpenFileDialogMessageResponse; it carries the start folder,
 * file filter and restore-directory flag as read-only fields.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using lanbenia.wpfbase.messages.responces;

namespace lanbenia.wpfbase.messages
{
    public class OpenFileDialogMessage : RequestMessage<OpenFileDialogMessageResponse>
    {
        public readonly string InitialDirectory;
        public readonly string Filter;
        public readonly bool RestoreDirectory;
        /// <summary>
        /// Only initialDirectory is required: filter defaults to null and restoreDirectory to
        /// false.
        /// </summary>
        public OpenFileDialogMessage(string initialDirectory, string filter = null, bool restoreDirectory = false)
        {
            InitialDirectory = initialDirectory;
            Filter = filter;
            RestoreDirectory= restoreDirectory;
        }
    }
}
