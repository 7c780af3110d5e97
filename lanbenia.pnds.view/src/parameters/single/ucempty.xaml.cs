using System.Windows.Controls;

namespace lanbenia.pnds.view.parameters.single;

/// <summary>
///   Interaktionslogik für UCEmpty.xaml
/// </summary>
public partial class UCEmpty : UserControl
{
    /// <summary>
    ///   initializes a new instance of the <see cref="UCEmpty" /> class.
    /// </summary>
    public UCEmpty()
    {
        // The control has no code logic; its content comes only from its XAML.
        InitializeComponent();
    }
}
