using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.help;

/// <summary>
/// The help viewer: the help page at HelpUrl in a browser control.
/// </summary>
public partial class HelpViewerView : InjectedUserControl
{
    public HelpViewerView()
    {
        InitializeComponent();
    }
}
