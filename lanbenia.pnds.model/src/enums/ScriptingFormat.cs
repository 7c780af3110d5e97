using System.ComponentModel;

namespace lanbenia.pnds.model.enums;
/// <summary>
/// Script Format - define how the script is written
/// </summary>
public enum ScriptingFormat : byte
{
    /// <summary>
    /// Decimal
    /// </summary>
    [Description("Decimal number")]
    UInt = 3,
    /// <summary>
    /// Int and Dec reuse the UInt description text, so a description lookup shows all three as the
    /// same label.
    /// </summary>
    [Description("Decimal number")]
    Int = 1,
    /// <summary>
    /// Dec is zero, so an unset or defaulted format value reads as Dec.
    /// </summary>
    [Description("Decimal number")]
    Dec = 0,

    /// <summary>
    /// REAL32
    /// </summary>
    [Description("REAL32 number")]
    REAL32 = 2,

    /// <summary>
    /// REAL32 with expression
    /// </summary>
    [Description("REAL32 with expression")]
    REAL32Exp = 4,

    /// <summary>
    /// Hexa decimal
    /// </summary>
    [Description("Hexadecimal number")]
    Hex = 5
}
