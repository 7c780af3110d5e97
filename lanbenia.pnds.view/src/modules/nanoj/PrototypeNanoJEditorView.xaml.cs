using System.Windows;
using lanbenia.pnds.viewmodel.modules;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.nanoj;

/// <summary>
/// The NanoJ editor: the project's files, the Monaco editor, and build, upload, start and stop on the device.
/// </summary>
public partial class PrototypeNanoJEditorView : InjectedUserControl
{
    public PrototypeNanoJEditorView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    /// <summary>
    /// Shown in a window of its own, the editor docks back into the main window when the user closes
    /// that window (MainViewModel ignores the report while it closes the window itself).
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Loaded -= OnLoaded;
        if (Window.GetWindow(this) is Window window && window != Application.Current?.MainWindow && DataContext is BaseDetachableViewModel viewModel)
        {
            window.Closed += (_, _) => viewModel.HandleWindowClosing();
        }
    }
}
