/*
 * An empty class whose instances carry no data beyond their type.
 */
namespace lanbenia.wpfbase.messages
{
    public class ShowStartUpAssistantMessage
    {
        public ShowStartUpAssistantMessage() { }
    }

}
