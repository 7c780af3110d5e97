/*
 * Converts device network addresses between forms: a six-byte MAC to dash-separated text, IPv4
 * text to a uint, and a uint back to dotted text. Every method is static and shares no state.
 */
using lanbenia.pnds.service.Properties;
using lanbenia.techbase.utils;
using System;
using System.Globalization;
using System.Net;

namespace lanbenia.pnds.service.comm
{
    public class BusAddressConverter
    {
        /// <summary>
        /// Convert a mac address byte array with 6 elements to a string
        /// </summary>
        /// <returns>the formatted string</returns>
        public static string MacAddressToString(byte[] mac)
        {
            // Exactly six bytes are accepted; any other length throws before formatting starts.
            if (mac.Length != 6)
            {
                throw new FormatException(Resources.BusAddressConverter_MacAddressToString_Invalid_MAC_address_length);
            }

            string macString = string.Empty;

            for (int i = 0; i < mac.Length; i++)
            {
                // Each byte except the first gets a leading dash, so six bytes give six pairs
                // joined by five dashes.
                if (macString != string.Empty)
                {
                    macString += "-";
                }

                macString += mac[i].ToString(StringFormat.String_Format_X2);
            }

            return macString;
        }

        public static uint IpStringToUint(string ip)
        {
            if (IPAddress.TryParse(ip, out var ipAddress))
            {
                // IPv6 text parses successfully but is rejected here, since only four address
                // bytes fit in a uint.
                if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    var addressBytes = ipAddress.GetAddressBytes();
                    return (uint)addressBytes[0] << 24 | (uint)addressBytes[1] << 16 | (uint)addressBytes[2] << 8 | (uint)addressBytes[3];
                }

                throw new FormatException(Resources.BusAddressConverter_IpStringToUint_IP_address_is_not_IPv4);
            }
            
            throw new FormatException(Resources.BusAddressConverter_IpStringToUint_Invalid_IP_address);
        }

        public static string IpToString(uint ip)
        {
            return ((ip >> 24) & 0xFF).ToString(CultureInfo.InvariantCulture) + "." +
                    ((ip >> 16) & 0xFF).ToString(CultureInfo.InvariantCulture) + "." +
                    ((ip >> 8) & 0xFF).ToString(CultureInfo.InvariantCulture) + "." +
                    (ip & 0xFF).ToString(CultureInfo.InvariantCulture);
        }
    }
}
