/*
 * Carries the device list sent for the next stage. A device with a quantity above one appears once
 * per instance.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging;

namespace lanbenia.pnds.viewmodel.application.startup.guided
{
    public class DeviceSearchNextNavigationMessage
    {
        public DeviceSearchNextNavigationMessage(List<ObservableDeviceInfo> selectedDevices)
        {
            SelectedDevices = selectedDevices;
        }

        public List<ObservableDeviceInfo> SelectedDevices { get; }
    }
}
