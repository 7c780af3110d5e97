/*
 * Collects the messages of one build together with the paths it used. Status starts at Ok, and
 * only AddError changes it, setting it to Error. Warnings and infos are appended without touching
 * it, and no method here sets Status back to Ok.
 */
using lanbenia.services.nanoj.model.enums;

namespace lanbenia.services.nanoj.model;

public class BuildResult
{
    public BuildStatus Status;
    public List<BuildMessage> Messages;

    public BuildResult(NanoJPaths paths)
    {
        Paths = paths;
        Status = BuildStatus.Ok;
        Messages = new List<BuildMessage>();
    }

    public NanoJPaths Paths { get; }

    public void AddError(string message, FileLocationInformation location = null)
    {
        Status = BuildStatus.Error;
        Messages.Add(new BuildMessage(message, NanoJConsoleMessageType.Error, location));
    }

    public void AddWarning(string message, FileLocationInformation location = null)
    {
        Messages.Add(new BuildMessage(message, NanoJConsoleMessageType.Warning, location));
    }

    public void AddInfo(string message)
    {
        Messages.Add(new BuildMessage(message, NanoJConsoleMessageType.Info));
    }
}
