using lanbenia.pnds.service.comm;

namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// Delegate for handling NanoJ status changed events.
    /// </summary>
    /// <param name="eventArgs"><see cref="NanoJStatusChangedEventArgs"/>Information about the status change event.</param>
    public delegate void NanoJStatusChangedHandler(NanoJStatusChangedEventArgs eventArgs);
}
