using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.areas.navigation;

/// <summary>
/// The project navigation tree: the project's systems, their module groups and modules and the
/// modules' control groups, each with the actions of its context menu.
/// </summary>
public partial class ProjectsTreeView : InjectedUserControl
{
    public ProjectsTreeView()
    {
        InitializeComponent();
    }
}
