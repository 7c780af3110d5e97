/*
 * Decides whether one module's firmware update actions can be used: loading from a file or the
 * cloud, updating the device, and removing it from the project. Each check passes the module
 * entry, the user level service and the State of the system found in the constructor to a
 * strategy. That strategy is set through SetEditabilityStrategy and must be set before any check
 * is called, because the field starts null.
 */
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.usermanagement;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

namespace lanbenia.pnds.viewmodel.application.visibility;

public class FirmwareUpdateEditabilityContext
{
    #region Private Fields

    private readonly ModuleEntry moduleEntry;
    private readonly IUserLevelService userLevelService;
    private readonly PnDSystem system;

    private StandardFirmwareUpdateEditabilityStrategy editabilityStrategy;

    #endregion

    #region Constructor
    public FirmwareUpdateEditabilityContext(ModuleEntry moduleEntry, IUserLevelService userLevelService)
    {
        this.moduleEntry = moduleEntry;
        this.userLevelService = userLevelService;

        // The system is looked up once from the module entry, and each check reads its State again
        // at call time.
        system = moduleEntry.GetPnDSystem();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Replaces any earlier strategy, and the next check uses the new one.
    /// </summary>
    public void SetEditabilityStrategy(StandardFirmwareUpdateEditabilityStrategy strategy)
    {
        editabilityStrategy = strategy;
    }

    public bool CheckLoadFromFileButtonEditability()
    {
        return editabilityStrategy.CheckLoadFromFileButtonEditability(moduleEntry, userLevelService, system.State);
    }

    public bool CheckUpdateDeviceButtonEditability()
    {
        return editabilityStrategy.CheckUpdateDeviceButtonEditability(moduleEntry, userLevelService, system.State);
    }

    public bool CheckRemoveFromProjectButtonEditability()
    {
        return editabilityStrategy.CheckRemoveFromProjectButtonEditability(moduleEntry, userLevelService, system.State);
    }
    
    public bool CheckLoadFromCloudEditability()
    {
        return editabilityStrategy.CheckLoadFromCloudEditability(moduleEntry, userLevelService, system.State);
    }

    #endregion
}
