using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.usermanagement;

namespace lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

/// <summary>
/// The auto set-up panel needs a connected device; its context menu is locked while a process
/// runs on the system.
/// </summary>
public class StandardAutoSetupEditabilityStrategy
{
    public bool CheckEditability(ModuleEntry moduleEntry, IUserLevelService userLevelService, SystemState systemState)
    {
        return StandardEditability.CanEdit(userLevelService.CurrentUserRole, moduleEntry)
            && StandardEditability.IsConnected(systemState);
    }

    public bool CheckContextMenuEditability(ModuleEntry moduleEntry, IUserLevelService userLevelService, SystemState systemState)
    {
        return StandardEditability.CanEdit(userLevelService.CurrentUserRole, moduleEntry)
            && !StandardEditability.IsRunning(systemState);
    }
}
