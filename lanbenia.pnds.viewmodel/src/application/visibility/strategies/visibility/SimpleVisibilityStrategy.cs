using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.usermanagement;

namespace lanbenia.pnds.viewmodel.application.visibility.strategies.visibility;

/// <summary>
/// Role comparison relies on the UserRoles enum order: a role that compares lower than or equal to
/// the item's level passes.
/// </summary>
public class SimpleVisibilityStrategy
{
    /// <summary>
    /// Checks if the given item is visible to user according to the current user level.
    /// </summary>
    /// <param name="itemViewModel"></param>
    /// <param name="userLevelService"></param>
    /// <returns></returns>
    public bool CheckVisibility(ItemViewModel itemViewModel, IUserLevelService userLevelService)
    {
        // Visible when the current role compares at or below the item's Accessibility; equal
        // values count as visible.
        return userLevelService.CurrentUserRole.CompareTo(itemViewModel.Accessibility) <= 0;
    }

    public bool CheckVisibility(ItemViewModel itemViewModel, UserRoles userRole) {
        return userRole.CompareTo(itemViewModel.Accessibility) <= 0;
    }
}
