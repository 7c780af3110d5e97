using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.usermanagement;

namespace lanbenia.pnds.viewmodel.application.visibility.strategies.editability;
    /// <summary>
    /// This class performs a test for editability based on the user role and system state.
    /// </summary>
    public class SimpleEditabilityStrategy
    {
        /// <summary>
        /// Checks if the given item is editable to user according to the current user level and system state.
        /// </summary>
        /// <param name="itemViewModel"></param>
        /// <param name="userLevelService"></param>
        /// <param name="systemState"></param>
        /// <returns></returns>
        public bool CheckEditability(ItemViewModel itemViewModel, IUserLevelService userLevelService, SystemState systemState, ApplicationMode applicationMode)
        {
            // The role must compare at or below the item's Editability and the system must not be
            // Running; the application mode is ignored.
            return userLevelService.CurrentUserRole.CompareTo(itemViewModel.Editability) <= 0 && !(systemState == SystemState.Running);
        }

    /// <summary>
    /// Checks if the given item is editable to user according to the given user role and current system state.
    /// </summary>
    /// <param name="itemViewModel"></param>
    /// <param name="userRole"></param>
    /// <param name="systemState"></param>
    /// <returns></returns>
    public bool CheckEditability(ItemViewModel itemViewModel, UserRoles userRole, SystemState systemState, ApplicationMode applicationMode)
    {
        // Like the overload above, the system must not be Running.
        return userRole.CompareTo(itemViewModel.Editability) <= 0 && systemState != SystemState.Running;
    }
}
