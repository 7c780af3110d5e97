using System.Windows.Controls;

namespace lanbenia.pnds.view.parameters.complex.movingtest;

/// <summary>
/// Moving test: positioning, velocity or torque steps run once, a number of times or endlessly.
/// </summary>
public partial class UCMovingTestView : UserControl
{
    public UCMovingTestView()
    {
        InitializeComponent();
    }
}
