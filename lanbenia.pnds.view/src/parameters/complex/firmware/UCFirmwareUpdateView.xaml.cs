using System.Windows.Controls;

namespace lanbenia.pnds.view.parameters.complex.firmware;

/// <summary>
/// Firmware update: load a firmware file or find one, and write it to the device with progress.
/// </summary>
public partial class UCFirmwareUpdateView : UserControl
{
    public UCFirmwareUpdateView()
    {
        InitializeComponent();
    }
}
