/*
 * Describes the three mapping directions. Each bundles several spellings of the direction (a
 * lowercase short name, a capitalized one, a full name, a section name and a semicolon-terminated
 * mapping.txt token) with the matching enum value.
 */
using lanbenia.services.nanoj.model.enums;

namespace lanbenia.services.nanoj.model;

public sealed class InOutType
{
    public static InOutType In { get; set; } = new(
        "in",
        "In",
        "input",
        ".inputs",
        "in;",
        InOutTypeEnum.In);

    public static InOutType Out { get; set; } = new(
        "out",
        "Out",
        "output",
        ".outputs",
        "out;",
        InOutTypeEnum.Out);

    public static InOutType Inout { get; set; } = new(
        "inout",
        "InOut",
        "inout",
        ".inoutputs",
        "inout;",
        InOutTypeEnum.Inout);

    public string ShortName { get; }
    public string UpperShortName { get; }
    public string Name { get; }
    public string SectionName { get; }
    public string MappingTxtName { get; }
    public InOutTypeEnum Type { get; }

    private InOutType(string shortName, string upperShortName, string name, string sectionName, string mappingTxtName,
                                                                                             InOutTypeEnum type)
    {
        ShortName = shortName;
        UpperShortName = upperShortName;
        Name = name;
        SectionName = sectionName;
        MappingTxtName = mappingTxtName;
        Type = type;
    }

    /// <summary>
    /// Compares the lowercased input with Name, so "INPUT" or "Output" match but the short forms
    /// "in" and "out" throw ArgumentException. A null input fails earlier in ToLower with
    /// NullReferenceException. Since the statics have public setters, replacing one changes what
    /// this accepts and returns.
    /// </summary>
    public static InOutType ParseFromString(string input) =>
        input.ToLower() == In.Name.ToLower() ? In :
        input.ToLower() == Out.Name.ToLower() ? Out :
        input.ToLower() == Inout.Name.ToLower() ? Inout :
        throw new ArgumentException(input + " is not a valid mapping type");
}
