/*
 * Carries a NanoJ file together with its new text content; the constructor sets both, and both
 * stay settable.
 */
using lanbenia.pnds.model.parameters.complex.nanoj;

namespace lanbenia.pnds.viewmodel.modules.nanoj.codeeditor
{
    public class FileContentChangedMessage
    {
        public NanoJFile File { get; set; }
        public string Content { get; set; }

        public FileContentChangedMessage(NanoJFile file, string content)
        {
            File = file;
            Content = content;
        }
    }
}
