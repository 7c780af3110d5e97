using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace lanbenia.techbase.validation
{
    public static class HardwareConnectionValidator
    {
        /// <summary>
        /// Validates if an IPv4 address is correct or not.
        /// </summary>
        /// <param name="input">
        /// input parameter.
        /// </param>
        /// <returns>
        /// <c>true</c> or <c>false</c>, depending on input is IPv4 or not.
        /// </returns>
        public static bool IsValidIPv4(string input)
        {
            if (IPAddress.TryParse(input, out var ip))
            {
                // Only the IPv4 family returns true; IPv6 text parses but gives false.
                return ip?.AddressFamily == AddressFamily.InterNetwork;
            }

            return false;
        }
        /// <summary>
        /// Method used to see if a string is a valid mac address represention.
        /// </summary>
        /// <param name="input">
        /// The input string
        /// </param>
        /// <returns>
        /// a boolean variable to tell if string is a mac address or not
        /// </returns>
		public static bool IsValidMAC(string input)
		{
			// Accepts six hex pairs with optional '-' or ':' separators, or three dot-separated
			// groups of four. Examples are "00:1A:2B:3C:4D:5E", "001A2B3C4D5E" and
			// "001A.2B3C.4D5E". The pattern is anchored, so the whole input must match.
			var regex = "\\A(?:(([0-9A-Fa-f]{2}[-:]?){5}[0-9A-Fa-f]{2})|(([0-9A-Fa-f]{4}\\.){2}[0-9A-Fa-f]{4}))\\z";
			Regex check = new Regex(regex);
			if (string.IsNullOrEmpty(input)) { return false; }
			return check.Match(input).Success;
		}
	}
}
