/*
 * Code-behind for a window where a button picks the color of the ColorRangeProperty bound as its
 * DataContext. A click opens a Windows Forms color dialog. On OK, the chosen color becomes the
 * button's background and is written back to the range.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;
using lanbenia.pnds.service.tree.shared;
using lanbenia.wpfbase.converters;
using lanbenia.wpfbase.dialogs;
using System.Drawing;
using Button = System.Windows.Controls.Button;

namespace lanbenia.pnds.view.application.shared;

public partial class ColorControlListDialogWindow : Window, IDialog, IBaseDialog
{

    public ColorControlListDialogWindow()
    {
        InitializeComponent();
    }

    private void ChangeColor_Click(object sender, RoutedEventArgs e)
    {

        using (ColorDialog colorDialog = new())
        {
            // The dialog opens only when the clicked button's DataContext is a ColorRangeProperty;
            // cancelling leaves both the button and the range unchanged.
            if ((((Button)e.Source).DataContext as ColorRangeProperty) is ColorRangeProperty colRange && colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Drawing.Color selected = System.Drawing.Color.FromArgb(colorDialog.Color.A, colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);
                (sender as Button).Background = new System.Windows.Media.SolidColorBrush(CustomColorConverter.ToSWMColor(selected));
                colRange.RangeColor = selected;
            }
        }
    }
}
