using System.Windows.Controls;

namespace lanbenia.pnds.view.application.startup;

/// <summary>
/// The start-up assistant's release notes: the newer release the update check found, or why
/// there is none.
/// </summary>
public partial class ReleaseInformationView : UserControl
{
    public ReleaseInformationView()
    {
        InitializeComponent();
    }
}
