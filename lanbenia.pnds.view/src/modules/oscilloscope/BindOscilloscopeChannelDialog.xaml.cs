/*
 * Code-behind for a dialog that closes with a true DialogResult when its default button is
 * clicked, its grid is double-clicked or Enter is pressed in the grid. On activation it focuses
 * the data grid, so Enter works without a click first.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using lanbenia.wpfbase.controls;
using lanbenia.wpfbase.dialogs;

namespace lanbenia.pnds.view.modules.oscilloscope
{
    public partial class BindOscilloscopeChannelDialog : DialogWindow, IDialog, IBaseDialog
    {
        public BindOscilloscopeChannelDialog()
        {
            InitializeComponent();
        }

        private void DefaultButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            EndDialog();
        }

        private void GridDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EndDialog();
        }

        private void EndDialog()
        {
            DialogResult = true;
            Close();
        }

        private void GridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter is marked handled so the grid does not also act on it while the window
                // closes.
                e.Handled = true;
                EndDialog();
            }
        }

        private void WindowActivated(object sender, EventArgs e)
        {
            this.dataGrid.Focus();
        }
    }
}
