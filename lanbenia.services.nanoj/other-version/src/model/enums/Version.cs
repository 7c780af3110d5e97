/*
 * Format version held by LinkerInformation, which defaults to Legacy.
 */
namespace lanbenia.services.nanoj.model.enums {
    public enum Version {
        Legacy = 512, // 0x200
        V3 = 768 // 0x300
    }
}
