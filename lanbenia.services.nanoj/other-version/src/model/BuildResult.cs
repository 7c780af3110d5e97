/*
 * Gathers the messages of one build run together with its paths. Status starts as Ok and AddError
 * switches it to Error, which nothing here switches back; warnings and infos leave it unchanged.
 */
using lanbenia.services.nanoj.model.enums;

#nullable enable
namespace lanbenia.services.nanoj.model {
    public class BuildResult {
        /// <summary>
        /// A public writable field, so callers can also set Success directly.
        /// </summary>
        public BuildStatus Status;

        public List<BuildMessage> Messages;

        public BuildResult(NanoJPaths paths) {
            Paths = paths;
            Status = BuildStatus.Ok;
            Messages = new List<BuildMessage>();
        }

        public NanoJPaths Paths { get; }

        public void AddError(string message, FileLocationInformation? location = null) {
            Status = BuildStatus.Error;
            Messages.Add(new BuildMessage(message, location: location, type: MessageType.Error));
        }

        public void AddWarning(string message, FileLocationInformation? location = null) {
            Messages.Add(new BuildMessage(message, location: location, type: MessageType.Warning));
        }

        public void AddInfo(string message) {
            Messages.Add(new BuildMessage(message, type: MessageType.Info));
        }
    }
}
