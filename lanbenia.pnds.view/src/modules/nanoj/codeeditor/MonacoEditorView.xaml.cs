using System.ComponentModel;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.service.modules.nanoj;
using lanbenia.pnds.viewmodel.modules.nanoj.codeeditor;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.nanoj.codeeditor;

/// <summary>
/// The NanoJ editor: the Monaco page (Resources/Monaco/index.html) in a WebView2. The page's messages
/// go to MonacoEditorViewModel; the view model's tab and theme, and the NanoJ service's JavaScript
/// commands, go to the page.
/// </summary>
public partial class MonacoEditorView : InjectedUserControl
{
    private MonacoEditorViewModel _viewModel;
    private INanoJPrototypeService _nanoJPrototypeService;

    public MonacoEditorView()
    {
        InitializeComponent();
        WebView.NavigationCompleted += (_, e) => _viewModel?.NavigationCompletedCommand.Execute(e);
        WebView.WebMessageReceived += (_, e) => _viewModel?.WebMessageReceivedCommand.Execute(e);
        DataContextChanged += OnDataContextChanged;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _nanoJPrototypeService ??= IocHandler.Instance.ServiceProvider?.GetService<INanoJPrototypeService>();
        if (_nanoJPrototypeService != null)
        {
            _nanoJPrototypeService.JavaScriptCommands -= RunScript;
            _nanoJPrototypeService.JavaScriptCommands += RunScript;
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (_nanoJPrototypeService != null)
        {
            _nanoJPrototypeService.JavaScriptCommands -= RunScript;
        }
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (_viewModel != null)
        {
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }
        _viewModel = e.NewValue as MonacoEditorViewModel;
        if (_viewModel != null)
        {
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MonacoEditorViewModel.EditorSource) && _viewModel.EditorSource is CodeEditorTabInfo tab && tab.File != null)
        {
            RunScript(NanoJCommandsJavaScript.GetForJS_setTabText(tab.Text, tab.Location, tab.Language));
        }
        else if (e.PropertyName == nameof(MonacoEditorViewModel.Theme) && _viewModel.Theme != null)
        {
            RunScript(NanoJCommandsJavaScript.GetForJS_changeTheme(_viewModel.Theme));
        }
    }

    /// <summary>
    /// Runs a command in the page on the view's thread; a page that is not ready skips it.
    /// </summary>
    private void RunScript(string script)
    {
        Dispatcher.InvokeAsync(() => GuardedScriptExecution.TryExecuteScriptAsync(WebView, script));
    }
}
