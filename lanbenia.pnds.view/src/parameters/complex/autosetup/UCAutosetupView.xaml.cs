using System.Windows.Controls;

namespace lanbenia.pnds.view.parameters.complex.autosetup;

/// <summary>
/// Auto setup: starts the device's auto setup and shows its progress.
/// </summary>
public partial class UCAutosetupView : UserControl
{
    public UCAutosetupView()
    {
        InitializeComponent();
    }
}
