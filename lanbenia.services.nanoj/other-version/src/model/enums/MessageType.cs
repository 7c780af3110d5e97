/*
 * Severity of a BuildMessage, with Info as the constructor default.
 */
namespace lanbenia.services.nanoj.model.enums {
    public enum MessageType {
        Info,
        Debug,
        Warning,
        Error
    }
}
