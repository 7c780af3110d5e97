/*
 * A generic request message whose reply type T is chosen by the user of the type; it carries one
 * NprjFile, set only in the constructor.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using lanbenia.pnds.model.files;

namespace lanbenia.wpfbase.messages
{
    public class ProjectFileOperationRequestMessage<T> : RequestMessage<T>
    {
        public NprjFile ProjectFile { get; private set; }

        public ProjectFileOperationRequestMessage(NprjFile file)
        {
            ProjectFile = file;
        }

    }
}
