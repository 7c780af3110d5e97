/*
 * Holds composite and standard hexadecimal format strings as settable static properties, so every
 * caller shares one value that any code may replace at runtime.
 */
namespace lanbenia.techbase.utils
{
    public static class StringFormat
    {
        /// <summary>
        /// With string.Format, 255 gives "0xFF"; the X4 and X8 variants pad the same value to
        /// "0x00FF" and "0x000000FF".
        /// </summary>
        public static string String_Format__0x_0_X2 { get; set; } = "0x{0:X2}";

        public static string String_Format__0x_0_X4 { get; set; } = "0x{0:X4}";

        public static string String_Format__0x_0_X8 { get; set; } = "0x{0:X8}";

        public static string String_Format_X { get; set; } = "X";

        public static string String_Format_X2 { get; set; } = "X2";

        public static string String_Format_X3 { get; set; } = "X3";

        public static string String_Format_X4 { get; set; } = "X4";

        public static string String_Format_X8 { get; set; } = "X8";

        public static string String_Format_PaddedHex { get; set; } = "0x{0}";

        public static string String_Format_Message_0 { get; set; } = "Message {0}";

        public static string String_Format_Stack_Trace_0 { get; set; } = "Stack trace: {0}";
    }
}
