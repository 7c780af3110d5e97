/*
 * Generic request message carrying a project file that is fixed at construction. The sender picks
 * the reply type T.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using lanbenia.pnds.model.files;

namespace lanbenia.pnds.viewmodel.messages;

public class ProjectFileOperationRequestMessage<T>(NprjFile file) : RequestMessage<T>
{
    public NprjFile ProjectFile { get; private set; } = file;
}
