/*
 * Pairs a window's type with its display state so both travel together as one message.
 */
namespace lanbenia.pnds.viewmodel.messages
{
    public class WindowStateMessage
    {
        public System.Type WindowType { get; set; }
        public WindowStateInformation State { get; set; }
    }

    public enum WindowStateInformation
    {
        Minimized, Maximized, Normal, Integrated, Separated, Closed
    }
}
