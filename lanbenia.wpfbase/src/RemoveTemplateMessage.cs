/*
 * Carries a single NprjFile, fixed at construction because the property is get-only.
 */
using lanbenia.pnds.model.files;

namespace lanbenia.wpfbase.messages
{
    public class RemoveTemplateMessage
    {
        public NprjFile File { get;  }

        public RemoveTemplateMessage(NprjFile file)
        {
            File = file;
        }
    }
}
