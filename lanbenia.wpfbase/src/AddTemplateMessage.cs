/*
 * Carries one file path string, set once by the constructor and read-only afterwards.
 */
namespace lanbenia.wpfbase.messages
{
    public class AddTemplateMessage
    {
        public AddTemplateMessage(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

    }
}
