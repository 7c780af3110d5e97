/*
 * CAN bit rates with default values 0 to 6, in name order from 1M down to 10K.
 */
namespace lanbenia.services.nanolib.enums
{
    public enum CanBusBaudrate
    {
        Baudrate_1M,
        Baudrate_500K,
        Baudrate_250K,
        Baudrate_125K,
        Baudrate_50K,
        Baudrate_20K,
        Baudrate_10K
    }
}
