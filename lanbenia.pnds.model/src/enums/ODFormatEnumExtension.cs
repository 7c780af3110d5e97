/*
 * Reports whether a format string contains "HEX" in any letter case; a null string throws.
 */
using System.Resources;

namespace lanbenia.pnds.model.enums;

public static class ODFormatEnumExtension
{
    private static readonly string HEX = "HEX";

    public static bool IsHexNumber(this string format)
    {
        return format.ToUpper().Trim().Contains(HEX);
    }
}
