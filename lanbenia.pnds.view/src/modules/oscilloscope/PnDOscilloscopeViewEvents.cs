/*
 * Declares delegate signatures for oscilloscope view events: view-port changes, time-tick changes
 * and mouse moves.
 */
using lanbenia.pnds.viewmodel.modules.oscilloscope;

namespace lanbenia.pnds.view.modules.oscilloscope
{
    /// <summary>
    /// Passes only the sender, with no event arguments.
    /// </summary>
    public delegate void ViewPortChangedEventHandler(object sender);

    public delegate void TimeTicksChangedEventHandler(object sender, TimeTicksChangedEventArgs e);

    public delegate void MouseMovedEventHandler(object sender, MouseMovedEventArgs e);

}
