using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;

namespace lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

/// <summary>
/// The rules the standard editability strategies share: a role may edit an item when it compares
/// at or below the item's Editability (as in <see cref="SimpleEditabilityStrategy"/>), and what a
/// system state means for its device.
/// </summary>
internal static class StandardEditability
{
    public static bool CanEdit(UserRoles role, ItemViewModel item) => role.CompareTo(item.Editability) <= 0;

    /// <summary>
    /// Undefined: no device was ever connected; Disconnected: its devices were disconnected.
    /// </summary>
    public static bool IsConnected(SystemState state) => state is not (SystemState.Undefined or SystemState.Disconnected);

    /// <summary>
    /// A process (a test, a set-up, an update) runs on the system.
    /// </summary>
    public static bool IsRunning(SystemState state) => state == SystemState.Running;
}
