/*
 * Wraps a single UserRoles value for the project, defaulting to the enum's zero value.
 */
using lanbenia.pnds.model.enums;

namespace lanbenia.pnds.model.persistance.shared;

public class ProjectSettings
{
    public UserRoles ProjectUserRole { get; set; }
}
