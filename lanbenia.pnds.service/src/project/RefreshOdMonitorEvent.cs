/*
 * Callback type for refreshing an OD monitor; the flag asks for reloading its table.
 */
namespace lanbenia.pnds.service.project
{
    public delegate void RefreshOdMonitorEventHandler(bool reloadTable);
}
