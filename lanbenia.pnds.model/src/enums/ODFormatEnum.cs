using System.ComponentModel;

namespace lanbenia.pnds.model.enums;

/// <summary>
/// Format of a value as text: decimal (of 8, 16 or full width), hexadecimal of 8, 16 or 32 bits,
/// REAL32 or exponent notation. The description is the text stored as an entry's ODFormat; the hex
/// formats contain "HEX", which is what IsHexNumber tests.
/// </summary>
public enum ODFormatEnum
{
    [Description("DEC")] DEC = 0,
    [Description("DEC_8")] DEC_8,
    [Description("DEC_16")] DEC_16,
    [Description("HEX_8")] HEX_8,
    [Description("HEX_16")] HEX_16,
    [Description("HEX_32")] HEX_32,
    [Description("REAL32")] REAL32,
    [Description("EXP")] EXP
}
