/*
 * Editable device bus id: main and secondary ids become settable, validity is reported per address
 * and overall, and Assign takes another IDeviceBusId.
 */
using System.ComponentModel;

namespace lanbenia.pnds.service.tree.interfaces;

public interface ISystemDeviceBusId : IDeviceBusId, INotifyPropertyChanged
{
    new string BusId { get; set; }

    new string SecondaryBusId { get; set; }

    bool IsValid { get; }

    bool IsValidMainAddress { get; }

    bool IsValidSecondaryAddress { get; }

    void Assign(IDeviceBusId newId);
}
