/*
 * Message with three flags, all false by default, that receivers read.
 */
namespace lanbenia.pnds.viewmodel.messages;

public class OpenGuidedStartupWindowMessage
{
    public bool IsOpened { get; set; } = false;

    public bool IsCreating { get; set; }

    public bool FromProjectTree { get; set; }
}
