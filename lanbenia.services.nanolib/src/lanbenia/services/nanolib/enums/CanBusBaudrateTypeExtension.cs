/*
 * Maps each CAN bit rate to its display text, which is held in the project's resources with one
 * entry per enum member.
 */
using lanbenia.services.nanolib.Properties;

namespace lanbenia.services.nanolib.enums
{
    public static class CanBusBaudrateTypeExtension
    {
        public static string GetAsString(this CanBusBaudrate baudrate)
        {
            // Only the seven named members are matched; a value cast from any other integer skips
            // every case.
            switch (baudrate)
            {
                case CanBusBaudrate.Baudrate_1M:
                    return Resources.CanBusBaudrateTypeExtension_GetAsString__1Mbps;
                case CanBusBaudrate.Baudrate_500K:
                    return Resources.CanBusBaudrateTypeExtension_GetAsString__500Kbps;
                case CanBusBaudrate.Baudrate_250K:
                    return Resources.CanBusBaudrateTypeExtension_GetAsString__250Kbps;
                case CanBusBaudrate.Baudrate_125K:
                    return Resources.CanBusBaudrateTypeExtension_GetAsString__125Kbps;
                case CanBusBaudrate.Baudrate_50K:
                    return Resources.CanBusBaudrateTypeExtension_GetAsString__50Kbps;
                case CanBusBaudrate.Baudrate_20K:
                    return Resources.CanBusBaudrateTypeExtension_GetAsString__20Kbps;
                case CanBusBaudrate.Baudrate_10K:
                    return Resources.CanBusBaudrateTypeExtension_GetAsString__10Kbps;
            }

            // Example: (CanBusBaudrate)7 returns string.Empty instead of throwing.
            return string.Empty;
        }
    }
}
