/*
 * An empty class with no fields, so only its type carries meaning.
 */
namespace lanbenia.wpfbase.messages
{
    public class CloseMainWindowMessage
    {
        public CloseMainWindowMessage() { }
    }
}
