using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.about;

/// <summary>
/// The about dialog: version, licence and the components the program is built from.
/// </summary>
public partial class AboutView : InjectedUserControl
{
    public AboutView()
    {
        InitializeComponent();
    }
}
