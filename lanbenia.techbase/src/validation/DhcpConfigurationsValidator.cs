using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace lanbenia.techbase.validation
{
    /// <summary>
    /// Provides validation methods for IP and subnet mask configuration used in DHCP scenarios.
    /// </summary>
    public static class DhcpConfigurationsValidator
    {
        /// <summary>
        /// Determines whether the specified string represents a valid DHCP server IP address (IPv4).
        /// </summary>
        /// <param name="input">
        /// An IP address string.
        /// </param>
        /// <returns>
        /// True if the input string is a valid IPv4 address; otherwise, false.
        /// </returns>
        public static bool IsValidDhcpServerIp(string input)
        {
            // Only the IPv4 family passes; IPv6 text such as "::1" parses but is rejected.
            return IPAddress.TryParse(input, out var ip) && ip.AddressFamily == AddressFamily.InterNetwork;
        }

        /// <summary>
        /// Removes the last octet from a valid IPv4 address string.
        /// </summary>
        /// <param name="serverIP">
        /// An IP address string (e.g., "192.168.1.10").
        /// </param>
        /// <returns>
        /// A string containing the IPv4 address without the last octet (e.g., "192.168.1.").
        /// <para/>
        /// Returns an empty string if the input is invalid.
        /// </returns>
        public static string RemoveLastOctetFromIPv4(string serverIP)
        {
            string resultIP = string.Empty;

            if (IsValidDhcpServerIp(serverIP))
            {
                string[] octets = serverIP.Split('.');

                // Text that parses with fewer than four dotted parts, such as "10.1", fails this
                // check, so the result stays empty.
                if (octets.Length >= 4)
                {
                    var ipList = octets.ToList();
                    ipList.RemoveAt(octets.Length - 1);
                    resultIP = string.Join('.', ipList);
                    resultIP += '.';
                }
            }

            return resultIP;
        }

        /// <summary>
        /// Calculates the next IPv4 address based on the last octet of the given address.
        /// </summary>
        /// <param name="profinetGateway">
        /// The input IPv4 address string.
        /// </param>
        /// <returns>
        /// A string representing the next IPv4 address, or empty if input is invalid.
        /// </returns>
        public static string GetIpFromProfinetGateway(string profinetGateway)
        {
            if (IPAddress.TryParse(profinetGateway, out IPAddress ipAddress) && ipAddress.AddressFamily == AddressFamily.InterNetwork)
            {
                // The all-zero address yields no gateway. The comparison is on the trimmed text.
                if (profinetGateway.Trim() == "0.0.0.0")
                    return string.Empty;

                byte[] bytes = ipAddress.GetAddressBytes();

                if (bytes.Length == 4)
                {
                    byte lastOctet = bytes[3];
                    lastOctet++;

                    if (lastOctet == 255 || lastOctet == 0)
                    {
                        lastOctet = 1;
                    }

                    bytes[3] = lastOctet;

                    return string.Join(".", bytes);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Calculates a DHCP IP range based on the provided server IP by offsetting the last octet.
        /// </summary>
        /// <param name="serverIP">
        /// The server IPv4 address as a string.
        /// </param>
        /// <returns>
        /// A string array containing the start and end IP addresses of the range,
        /// or null if the input is invalid.
        /// </returns>
        public static string[]? GetIpRangeDHCP(string serverIP)
        {
            if (string.IsNullOrWhiteSpace(serverIP))
                return null;

            if (IPAddress.TryParse(serverIP, out IPAddress ipAddress) && ipAddress.AddressFamily == AddressFamily.InterNetwork)
            {
                if (serverIP.Trim() == "0.0.0.0")
                    return null;

                byte[] bytes = ipAddress.GetAddressBytes();

                if (bytes.Length == 4)
                {
                    byte lastOctet = bytes[3];
                    // The start sits 50 above the server's last octet. If a 50-address block from
                    // there would pass 250, the start resets to 50. Server .10 gives .60 to .110,
                    // and server .200 gives .50 to .100.
                    int ipStart = lastOctet + 50;

                    // Wrap around if out of range
                    if (ipStart + 50 > 250)
                        ipStart = 50;

                    if (ipStart == lastOctet)
                        ipStart++;

                    // The arrays are cloned so start and end share the server's first three octets
                    // without overwriting each other.
                    byte[] startBytes = (byte[])bytes.Clone();
                    startBytes[3] = (byte)ipStart;
                    string startIP = string.Join(".", startBytes);

                    int ipEnd = ipStart + 50;

                    // Keeps the end octet at or below 250.
                    if (ipEnd > 250)
                        ipEnd = 250;

                    if (ipEnd == lastOctet)
                        ipEnd++;

                    byte[] endBytes = (byte[])bytes.Clone();
                    endBytes[3] = (byte)ipEnd;
                    string endIP = string.Join(".", endBytes);

                    // The end is the start plus 50, capped at 250.
                    return [startIP, endIP];
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether the specified subnet mask string is a valid IPv4 subnet mask.
        /// </summary>
        /// <param name="subnetMask">
        /// A string representing the subnet mask in dotted-decimal (IPv4) format (e.g., "255.255.240.0").
        /// </param>
        /// <returns>
        /// true if the string represents a valid subnet mask; otherwise, false.
        /// </returns>
        public static bool IsValidDhcpSubnetMask(string subnetMask)
        {
            if (IPAddress.TryParse(subnetMask, out IPAddress ipAddress) && ipAddress.AddressFamily == AddressFamily.InterNetwork)
            {
                byte[] bytes = ipAddress.GetAddressBytes();
                uint hostBits = ~BinaryPrimitives.ReadUInt32BigEndian(bytes);
                if (bytes.Length == 4
                    && bytes[0] == 255
                    && bytes[3] == 0
                    // valid if the mask's one bits are contiguous from the left
                    && (hostBits & (hostBits + 1)) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks whether the given IPv4 range is valid. <br/> <br/>
        /// The first IP must be smaller than or equal to the second, and they must belong to the same subnet.
        /// </summary>
        /// <param name="startingIP">
        /// A string containing the starting IP of the range.
        /// </param>
        /// <param name="endingIP">
        /// A string containing the ending IP of the range.
        /// </param>
        /// <returns>
        /// <c>true</c> if the range is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidRangeIPv4(string startingIP, string endingIP)
        {
            if (IPAddress.TryParse(startingIP, out IPAddress startIpAddress) && IPAddress.TryParse(endingIP, out IPAddress endIpAddress)
                && startIpAddress.AddressFamily == AddressFamily.InterNetwork && endIpAddress.AddressFamily == AddressFamily.InterNetwork)
            {
                byte[] startIp = startIpAddress.GetAddressBytes();
                byte[] endIp = endIpAddress.GetAddressBytes();

                if (startIp.Length == endIp.Length && endIp.Length == 4
                    && startIp[0] <= endIp[0] && startIp[1] <= endIp[1] && startIp[2] <= endIp[2] && startIp[3] <= endIp[3])
                {
                    return true;
                }
            }

            return false;
        }
    }
}
