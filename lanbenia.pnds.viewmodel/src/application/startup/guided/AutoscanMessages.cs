/*
 * Defines the two autoscan navigation messages: going back carries no data, while going forward
 * carries the selected devices.
 */
namespace lanbenia.pnds.viewmodel.application.startup.guided;

public class AutoscanBackNavigationMessage
{
}

public class AutoscanNextNavigationMessage
{
    public List<ObservableDeviceInfo> SelectedDevices { get; }

    public AutoscanNextNavigationMessage(List<ObservableDeviceInfo> selectedDevices)
    {
        SelectedDevices = selectedDevices;
    }
}
