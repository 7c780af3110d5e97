using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.startup.guided;

/// <summary>
/// Shared Enter handling for the search inputs in the guided startup stages:
/// moves focus on from the text box, runs the view model's SearchDevice method
/// and then returns focus to the text box.
/// </summary>
public abstract class SearchInputUserControl : InjectedUserControl
{
    public static readonly RoutedCommand SearchEnterCommand = new();

    protected void SearchEnterCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }

    /// <summary>
    /// async void, because it is a routed command handler. An exception thrown by SearchDevice
    /// escapes to the dispatcher.
    /// </summary>
    protected async void SearchEnterCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        // Assumes the command is raised from a TextBox; any other source throws here.
        var textBox = e.OriginalSource as TextBox;
        // Moving focus away first pushes the text into the view model, because TextBox.Text
        // updates its source on LostFocus by default.
        textBox!.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        // The DataContext must have a public parameterless SearchDevice that returns a Task.
        // Otherwise the call fails at run time.
        await (Task)DataContext.GetType().GetMethod("SearchDevice")!.Invoke(DataContext, null)!;
        textBox.Focus();
    }
}
