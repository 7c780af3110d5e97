/*
 * Message with no data, so the type itself is the whole signal.
 */
#nullable disable
namespace lanbenia.pnds.viewmodel.messages;

public class ShowLoadingModalMessage
{
    public ShowLoadingModalMessage()
    {
    }
}
