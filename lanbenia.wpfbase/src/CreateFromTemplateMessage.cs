/*
 * Pairs a project file with a template path; both properties stay settable after construction.
 */
using lanbenia.pnds.model.files;

namespace lanbenia.wpfbase.messages
{
    public class CreateFromTemplateMessage
    {
        public CreateFromTemplateMessage(NprjFile file, string templatePath)
        {
            File = file;
            TemplatePath = templatePath;
        }

        public string TemplatePath { get; set; }
        public NprjFile File { get; set; }
    }
}
