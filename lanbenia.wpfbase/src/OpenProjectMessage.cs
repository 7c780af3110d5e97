/*
 * Carries no data; its type alone identifies what the message means.
 */
namespace lanbenia.wpfbase.messages
{
    public class OpenProjectMessage
    {
        public OpenProjectMessage() { }
    }
}
