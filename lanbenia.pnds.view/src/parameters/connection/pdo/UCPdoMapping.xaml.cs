/*
 * Code-behind for a PDO mapping view whose menu click handler closes the sender when it is a
 * Popup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace lanbenia.pnds.view.parameters.connection.pdo;

public partial class UCPdoMapping : UserControl
{
public UCPdoMapping() => InitializeComponent();

void Popup_MenuItem_OnClick(object sender, RoutedEventArgs e)
{
	// The exact type must match, so subclasses of Popup stay open.
	if (sender.GetType() == typeof(Popup))
		(sender as Popup)!.IsOpen = false;
}
}
