/*
 * Four message categories, each given an explicit numeric value from 0 to 3.
 */
namespace lanbenia.services.nanoj.model.enums
{
    public enum MessageType
    {
        Info = 0x00,
        Debug = 0x01,
        Warning = 0x02,
        Error = 0x03
    }
}
