using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.settings;

/// <summary>
/// The settings dialog: the settings menu, and the options of the chosen entry with their values.
/// </summary>
public partial class SettingsView : InjectedUserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
