/*
 * Holds one build log entry that cannot change after construction: its text, a severity that
 * defaults to Info, and a source location that is null when omitted.
 */
using lanbenia.services.nanoj.model.enums;

namespace lanbenia.services.nanoj.model {
    public class BuildMessage {
        public BuildMessage(string message, MessageType type = MessageType.Info, FileLocationInformation location = null) {
            Location = location;
            Message = message;
            Type = type;
        }

        public FileLocationInformation Location { get; }

        public string Message { get; }

        public MessageType Type { get; }
    }
}
