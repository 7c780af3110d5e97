/*
 * Wraps a PnDSystem, set by the constructor and settable afterwards, as the message's only data.
 */
using lanbenia.pnds.service.tree;

namespace lanbenia.pnds.service.project;

public class NanoJNotAvailableForSystemMessage
{
    public PnDSystem System { get; set; }

    public NanoJNotAvailableForSystemMessage(PnDSystem system)
    {
        this.System = system;
    }
}
