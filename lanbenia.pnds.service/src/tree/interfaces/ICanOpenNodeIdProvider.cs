/*
 * Provides a CANopen node id as a byte, and subscription handling for listeners to node id
 * changes.
 */
using lanbenia.pnds.service.tree.dataentries;

namespace lanbenia.pnds.service.tree.interfaces
{
    public interface ICanOpenNodeIdProvider
    { 
        byte CanOpenNodeId { get; }

        void Subscribe(ICanOpenNodeIdChangeListiner listiner);

        void Unsubscribe(ICanOpenNodeIdChangeListiner listiner);
    }
}
