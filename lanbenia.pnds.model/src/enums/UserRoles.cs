using System.ComponentModel;

namespace lanbenia.pnds.model.enums;

/// <summary>
/// User levels, ordered from the widest access to the narrowest: a role sees an item when it
/// compares lower than or equal to the item's Accessibility. The description is the member name,
/// so a stored description parses back as the member.
/// </summary>
public enum UserRoles
{
    [Description("Expert")]
    Expert = 0,

    [Description("Engineer")]
    Engineer = 1,

    [Description("Mechanic")]
    Mechanic = 2
}
