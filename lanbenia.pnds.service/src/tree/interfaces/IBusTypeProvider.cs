/*
 * Exposes the selected bus type with property change notification.
 */
using lanbenia.services.nanolib.service.iface;
using System.ComponentModel;

namespace lanbenia.pnds.service.tree.interfaces;

public interface IBusTypeProvider : INotifyPropertyChanged
{
    BusType SelectedBusType { get; }
}
