/*
 * Code-behind for a parameter control with a bindable IsPreview flag and a popup. A button anchors
 * and toggles the popup, and a menu handler closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace lanbenia.pnds.view.parameters.single;

/// <summary>
///   Interaktionslogik für UCBitControl.xaml
/// </summary>
public partial class UCBitControl
{
    #region IsPreview

    public static readonly DependencyProperty IsPreviewProperty =
        DependencyProperty.Register("IsPreview", typeof(bool), typeof(UCBitControl));

    public bool IsPreview
    {
        get => (bool)GetValue(IsPreviewProperty);
        set => SetValue(IsPreviewProperty, value);
    }

    #endregion IsPreview

    /// <summary>
    ///   initializes a new instance of the <see cref="UCBitControl" /> class.
    /// </summary>
    public UCBitControl()
    {
        // InitializeComponent runs through WpfApplicationInvoker.InvokeAsync rather than directly,
        // so named parts such as Popup may still be null right after construction.
        wpfbase.utils.WpfApplicationInvoker.InvokeAsync(() => InitializeComponent());
    }

    private void Popup_MenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        if (sender.GetType() == typeof(Popup))
        {
            // ReSharper disable once PossibleNullReferenceException
            (sender as System.Windows.Controls.Primitives.Popup).IsOpen = false;
        }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // Setting the placement target first makes the popup open beside ToggleButton; each click
        // flips it between open and closed.
        Popup.PlacementTarget = ToggleButton;
        Popup.IsOpen = !Popup.IsOpen;
    }
}
