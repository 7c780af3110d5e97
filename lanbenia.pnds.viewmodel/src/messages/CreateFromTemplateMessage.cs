/*
 * Message that pairs a project file with a template path; both can be reassigned after
 * construction.
 */
using lanbenia.pnds.model.files;

namespace lanbenia.pnds.viewmodel.messages;

public class CreateFromTemplateMessage(NprjFile file, string templatePath)
{
    public string TemplatePath { get; set; } = templatePath;
    public NprjFile File { get; set; } = file;
}
