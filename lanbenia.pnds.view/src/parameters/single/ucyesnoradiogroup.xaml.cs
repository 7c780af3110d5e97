using System.Windows;
using System.Windows.Controls;

namespace lanbenia.pnds.view.parameters.single;

/// <summary>
///   Interaktionslogik für UCYesNoRadioGroup.xaml
/// </summary>
public partial class UCYesNoRadioGroup
{
    /// <summary>
    ///   initializes a new instance of the <see cref="UCYesNoRadioGroup" /> class.
    /// </summary>
    public UCYesNoRadioGroup()
    {
        // Unlike the other single editors, this one loads its XAML directly, so named elements
        // exist once construction finishes.
        InitializeComponent();
    }
}
