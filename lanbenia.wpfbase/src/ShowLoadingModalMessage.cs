/*
 * Contains no fields; sending an instance conveys meaning through its type only.
 */
namespace lanbenia.wpfbase.messages
{
    public class ShowLoadingModalMessage
    {
        public ShowLoadingModalMessage() { }
    }
}
