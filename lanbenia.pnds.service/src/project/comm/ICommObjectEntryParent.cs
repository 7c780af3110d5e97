/*
 * Lets a parent of comm object entries expose a queued flag and a lock object.
 */
using lanbenia.pnds.service.od; using lanbenia.pnds.service.project.messages;

namespace lanbenia.pnds.service.project.comm
{
    public interface ICommObjectEntryParent
    {
        bool IsQueued { get; }

        object Lock { get; }
    }
}
