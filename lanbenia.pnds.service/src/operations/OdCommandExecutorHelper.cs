/*
 * Converts between raw long values of object dictionary entries and the strings scripts use, with
 * all formatting in the invariant culture. On reads the long is narrowed to the entry's type width
 * and rendered as decimal or as width-fixed hex with "0x". For REAL32 formats its low 32 bits are
 * reinterpreted as a float. On writes REAL32 text becomes the decimal form of its float bit
 * pattern. Other text is parsed as hex, integer or fractional, then narrowed, with a flag raised
 * when narrowing changed the value.
 */
using lanbenia.pnds.model.enums;

namespace lanbenia.pnds.service.operations;

public static class OdCommandExecutorHelper
{
    private static readonly System.Globalization.CultureInfo s_cultureInfo =
        System.Globalization.CultureInfo.InvariantCulture;

    public static float ConvertIntegerToREAL32(long valueAsInteger)
    {
        // The first four of the long's bytes are taken in machine byte order, which on
        // little-endian machines are the low 32 bits. For example, 1065353216 gives 1.0.
        return BitConverter.ToSingle(BitConverter.GetBytes(valueAsInteger),0);
    }

    public static string GetReadOdValueAsString(long valueAsInteger,ScriptingFormat numberFormat)
    {
        return GetReadOdValueAsString(valueAsInteger,numberFormat,ObjectEntryDataType.I32);
    }

    public static string GetReadOdValueAsString(long valueAsInteger,ScriptingFormat numberFormat,
        ObjectEntryDataType dataType)
    {
        if (numberFormat == ScriptingFormat.REAL32)
        {
            // "G9" gives enough significant digits for any float to round-trip.
            return ConvertIntegerToREAL32(valueAsInteger).ToString("G9",s_cultureInfo);
        }

        if (numberFormat == ScriptingFormat.REAL32Exp)
        {
            // Up to eight decimals and at least two exponent digits are used, so 1234.5 becomes
            // "1.2345E+03".
            return ConvertIntegerToREAL32(valueAsInteger).ToString("0.########E+00",s_cultureInfo);
        }

        if (numberFormat == ScriptingFormat.Hex)
        {
            // The value is rendered as decimal first and then reparsed and formatted as hex. A U8
            // read of 511 narrows to 255 and gives "0xFF", while an I16 value of -1 gives
            // "0xFFFF".
            return ConvertHexadecimalString(ConvertReadValueString(valueAsInteger,dataType),dataType,true);
        }

        return ConvertReadValueString(valueAsInteger,dataType);
    }

    /// <summary>
    /// Renders an OD read value masked to its declared data-type width, re-interpreted as signed
    /// when the type is signed.
    /// </summary>
    private static string ConvertReadValueString(long valueAsInteger,ObjectEntryDataType dataType)
    {
        return NarrowToDataTypeWidth(valueAsInteger,dataType).ToString(null,s_cultureInfo);
    }

    public static string FormatValueAsReal32Literal(long value)
    {
        // The numeric value is converted, not its bit pattern, so 3 gives "3", unlike
        // ConvertIntegerToREAL32.
        float floatValue = (float)value;
        return floatValue.ToString("G9",s_cultureInfo);
    }

    private static IFormattable NarrowToDataTypeWidth(long value,ObjectEntryDataType dataType)
    {
        // Unchecked casts truncate to the type width and then reinterpret as signed for I8, I16
        // and the default. I8 with 200 gives -56, and unlisted types such as I32 turn 4294967295
        // into -1. The result is returned as IFormattable so that hex formatting uses the narrow
        // type's own width.
        return dataType switch
        {
            ObjectEntryDataType.I8 =>
                unchecked((sbyte)(byte)value),
            ObjectEntryDataType.U8 or ObjectEntryDataType.BOOLEAN =>
                unchecked((byte)value),
            ObjectEntryDataType.I16 =>
                unchecked((short)(ushort)value),
            ObjectEntryDataType.U16 =>
                unchecked((ushort)value),
            ObjectEntryDataType.U32 =>
                unchecked((uint)value),
            _ =>
                unchecked((int)(uint)value)
        };
    }

    private static string GetHexFormatSpecifier(ObjectEntryDataType dataType)
    {
        // The digit count matches the byte width: two for 8-bit types, four for 16-bit types and
        // eight for anything else.
        return dataType switch
        {
            ObjectEntryDataType.I8 or ObjectEntryDataType.U8 or ObjectEntryDataType.BOOLEAN => "X2",
            ObjectEntryDataType.I16 or ObjectEntryDataType.U16 => "X4",
            _ =>
                "X8"
        };
    }

    public static string GetIntegerStringFromREAL32(string valueAsFloatString)
    {
        // float.Parse throws on text it cannot parse, and WriteOd turns that into a failed write.
        float floatValue = float.Parse(valueAsFloatString,s_cultureInfo);
        return GetStringFromREAL32(floatValue);
    }

    public static string GetStringFromREAL32(float valueAsFloat)
    {
        // The float's bits are reinterpreted as an int, so 1.0 gives "1065353216" and negative
        // floats give negative integers.
        int integerValue = BitConverter.ToInt32(BitConverter.GetBytes(valueAsFloat),0);
        return integerValue.ToString(s_cultureInfo);
    }

    public static string GetOdValueToWriteAsString(string numberAsString,ScriptingFormat numberFormat)
    {
        return GetOdValueToWriteAsString(numberAsString,numberFormat,ObjectEntryDataType.I32,out _);
    }

    public static string GetOdValueToWriteAsString(string numberAsString,ScriptingFormat numberFormat,
        ObjectEntryDataType dataType)
    {
        return GetOdValueToWriteAsString(numberAsString,numberFormat,dataType,out _);
    }

    public static string GetOdValueToWriteAsString(string numberAsString,ScriptingFormat numberFormat,
        ObjectEntryDataType dataType,out bool wasCast)
    {
        wasCast = false;

        if (numberFormat == ScriptingFormat.REAL32 || numberFormat == ScriptingFormat.REAL32Exp)
        {
            // REAL32 input is never narrowed, so wasCast stays false on this path.
            return GetIntegerStringFromREAL32(numberAsString);
        }

        return ParseNumericValue(numberAsString,dataType,out wasCast);
    }

    public static string ParseNumericValue(string value,ObjectEntryDataType dataType)
    {
        return ParseNumericValue(value,dataType,out _);
    }

    public static string ParseNumericValue(string value,ObjectEntryDataType dataType,out bool wasCast)
    {
        wasCast = false;

        if (!TryParseToLong(value,out long parsedValue))
        {
            // Text that does not parse is returned unchanged, with wasCast left false.
            return value;
        }

        IFormattable narrowedValue = NarrowToDataTypeWidth(parsedValue,dataType);
        // The flag is set when narrowing changed the number: 300 as U8 becomes 44, and -1 as U32
        // becomes 4294967295.
        wasCast = Convert.ToInt64(narrowedValue) != parsedValue;

        return narrowedValue.ToString(null,s_cultureInfo);
    }

    private static bool TryParseToLong(string value,out long parsedValue)
    {
        if (value.StartsWith("0x",StringComparison.OrdinalIgnoreCase))
        {
            // Only the digits after "0x" are parsed, without a sign. "0xFFFFFFFF" gives
            // 4294967295, and sixteen digits with the top bit set give a negative long.
            return long.TryParse(value.Substring(2),System.Globalization.NumberStyles.AllowHexSpecifier,
                s_cultureInfo,out parsedValue);
        }

        // Any '.' or ',' routes the text through double parsing, where the invariant culture
        // treats ',' as a thousands separator. So "1,000" gives 1000, and "2.9" is truncated to 2.
        if (value.Contains('.') || value.Contains(','))
        {
            bool parsed = double.TryParse(value,
                System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands,
                s_cultureInfo,out double doubleValue);
            parsedValue = (long)doubleValue;
            return parsed;
        }

        // Integer style allows surrounding whitespace and a leading sign.
        return long.TryParse(value,System.Globalization.NumberStyles.Integer,s_cultureInfo,out parsedValue);
    }

    public static string ConvertHexadecimalString(string value,ObjectEntryDataType dataType,
        bool hexadecimalResult = false)
    {
        // The parse result is ignored, so text that does not parse is formatted as 0.
        _ = TryParseToLong(value,out long parsedValue);

        string formatSpecifier = hexadecimalResult ? GetHexFormatSpecifier(dataType) : string.Empty;
        string formattedValue = NarrowToDataTypeWidth(parsedValue,dataType).ToString(formatSpecifier,s_cultureInfo);

        if (hexadecimalResult)
        {
            formattedValue = "0x" + formattedValue;
        }

        return formattedValue;
    }
}
