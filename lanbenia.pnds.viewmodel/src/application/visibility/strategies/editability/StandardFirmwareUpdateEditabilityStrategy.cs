using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.usermanagement;

namespace lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

/// <summary>
/// No firmware button works while a process (the update itself included) runs on the system;
/// updating the device also needs it connected.
/// </summary>
public class StandardFirmwareUpdateEditabilityStrategy
{
    /// <summary>
    /// Loading from file, removing and loading from the cloud need no connection, only a permitted
    /// role and a system that is not Running.
    /// </summary>
    public bool CheckLoadFromFileButtonEditability(ModuleEntry moduleEntry, IUserLevelService userLevelService, SystemState systemState)
    {
        return CanEditIdle(moduleEntry, userLevelService, systemState);
    }

    public bool CheckUpdateDeviceButtonEditability(ModuleEntry moduleEntry, IUserLevelService userLevelService, SystemState systemState)
    {
        // Running is already excluded, so connected here means any state other than Undefined,
        // Disconnected or Running.
        return CanEditIdle(moduleEntry, userLevelService, systemState) && StandardEditability.IsConnected(systemState);
    }

    public bool CheckRemoveFromProjectButtonEditability(ModuleEntry moduleEntry, IUserLevelService userLevelService, SystemState systemState)
    {
        return CanEditIdle(moduleEntry, userLevelService, systemState);
    }

    public bool CheckLoadFromCloudEditability(ModuleEntry moduleEntry, IUserLevelService userLevelService, SystemState systemState)
    {
        return CanEditIdle(moduleEntry, userLevelService, systemState);
    }

    /// <summary>
    /// The rule all four buttons share.
    /// </summary>
    private static bool CanEditIdle(ModuleEntry moduleEntry, IUserLevelService userLevelService, SystemState systemState)
    {
        return StandardEditability.CanEdit(userLevelService.CurrentUserRole, moduleEntry)
            && !StandardEditability.IsRunning(systemState);
    }
}
