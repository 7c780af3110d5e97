/*
 * Code-behind for a colored key-value list parameter control: it registers an IsPreview flag and
 * opens or closes a popup anchored to its toggle button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace lanbenia.pnds.view.parameters.single;

/// <summary>
/// Interaktionslogik für UCColoredKeyValueListControl.xaml
/// </summary>
public partial class UCColoredKeyValueListControl
{
    #region IsPreview

    /// <summary>
    /// No metadata is given, so the property defaults to false and is registered under this control
    /// type only.
    /// </summary>
    public static readonly DependencyProperty IsPreviewProperty =
        DependencyProperty.Register("IsPreview", typeof(bool), typeof(UCColoredKeyValueListControl));

    public bool IsPreview
    {
        get => (bool)GetValue(IsPreviewProperty);
        set => SetValue(IsPreviewProperty, value);
    }

    #endregion

    /// <summary>
    ///   Initializes a new instance of the <see cref="UCColoredKeyValueListControl" /> class.
    /// </summary>
    public UCColoredKeyValueListControl()
    {
        wpfbase.utils.WpfApplicationInvoker.InvokeAsync(() => InitializeComponent());
    }
    

    private void Popup_MenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        // GetType equality matches only a sender whose runtime type is exactly Popup; subclasses
        // and other senders leave the popup as it is.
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
