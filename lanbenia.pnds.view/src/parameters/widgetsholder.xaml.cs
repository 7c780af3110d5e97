using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using lanbenia.wpfbase.bindings;
using lanbenia.wpfbase.controls.helpers;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.parameters;

/// <summary>
///   Interaktionslogik für WidgetsHolder.xaml
/// </summary>
public partial class WidgetsHolder : InjectedWidgetHolder
{
    public WidgetsHolder()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Handles the Click event of the Popup_MenuItem_OnClick control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void Popup_MenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        // Only a sender of exactly type Popup is closed. Any other sender, including a subclass of
        // Popup, is ignored.
        if (sender.GetType() == typeof(Popup))
        {
            // ReSharper disable once PossibleNullReferenceException
            (sender as Popup).IsOpen = false;
        }
    }

    private void scrollViewer_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
    {
        // Marking the request handled stops it here, so a widget taking focus does not scroll the
        // holder.
        e.Handled = true;
    }

    /// <summary>
    /// Selects the current item.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="KeyboardFocusChangedEventArgs" /> instance containing the event data.</param>
    protected void SelectCurrentItem(object sender, KeyboardFocusChangedEventArgs e)
    {
        var item = (ListBoxItem)sender;
        if (item != null)
        {
            // Every list box is cleared first (-1 means no selection), so only one item across all
            // groups stays selected. If no list comes back, the clearing is skipped.
            AllGroupHolderListBox.ListBoxControls()?.ForEach(x => ((ListBox)x).SelectedIndex = -1);
            item.IsSelected = true;
        }
    }
}
