/*
 * Overall build outcome; BuildResult starts at Ok and moves to Error when an error is added.
 */
namespace lanbenia.services.nanoj.model.enums {
    public enum BuildStatus {
        Ok,
        Error,
        Success
    }
}
