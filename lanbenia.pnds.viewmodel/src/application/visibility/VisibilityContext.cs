/*
 * Decides whether one tree item is shown by handing it to a SimpleVisibilityStrategy. That
 * strategy is set through SetVisibilityStrategy and must be set before either check. One overload
 * uses the logged-in role from the user level service, and the other uses a role passed in by the
 * caller.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.usermanagement;
using lanbenia.pnds.viewmodel.application.visibility.strategies.visibility;

namespace lanbenia.pnds.viewmodel.application.visibility;

public class VisibilityContext
{
    #region Private Fields

    private readonly ItemViewModel _itemViewModel;
    private readonly IUserLevelService userLevelService;
    private SimpleVisibilityStrategy visibilityStrategy;

    #endregion

    #region Constructor
    public VisibilityContext(ItemViewModel itemViewModel, IUserLevelService userLevelService)
    {
        _itemViewModel = itemViewModel;
        this.userLevelService = userLevelService;
    }

    #endregion

    #region Methods

    public void SetVisibilityStrategy(SimpleVisibilityStrategy strategy)
    {
        visibilityStrategy = strategy;
    }

    public bool CheckVisibility()
    {
        return visibilityStrategy.CheckVisibility(_itemViewModel, userLevelService);
    }

    /// <summary>
    /// The item is visible when the given role compares at or below the item's Accessibility, so a
    /// role equal to Accessibility passes.
    /// </summary>
    public bool CheckVisibility(UserRoles userRole)
    {
        return visibilityStrategy.CheckVisibility(_itemViewModel, userRole);
    }

    #endregion
}
