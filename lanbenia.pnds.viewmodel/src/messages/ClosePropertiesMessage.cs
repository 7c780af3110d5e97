/*
 * Message with no data, so the type itself is the whole signal.
 */
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.messages;

public class ClosePropertiesMessage
{
    public ClosePropertiesMessage()
    {
    }
}
