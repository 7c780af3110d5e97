using System.Windows.Controls;

namespace lanbenia.pnds.view.application.startup;

/// <summary>
/// One news story of the start-up assistant, read in full.
/// </summary>
public partial class NewsItemView : UserControl
{
    public NewsItemView()
    {
        InitializeComponent();
    }
}
