/*
 * Holds no state, so receivers can act on the message type alone.
 */
namespace lanbenia.wpfbase.messages
{
    public class HideBusyIndicatorMessage
    {
        public HideBusyIndicatorMessage() { }
    }
}
