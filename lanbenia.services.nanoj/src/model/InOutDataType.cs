/*
 * Fixed set of mapping data types, each pairing a bit width with a short name and a long name. The
 * constructor is private, so only the eight static instances are created, and parsing hands back
 * those shared objects.
 */
namespace lanbenia.services.nanoj.model;

public sealed class InOutDataType
{
    public static InOutDataType U64 = new(64, "U64", "UNSIGNED64");
    public static InOutDataType S64 = new(64, "S64", "SIGNED64");

    public static InOutDataType U32 = new(32, "U32", "UNSIGNED32");
    public static InOutDataType S32 = new(32, "S32", "SIGNED32");

    public static InOutDataType U16 = new(16, "U16", "UNSIGNED16");
    public static InOutDataType S16 = new(16, "S16", "SIGNED16");

    public static InOutDataType U08 = new(8, "U08", "UNSIGNED8");
    public static InOutDataType S08 = new(8, "S08", "SIGNED8");


    /// <summary>
    /// Holds the bit width (8 to 64), which Mapping.GetMemoryAddress ORs into the low byte of an
    /// address.
    /// </summary>
    public int Offset { get; }
    public string ShortName { get; }
    public string LongName { get; }

    private InOutDataType(int offset, string shortName, string longName)
    {
        Offset = offset;
        ShortName = shortName;
        LongName = longName;
    }

    /// <summary>
    /// Matching is exact and case-sensitive, with UINT and INT accepted for U32 and S32. Anything
    /// else, including lowercase spellings or null, throws ArgumentException.
    /// </summary>
    public static InOutDataType ParseFromString(string input)
    {
        return input switch
        {
            "U64" => U64,
            "S64" => S64,
            "U32" or "UINT" => U32,
            "S32" or "INT" => S32,
            "U16" => U16,
            "S16" => S16,
            "U08" => U08,
            "S08" => S08,
            _ => throw new ArgumentException(input + " is not a supported mapping data type"),
        };
    }
}
