/*
 * Bus kinds where each non-zero member is a distinct single bit and UNKNOWN is zero.
 */
namespace lanbenia.services.nanolib.service.iface
{
    public enum BusType
    {
        UNKNOWN = 0,
        CAN_BUS = 1 << 0,
        MODBUS_RTU = 1 << 2,
        MODBUS_TCP = 1 << 3,
        USB = 1 << 4,
        RESTFUL = 1 << 5,
        PROFINET = 1 << 6,
        ETHERCAT = 1 << 7,
    }
}
