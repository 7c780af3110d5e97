/*
 * Has no data or members besides the constructor; its type alone is the signal.
 */
namespace lanbenia.wpfbase.messages
{
    public class CloseStartupAssistantMessage
    {
        public CloseStartupAssistantMessage() { }
    }
}
