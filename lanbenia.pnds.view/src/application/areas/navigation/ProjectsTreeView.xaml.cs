using System.Windows;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.areas.navigation;

/// <summary>
/// The project navigation tree: the project's systems, their module groups and modules and the
/// modules' control groups, each with the actions of its context menu.
/// </summary>
public partial class ProjectsTreeView : InjectedUserControl
{
    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
        nameof(SelectedItem), typeof(object), typeof(ProjectsTreeView));

    public ProjectsTreeView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The tree's selected item, for the main window's menus that act on the selected system.
    /// </summary>
    public object SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        private set => SetValue(SelectedItemProperty, value);
    }

    private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        SelectedItem = e.NewValue;
    }
}
