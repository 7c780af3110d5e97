/*
 * Save categories numbered 0 to 12 in order, with UNKNOWN_SAVEABLE_TYPE last at 12.
 */
namespace Nlc {
  public enum ObjectSaveable {
    APPLICATION = 0,
    COMMUNICATION,
    DRIVE,
    MISC_CONFIG,
    MODBUS_RTU,
    NO,
    TUNING,
    CUSTOMER,
    ETHERNET,
    CANOPEN,
    PROFIBUS,
    VERIFY1020,
    UNKNOWN_SAVEABLE_TYPE 
  }

}
