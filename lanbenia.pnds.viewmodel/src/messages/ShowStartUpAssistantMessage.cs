/*
 * Message with no data, so the type itself is the whole signal.
 */
namespace lanbenia.pnds.viewmodel.messages;

public class ShowStartUpAssistantMessage
{
    public ShowStartUpAssistantMessage()
    {
    }
}
