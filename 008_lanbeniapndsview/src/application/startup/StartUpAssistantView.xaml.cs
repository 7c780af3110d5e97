using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.startup;

/// <summary>
/// The start-up assistant: recent projects, a new project from a template, news and updates, and the guided setup.
/// </summary>
public partial class StartUpAssistantView : InjectedUserControl
{
    public StartUpAssistantView()
    {
        InitializeComponent();
    }
}
