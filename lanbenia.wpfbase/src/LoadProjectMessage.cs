/*
 * Wraps one NprjFile given to the constructor; the File property stays settable afterwards.
 */
using lanbenia.pnds.model.files;

namespace lanbenia.wpfbase.messages
{
    public class LoadProjectMessage
    {
        public NprjFile File { get; set; }

        public LoadProjectMessage(NprjFile file)
        {
            File = file;
        }
    }
}
