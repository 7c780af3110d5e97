/*
 * Empty apart from a parameterless constructor; the type itself is the whole message.
 */
namespace lanbenia.wpfbase.messages
{
    public class HideStartUpAssistantMessage
    {
        public HideStartUpAssistantMessage() { }
    }

}
