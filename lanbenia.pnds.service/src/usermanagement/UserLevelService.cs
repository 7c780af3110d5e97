using lanbenia.pnds.model.enums;
using System;
using System.ComponentModel;

namespace lanbenia.pnds.service.usermanagement
{
    /// <summary>
    /// Delegate for handling user role changed events.
    /// </summary>
    /// <param name="role"><see cref="UserRoles"/>The new user role.</param>
    public delegate void UserRoleChangedHandler(UserRoles role);
        /// <summary>
    /// Interface for managing user levels within the PnD service.
    /// </summary>
    public interface IUserLevelService : INotifyPropertyChanged
    {
        /// <summary>
        /// Event triggered when the user role changes.
        /// </summary>

        event UserRoleChangedHandler UserRoleChanged;
        /// <summary>
        /// Gets the current user role.
        /// </summary>

        UserRoles CurrentUserRole { get; }
        /// <summary>
        /// Gets a value indicating whether the current user is an expert.
        /// </summary>

        bool IsExpert { get; }
        /// <summary>
        /// Gets a value indicating whether the current user is an engineer.
        /// </summary>

        bool IsEngineer { get; }
        /// <summary>
        /// Gets a value indicating whether the current user is a mechanic.
        /// </summary>

        bool IsMechanic { get; }
        /// <summary>
        /// Determines if a specific user role is visible based on the current user's role.
        /// </summary>
        bool IsVisible(UserRoles userRole);
        /// <summary>
        /// Determines if a specific user role is editable based on the current user's role.
        /// </summary>
        bool IsEditable(UserRoles userRole);
        /// <summary>
        /// Sets the current user role.
        /// </summary>
        void SetUserRole(UserRoles userRole);
        /// <summary>
        /// Determines if the current user has access to a resource with a specific desired role.
        /// </summary>
        bool HaveAccesTo(UserRoles userRole, UserRoles desidesireRole);
    }

    /// <summary>
    /// The current user level. A level reaches an item whose role is the same or narrower
    /// (Expert reaches all, Mechanic only Mechanic items); the start is Expert.
    /// </summary>
    public class UserLevelService : IUserLevelService
    {
        public event UserRoleChangedHandler UserRoleChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public UserRoles CurrentUserRole { get; private set; } = UserRoles.Expert;

        public bool IsExpert => CurrentUserRole == UserRoles.Expert;

        public bool IsEngineer => CurrentUserRole == UserRoles.Engineer;

        public bool IsMechanic => CurrentUserRole == UserRoles.Mechanic;

        public bool IsVisible(UserRoles userRole) => HaveAccesTo(CurrentUserRole, userRole);

        public bool IsEditable(UserRoles userRole) => HaveAccesTo(CurrentUserRole, userRole);

        public bool HaveAccesTo(UserRoles userRole, UserRoles desidesireRole) => userRole.CompareTo(desidesireRole) <= 0;

        public void SetUserRole(UserRoles userRole)
        {
            if (CurrentUserRole == userRole)
            {
                return;
            }

            CurrentUserRole = userRole;
            foreach (string name in new[] { nameof(CurrentUserRole), nameof(IsExpert), nameof(IsEngineer), nameof(IsMechanic) })
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            UserRoleChanged?.Invoke(userRole);
        }
    }
}
