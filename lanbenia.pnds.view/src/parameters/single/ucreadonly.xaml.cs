/*
 * Code-behind for a read-only parameter display that exposes an IsPreview flag and toggles a popup
 * next to its toggle button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace lanbenia.pnds.view.parameters.single;

/// <summary>
///   Interaktionslogik für UCReadOnly.xaml
/// </summary>
public partial class UCReadOnly
{
    #region IsPreview

    /// <summary>
    /// Without registered metadata the default is false, so IsPreview stays false until a binding
    /// or setter changes it.
    /// </summary>
    public static readonly DependencyProperty IsPreviewProperty =
        DependencyProperty.Register("IsPreview", typeof(bool), typeof(UCReadOnly));

    public bool IsPreview
    {
        get => (bool)GetValue(IsPreviewProperty);
        set => SetValue(IsPreviewProperty, value);
    }

    #endregion IsPreview

    /// <summary>
    ///   initializes a new instance of the <see cref="UCReadOnly" /> class.
    /// </summary>
    public UCReadOnly()
    {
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
        // PlacementTarget is assigned before IsOpen so the popup is positioned relative to
        // ToggleButton when it appears.
        Popup.PlacementTarget = ToggleButton;
        Popup.IsOpen = !Popup.IsOpen;
    }
}
