/*
 * Code-behind for a user control whose popup is toggled from a button and anchored to
 * ToggleButton; its menu handler closes the popup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using lanbenia.wpfbase.utils;

namespace lanbenia.pnds.view.application.shared
{
  /// <summary>Interaction logic for MonitorTextValuesControl.xaml</summary>
  public partial class MonitorTextValuesControl : UserControl
  {
    public MonitorTextValuesControl()
    {
      WpfApplicationInvoker.InvokeAsync(() =>
      {
        InitializeComponent();
      });
    }

    private void Popup_MenuItem_OnClick(object sender, RoutedEventArgs e)
    {
      // Exact type match: the popup closes only when the event's sender is a Popup instance, not a
      // subclass.
      if (sender.GetType() == typeof(Popup))
      {
        (sender as Popup).IsOpen = false;
      }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      Popup.PlacementTarget = ToggleButton;
      Popup.IsOpen = !Popup.IsOpen;
    }
  }
}
