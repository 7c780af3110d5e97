using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.settings;

/// <summary>
/// The theme editor: choose, create, edit, save and remove colour themes.
/// </summary>
public partial class ThemeEditorView : InjectedUserControl
{
    public ThemeEditorView()
    {
        InitializeComponent();
    }
}
