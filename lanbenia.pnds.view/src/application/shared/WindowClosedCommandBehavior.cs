using System.Windows;
using System.Windows.Input;

namespace lanbenia.pnds.view.application.shared;

/// <summary>
/// Runs a view model's WindowClosed command when the window of its own that the view is shown in
/// closes (settings, notifications, document viewer, monitoring, oscilloscope), so the main window
/// learns it is closed. Inside the main window nothing is run.
/// </summary>
public static class WindowClosedCommandBehavior
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
        "Command", typeof(ICommand), typeof(WindowClosedCommandBehavior), new PropertyMetadata(null, OnCommandChanged));

    public static ICommand GetCommand(DependencyObject d) => (ICommand)d.GetValue(CommandProperty);

    public static void SetCommand(DependencyObject d, ICommand value) => d.SetValue(CommandProperty, value);

    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FrameworkElement element && e.OldValue == null && e.NewValue != null)
        {
            element.Loaded += OnLoaded;
        }
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        var element = (FrameworkElement)sender;
        element.Loaded -= OnLoaded;
        Window window = Window.GetWindow(element);
        if (window != null && window != Application.Current?.MainWindow)
        {
            window.Closed += (_, _) => GetCommand(element)?.Execute(null);
        }
    }
}
