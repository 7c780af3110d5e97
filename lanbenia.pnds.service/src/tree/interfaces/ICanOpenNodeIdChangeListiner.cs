using System;

namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// Something that wants to hear when a CANopen node id changes.
    /// </summary>
    public interface ICanOpenNodeIdChangeListiner
    {
        /// <summary>
        /// Action invoked on all subscribed listiners when Node id of connected device changes.
        /// </summary>
        Action CanOpenNodeIdChangeAction { get; }
    }
}
