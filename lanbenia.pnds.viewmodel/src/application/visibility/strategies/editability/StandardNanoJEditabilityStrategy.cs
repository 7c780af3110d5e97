using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.usermanagement;

namespace lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

/// <summary>
/// Editing a NanoJ program (its name, its settings, building it) is for the roles above
/// Mechanic.
/// </summary>
public class StandardNanoJEditabilityStrategy
{
    public bool CheckRemoveAllSettingsContextMenuEditability(IUserLevelService userLevelService)
    {
        return MayEditProgram(userLevelService);
    }

    public bool IsProjectNameTextBoxEnabled(IUserLevelService userLevelService)
    {
        return MayEditProgram(userLevelService);
    }

    public bool IsBuildButtonVisible(IUserLevelService userLevelService)
    {
        return MayEditProgram(userLevelService);
    }

    private static bool MayEditProgram(IUserLevelService userLevelService)
    {
        return userLevelService.CurrentUserRole.CompareTo(UserRoles.Engineer) <= 0;
    }
}
