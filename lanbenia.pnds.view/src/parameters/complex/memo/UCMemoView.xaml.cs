using System.Windows.Controls;

namespace lanbenia.pnds.view.parameters.complex.memo;

/// <summary>
/// Memo: a note kept with the project, edited after Edit.
/// </summary>
public partial class UCMemoView : UserControl
{
    public UCMemoView()
    {
        InitializeComponent();
    }
}
