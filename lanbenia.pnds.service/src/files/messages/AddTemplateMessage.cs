/*
 * Message carrying the file path of a template to add.
 */
namespace lanbenia.pnds.service.files.messages;

public class AddTemplateMessage
{
    public AddTemplateMessage(string filePath) => FilePath = filePath;

    public string FilePath { get; }
}
