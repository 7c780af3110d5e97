/*
 * Message carrying the NprjFile of a template to remove.
 */
using lanbenia.pnds.model.files;

namespace lanbenia.pnds.service.files.messages;

public class RemoveTemplateMessage
{
    public NprjFile File { get; }

    public RemoveTemplateMessage(NprjFile file) => File = file;
}
