/*
 * Decides whether one module's jog control panel can be edited by passing the module entry, the
 * user level service and the State of the module's system to a strategy. The system is found once
 * in the constructor. The strategy must be set through SetEditabilityStrategy before
 * CheckEditability is called, because the field starts null.
 */
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.usermanagement;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

namespace lanbenia.pnds.viewmodel.application.visibility;
public class JogEditabilityContext
{
    #region Private Fields

    private readonly ModuleEntry moduleEntry;
    private readonly IUserLevelService userLevelService;
    private readonly PnDSystem system;

    private StandardJogEditabilityStrategy editabilityStrategy;

    #endregion

    #region Constructor
    public JogEditabilityContext(ModuleEntry moduleEntry, IUserLevelService userLevelService)
    {
        this.moduleEntry = moduleEntry;
        this.userLevelService = userLevelService;

        // Looked up once, so later changes are seen only through this object's State.
        system = moduleEntry.GetPnDSystem();
    }

    #endregion

    #region Public methods

    public void SetEditabilityStrategy(StandardJogEditabilityStrategy strategy)
    {
        editabilityStrategy = strategy;
    }

    /// <summary>
    /// This method performs the check for the jog control panel editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckEditability()
    {
        return editabilityStrategy.CheckEditability(moduleEntry, userLevelService, system.State);
    }

    #endregion
}
