using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using lanbenia.wpfbase.controls;

namespace lanbenia.pnds.view.application.shared
{
  /// <summary>
  /// Interaction logic for PropertiesDialogView.xaml
  /// </summary>
  public partial class PropertiesDialogView : DialogWindow
  {
    public PropertiesDialogView() : base()
    {
      InitializeComponent();
    }

    private void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Enter || e.Key == Key.Return)
      {
        // Focus moves to the element after propertyDataGrid in tab order.
        propertyDataGrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
      }
    }

    /// <summary>
    /// The edited pair goes to the view model's CurrentCellChanged command (bound to the grid's
    /// Tag) once the edit has reached it, which is after this event.
    /// </summary>
    private void propertyDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
      if (e.EditAction == DataGridEditAction.Commit && propertyDataGrid.Tag is ICommand command)
      {
        object pair = e.Row.Item;
        Dispatcher.BeginInvoke(() => command.Execute(pair));
      }
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // Focus is moved to the grid before DataContext is cleared, so it leaves any editor while
      // the view model is still bound.
      propertyDataGrid.Focus();
      e.Cancel = false; // do not cancel closing
      this.DataContext = null; // the view model (*.ICommandSupportInitialization) will be disposed
    }
  }
}
