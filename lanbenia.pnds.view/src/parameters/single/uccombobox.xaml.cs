/*
 * Code-behind for a combo box parameter control that carries an IsPreview property and manages a
 * popup through two click handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace lanbenia.pnds.view.parameters.single;

/// <summary>
///   Interaktionslogik für UCComboBox.xaml
/// </summary>
public partial class UCComboBox
{
    #region IsPreview

    public static readonly DependencyProperty IsPreviewProperty =
        DependencyProperty.Register("IsPreview", typeof(bool), typeof(UCComboBox));

    public bool IsPreview
    {
        get => (bool)GetValue(IsPreviewProperty);
        set => SetValue(IsPreviewProperty, value);
    }

    #endregion IsPreview

    /// <summary>
    ///   initializes a new instance of the <see cref="UCComboBox" /> class.
    /// </summary>
    public UCComboBox()
    {
        // Deferred through WpfApplicationInvoker.InvokeAsync; code that touches Popup or
        // ToggleButton must not assume the XAML is loaded when the constructor returns.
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
        // The popup is re-anchored to ToggleButton on every click, then its open state is
        // inverted, so a first click opens it and a second closes it.
        Popup.PlacementTarget = ToggleButton;
        Popup.IsOpen = !Popup.IsOpen;
    }
}
