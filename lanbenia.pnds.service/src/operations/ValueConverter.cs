using lanbenia.pnds.model.enums;
using System;
using System.Globalization;

namespace lanbenia.pnds.service.operations
{
    /// <summary>
    /// Conversions between object dictionary data types, their .NET types, bit lengths and the
    /// text forms the views show.
    /// </summary>
    public static class ValueConverter
    {
        /// <summary>
        /// The .NET type that holds a value of the data type, or null for a type with none.
        /// </summary>
        public static Type GetCorrespondingDataType(ObjectEntryDataType dataType) => dataType switch
        {
            ObjectEntryDataType.I8 => typeof(sbyte),
            ObjectEntryDataType.I16 => typeof(short),
            ObjectEntryDataType.I32 => typeof(int),
            ObjectEntryDataType.U8 or ObjectEntryDataType.BOOLEAN => typeof(byte),
            ObjectEntryDataType.U16 or ObjectEntryDataType.N2 or ObjectEntryDataType.V2 or ObjectEntryDataType.X2 or ObjectEntryDataType.BIT_STRING => typeof(ushort),
            ObjectEntryDataType.U32 or ObjectEntryDataType.N4 or ObjectEntryDataType.X4 or ObjectEntryDataType.TIME_OF_DAY => typeof(uint),
            ObjectEntryDataType.REAL32 => typeof(float),
            ObjectEntryDataType.VS => typeof(string),
            ObjectEntryDataType.OS or ObjectEntryDataType.DOMAIN => typeof(byte[]),
            _ => null,
        };

        /// <summary>
        /// The length of the data type in bits; 0 for strings and domains, whose length varies.
        /// </summary>
        public static byte GetDataTypeLength(ObjectEntryDataType dataType) => dataType switch
        {
            ObjectEntryDataType.I8 or ObjectEntryDataType.U8 or ObjectEntryDataType.BOOLEAN => 8,
            ObjectEntryDataType.I16 or ObjectEntryDataType.U16 or ObjectEntryDataType.N2 or ObjectEntryDataType.V2 or ObjectEntryDataType.X2 or ObjectEntryDataType.BIT_STRING => 16,
            ObjectEntryDataType.I32 or ObjectEntryDataType.U32 or ObjectEntryDataType.N4 or ObjectEntryDataType.X4 or ObjectEntryDataType.REAL32 or ObjectEntryDataType.TIME_OF_DAY => 32,
            _ => 0,
        };

        /// <summary>
        /// The length of the data type in bits, as <see cref="GetDataTypeLength"/> gives it.
        /// </summary>
        public static byte BitLength(this ObjectEntryDataType dataType) => GetDataTypeLength(dataType);

        /// <summary>
        /// The mask that covers every bit of the data type; 0 for strings and domains.
        /// </summary>
        public static uint BitMask(this ObjectEntryDataType dataType) => (uint)((1UL << GetDataTypeLength(dataType)) - 1);

        /// <summary>
        /// True for the data types whose value is a number.
        /// </summary>
        public static bool IsNumericDataType(this ObjectEntryDataType dataType)
        {
            Type type = GetCorrespondingDataType(dataType);
            return type != null && type != typeof(string) && type != typeof(byte[]);
        }

        /// <summary>
        /// Formats a value as decimal, as hex of 8, 16 or 32 bits ("0x" and the digits), as the
        /// float its 32 bits hold, or in exponent form.
        /// </summary>
        public static string FormatIntValue(long value, ODFormatEnum format) => format switch
        {
            ODFormatEnum.HEX_8 => "0x" + ((byte)value).ToString("X2", CultureInfo.InvariantCulture),
            ODFormatEnum.HEX_16 => "0x" + ((ushort)value).ToString("X4", CultureInfo.InvariantCulture),
            ODFormatEnum.HEX_32 => "0x" + ((uint)value).ToString("X8", CultureInfo.InvariantCulture),
            ODFormatEnum.DEC_8 => ((sbyte)value).ToString(CultureInfo.InvariantCulture),
            ODFormatEnum.DEC_16 => ((short)value).ToString(CultureInfo.InvariantCulture),
            ODFormatEnum.REAL32 => BitConverter.Int32BitsToSingle((int)value).ToString(CultureInfo.InvariantCulture),
            ODFormatEnum.EXP => ((double)value).ToString("E", CultureInfo.InvariantCulture),
            _ => value.ToString(CultureInfo.InvariantCulture),
        };

        /// <summary>
        /// Parses text in the given base (2, 8, 10 or 16) and returns the value's eight bytes,
        /// least significant first; a negative value keeps its two's complement. A REAL32 value is
        /// parsed as a float and its 32 bits are returned.
        /// </summary>
        public static byte[] ConvertStringToLongByteArray(string value, int fromBase, ObjectEntryDataType dataType)
        {
            if (dataType == ObjectEntryDataType.REAL32)
            {
                float f = float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
                return BitConverter.GetBytes((long)BitConverter.SingleToInt32Bits(f));
            }

            long number = fromBase == 10
                ? long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture)
                : Convert.ToInt64(value, fromBase);
            return BitConverter.GetBytes(number);
        }
    }
}
