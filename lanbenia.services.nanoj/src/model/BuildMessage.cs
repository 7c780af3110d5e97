/*
 * Holds one immutable line of build output: its text, its severity (Info by default) and an
 * optional source location, which stays null when not given.
 */
using lanbenia.services.nanoj.model.enums;

namespace lanbenia.services.nanoj.model;

public class BuildMessage
{
    public BuildMessage(string message, NanoJConsoleMessageType type = NanoJConsoleMessageType.Info,
                                                                FileLocationInformation location = null)
    {
        Location = location;
        Message = message;
        Type = type;
    }

    public FileLocationInformation Location { get; }
    public string Message { get; }
    public NanoJConsoleMessageType Type { get; }
}
