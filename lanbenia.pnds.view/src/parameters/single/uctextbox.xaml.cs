using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace lanbenia.pnds.view.parameters.single;

/// <summary>
///   Interaktionslogik für UCTextBox.xaml
/// </summary>
public partial class UCTextBox
{
    #region IsPreview

    /// <summary>
    /// IsPreview is registered with this control as owner and without metadata, so it reads false
    /// until it is set.
    /// </summary>
    public static readonly DependencyProperty IsPreviewProperty =
        DependencyProperty.Register("IsPreview", typeof(bool), typeof(UCTextBox));

    /// <summary>
    /// Gets or sets a value indicating whether this instance is preview.
    /// </summary>
    /// <value><c>true</c> if this instance is preview; otherwise, <c>false</c>.</value>
    public bool IsPreview
    {
        get => (bool)GetValue(IsPreviewProperty);
        set => SetValue(IsPreviewProperty, value);
    }

    #endregion IsPreview

    /// <summary>
    ///   initializes a new instance of the <see cref="UCTextBox" /> class.
    /// </summary>
    public UCTextBox()
    {
        // XAML loading goes through InvokeAsync, so Popup and ToggleButton must not be accessed
        // while constructing.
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
        // The popup is anchored to the toggle button before IsOpen flips, so the same button opens
        // and closes it.
        Popup.PlacementTarget = ToggleButton;
        Popup.IsOpen = !Popup.IsOpen;
    }
}
