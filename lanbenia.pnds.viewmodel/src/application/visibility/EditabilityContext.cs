using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.usermanagement;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

namespace lanbenia.pnds.viewmodel.application.visibility;
/// <summary>
/// EditabilityContext class
/// </summary>
public class EditabilityContext
{
    #region Private Fields

    /// <summary>
    /// Holds editability checks for one tree item; the item's required level is compared with a
    /// user role and the current system state.
    /// </summary>
    private readonly ItemViewModel _itemViewModel;
    private readonly IUserLevelService userLevelService;
    private readonly ApplicationMode applicationMode;
    private readonly IProjectService projectService;
    private SystemState systemState;

    private SimpleEditabilityStrategy editabilityStrategy;

    #endregion

    #region Constructor
    public EditabilityContext(ItemViewModel itemViewModel, IUserLevelService userLevelService, IProjectService projectService)
    {
        _itemViewModel = itemViewModel;
        this.userLevelService = userLevelService;
        // The mode is fixed to Offline and never changes afterwards, so the strategy always
        // receives Offline.
        this.applicationMode = ApplicationMode.Offline;
        this.projectService = projectService;
        // With no current system the state falls back to Undefined, so a missing project is not treated
        // as an error here.
        systemState = this.projectService.CurrentSystem is not null ? this.projectService.CurrentSystem.State : SystemState.Undefined;
    }

    #endregion


    #region Public methods

    public virtual void SetEditabilityStrategy(SimpleEditabilityStrategy strategy)
    {
        editabilityStrategy = strategy;
    }

    public bool CheckEditability()
    {
        // The state is read again at each call because the current system can change or be cleared
        // after construction.
        systemState = projectService.CurrentSystem is not null ? projectService.CurrentSystem.State : SystemState.Undefined;
        return editabilityStrategy.CheckEditability(_itemViewModel, userLevelService, systemState, applicationMode);
    }

    public bool CheckEditability(UserRoles userRole)
    {
        systemState = projectService.CurrentSystem is not null ? projectService.CurrentSystem.State : SystemState.Undefined;
        // This overload checks a given role instead of the logged-in one, with the same state rule
        // as the one above.
        return editabilityStrategy.CheckEditability(_itemViewModel, userRole, systemState, applicationMode);
    }

    #endregion
}
