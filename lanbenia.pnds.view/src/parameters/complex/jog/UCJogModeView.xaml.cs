using System.Windows.Controls;

namespace lanbenia.pnds.view.parameters.complex.jog;

/// <summary>
/// Jog mode: turn the motor either way, fast or slow, until Stop.
/// </summary>
public partial class UCJogModeView : UserControl
{
    public UCJogModeView()
    {
        InitializeComponent();
    }
}
