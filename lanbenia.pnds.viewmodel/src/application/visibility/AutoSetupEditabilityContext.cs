/*
 * Answers whether one module's auto-setup controls, and their context menu, can be edited, by
 * handing the decision to a strategy that can be swapped. The constructor looks up the module's
 * PnDSystem once. Each check then passes the module entry, the user level service and that
 * system's State to the strategy. SetEditabilityStrategy must run before any check, because the
 * strategy field starts null.
 */
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.usermanagement;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

namespace lanbenia.pnds.viewmodel.application.visibility;

public class AutoSetupEditabilityContext
{
    #region Private Fields

    private readonly ModuleEntry moduleEntry;
    private readonly IUserLevelService userLevelService;
    private readonly PnDSystem system;

    private StandardAutoSetupEditabilityStrategy editabilityStrategy;

    #endregion

    #region Constructor
    public AutoSetupEditabilityContext(ModuleEntry moduleEntry, IUserLevelService userLevelService)
    {
        this.moduleEntry = moduleEntry;
        this.userLevelService = userLevelService;

        // The system is looked up only once, so later checks keep using this object and read only
        // its State again.
        system = moduleEntry.GetPnDSystem();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Replaces any earlier strategy, and the next check uses the new one.
    /// </summary>
    public void SetEditabilityStrategy(StandardAutoSetupEditabilityStrategy strategy)
    {
        editabilityStrategy = strategy;
    }

    public bool CheckEditability()
    {
        return editabilityStrategy.CheckEditability(moduleEntry, userLevelService, system.State);
    }

    public bool CheckContextMenuEditability()
    {
        return editabilityStrategy.CheckContextMenuEditability(moduleEntry, userLevelService, system.State);
    }

    #endregion
}
