/*
 * Converts bus types to display text taken from the resource strings, and converts that text back.
 * FromString inverts AsString by calling AsString on each known bus type and comparing the result,
 * so both directions use the same resource text and the same culture.
 */
using Nlc;
using lanbenia.services.nanolib.Properties;
using lanbenia.services.nanolib.service.iface;

namespace lanbenia.services.nanolib.service.iface
{
    /// <summary>Extension to BusType.</summary>
    public static class BusTypeTypeExtension
    {
        /// <summary>Gets the CanBusBaudrate as string.</summary>
        /// <returns>The CanBusBaudrate as string.</returns>
        public static string AsString(this BusType busType)
        {
            // Any value outside the seven listed, UNKNOWN included, falls to the discard arm and
            // gets the Unknown text.
            return busType switch
            {
                BusType.CAN_BUS => Resources.BusTypeTypeExtension_AsString_CAN_Bus,
                BusType.MODBUS_RTU => Resources.BusTypeTypeExtension_AsString_Modbus_RTU,
                BusType.MODBUS_TCP => Resources.BusTypeTypeExtension_AsString_Modbus_TCP,
                BusType.USB => Resources.BusTypeTypeExtension_AsString_USB,
                BusType.RESTFUL => Resources.BusTypeTypeExtension_AsString_Ethernet__REST_,
                BusType.PROFINET => Resources.BusTypeTypeExtension_AsString_Profinet,
                BusType.ETHERCAT => Resources.BusTypeTypeExtension_AsString_EtherCAT,
                _ => Resources.BusTypeTypeExtension_AsString_Unknown,
            };
        }

        /// <summary>
        /// The == comparison is ordinal and case-sensitive, so the text must match the resource
        /// exactly; for example, a copy of the USB text with different casing or extra spaces gives
        /// UNKNOWN.
        /// </summary>
        public static BusType FromString(this string busTypeStr)
        {
            // The checks run in this order, so if two resource texts were equal, the earlier bus
            // type would be returned.
            if (busTypeStr == BusType.CAN_BUS.AsString())
            {
                return BusType.CAN_BUS;
            }
            else if (busTypeStr == BusType.MODBUS_RTU.AsString())
            {
                return BusType.MODBUS_RTU;
            }
            else if (busTypeStr == BusType.MODBUS_TCP.AsString())
            {
                return BusType.MODBUS_TCP;
            }
            else if (busTypeStr == BusType.USB.AsString())
            {
                return BusType.USB;
            }
            else if (busTypeStr == BusType.RESTFUL.AsString())
            {
                return BusType.RESTFUL;
            }
            else if (busTypeStr == BusType.PROFINET.AsString())
            {
                return BusType.PROFINET;
            }
            else if (busTypeStr == BusType.ETHERCAT.AsString())
            {
                return BusType.ETHERCAT;
            }
            else
            {
                // Null or unmatched text, including the Unknown text, lands here.
                return BusType.UNKNOWN;
            }
        }
    }
}
