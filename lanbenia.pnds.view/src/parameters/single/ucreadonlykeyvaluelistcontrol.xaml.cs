/*
 * Code-behind for a read-only key-value list parameter control. It registers IsPreview, wires a
 * button that toggles an anchored popup, and adds a handler that closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace lanbenia.pnds.view.parameters.single;

/// <summary>
///   Interaktionslogik für UCReadOnlyKeyValueListControl.xaml
/// </summary>
public partial class UCReadOnlyKeyValueListControl
{
    #region IsPreview

    public static readonly DependencyProperty IsPreviewProperty =
        DependencyProperty.Register("IsPreview", typeof(bool), typeof(UCReadOnlyKeyValueListControl));

    public bool IsPreview
    {
        get => (bool)GetValue(IsPreviewProperty);
        set => SetValue(IsPreviewProperty, value);
    }

    #endregion IsPreview

    /// <summary>
    ///   initializes a new instance of the <see cref="UCReadOnlyKeyValueListControl" /> class.
    /// </summary>
    public UCReadOnlyKeyValueListControl()
    {
        // InitializeComponent is handed to WpfApplicationInvoker.InvokeAsync, so element fields
        // such as Popup are unset until that delegate has run.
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
        // Re-anchoring on each click keeps the popup attached to ToggleButton; IsOpen is then
        // flipped.
        Popup.PlacementTarget = ToggleButton;
        Popup.IsOpen = !Popup.IsOpen;
    }
}
