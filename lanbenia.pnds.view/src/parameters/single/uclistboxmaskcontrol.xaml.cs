/*
 * Code-behind for a list box mask parameter control: an IsPreview dependency property plus popup
 * handling. The button shows or hides the popup, and a popup click hides it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace lanbenia.pnds.view.parameters.single;

/// <summary>
///   Interaktionslogik für UCListBoxMaskControl.xaml
/// </summary>
public partial class UCListBoxMaskControl
{
    #region IsPreview

    public static readonly DependencyProperty IsPreviewProperty =
        DependencyProperty.Register("IsPreview", typeof(bool), typeof(UCListBoxMaskControl));

    public bool IsPreview
    {
        get => (bool)GetValue(IsPreviewProperty);
        set => SetValue(IsPreviewProperty, value);
    }

    #endregion
    /// <summary>
    ///   initializes a new instance of the <see cref="UCListBoxMaskControl" /> class.
    /// </summary>
    public UCListBoxMaskControl()
    {
        // Passes InitializeComponent as a delegate to WpfApplicationInvoker.InvokeAsync instead of
        // building the visual tree inline.
        wpfbase.utils.WpfApplicationInvoker.InvokeAsync(() =>InitializeComponent());
    }

    private void Popup_MenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        // Only an exact Popup sender is closed; the check compares types, not assignability.
        if (sender.GetType() == typeof(Popup))
        {
            // ReSharper disable once PossibleNullReferenceException
            (sender as System.Windows.Controls.Primitives.Popup).IsOpen = false;
        }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        Popup.PlacementTarget = ToggleButton;
        Popup.IsOpen = !Popup.IsOpen;
    }
}
