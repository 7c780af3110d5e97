using System.Windows;
using System.Windows.Input;

namespace lanbenia.pnds.view.application.shared;

/// <summary>
/// Runs a view model's Loaded or Loading command each time its view is shown (becomes visible):
/// the guided start-up stages, the cloud examples dialog and the object dictionary tree.
/// </summary>
public static class ShownCommandBehavior
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
        "Command", typeof(ICommand), typeof(ShownCommandBehavior), new PropertyMetadata(null, OnCommandChanged));

    public static ICommand GetCommand(DependencyObject d) => (ICommand)d.GetValue(CommandProperty);

    public static void SetCommand(DependencyObject d, ICommand value) => d.SetValue(CommandProperty, value);

    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element)
        {
            return;
        }
        element.IsVisibleChanged -= OnIsVisibleChanged;
        if (e.NewValue != null)
        {
            element.IsVisibleChanged += OnIsVisibleChanged;
            if (element.IsVisible)
            {
                Execute(element);
            }
        }
    }

    private static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is true)
        {
            Execute((UIElement)sender);
        }
    }

    private static void Execute(UIElement element)
    {
        ICommand command = GetCommand(element);
        if (command?.CanExecute(null) == true)
        {
            command.Execute(null);
        }
    }
}
