/*
 * Code-behind for a console control: it closes a popup on a menu click, stops combo box typing at
 * 40 characters with a beep, applies a settings rename through the view model when a visible text
 * box loses focus, and keeps the wrap panel's width in step with a size change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Media;
using lanbenia.pnds.viewmodel.parameters.complex.nanoj;

namespace lanbenia.pnds.view.parameters.complex.nanoj
{
    public partial class UCNanoJConsole : UserControl
    {
        public UCNanoJConsole()
        {
            InitializeComponent();
        }

        private void Popup_MenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Exact type match, so the popup must itself be the sender; a subclass of Popup is not
            // closed.
            if (sender.GetType() == typeof(Popup))
            {
                ((Popup)sender).IsOpen = false;
            }
        }

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                // At 40 or more characters, every key except Backspace is blocked.
                if (comboBox.Text.Length >= 40)
                {
                    if (e.Key != Key.Back)
                    {
                        e.Handled = true; // Prevent the key event from being processed further
                        SystemSounds.Beep.Play(); // Play the beep sound
                    }
                }
            }
        }
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                UcNanoJViewModel viewModel = textBox.DataContext as UcNanoJViewModel;

                // A hidden text box losing focus triggers no rename.
                if (viewModel != null && textBox.IsVisible == true)
                {
                    viewModel.OnSettingsNameRenameApplyCommand();
                }
            }
        }
        private void WrapPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
           // Copies the sender's new width onto theWrapPanel.
           theWrapPanel.Width = e.NewSize.Width;
        }
    }
}
