/*
 * Enumerates the three application areas: error list, settings and notifications.
 */
namespace lanbenia.pnds.viewmodel.application;

public enum AreaType
{
    ErrorList,
    Settings,
    Notifications,
}
