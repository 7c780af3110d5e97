using System.Windows;
using lanbenia.pnds.viewmodel.application.startup;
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
        Loaded += OnLoaded;
    }

    /// <summary>
    /// The view model learns the window the assistant is shown in, whose closing closes the program.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Loaded -= OnLoaded;
        if (DataContext is StartUpAssistantViewModel viewModel && Window.GetWindow(this) is Window window && window != Application.Current?.MainWindow)
        {
            viewModel.LoadedWindowCommand.Execute(window);
        }
    }
}
