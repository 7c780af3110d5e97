/*
 * Builds display text from the numeric value plus a resource suffix; for example, Baudrate_9600
 * gives "9600" followed by that suffix.
 */
using lanbenia.services.nanolib.Properties;

namespace lanbenia.services.nanolib.enums
{
    public static class ModbusRtuBaudrateTypeExtension
    {
        public static string GetAsString(this ModbusRtuBaudrate baudrate)
        {
            return ((uint)baudrate).ToString() + Resources.ModbusRtuBaudrateTypeExtension_GetAsString_bps;
        }
    }
}
