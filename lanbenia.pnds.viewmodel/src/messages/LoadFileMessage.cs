/*
 * Message with a file location and content, both empty strings rather than null by default.
 */
namespace lanbenia.pnds.viewmodel.messages;

public class LoadFileMessage
{
    public string FileLocation { get; set; } = string.Empty;

    public string FileContent { get; set; } = string.Empty;
}
