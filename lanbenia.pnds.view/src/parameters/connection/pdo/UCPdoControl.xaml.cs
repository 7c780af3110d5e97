/*
 * User control whose constructor passes its XAML initialization to
 * WpfApplicationInvoker.InvokeAsync.
 */
using System.Windows.Controls;

using lanbenia.wpfbase.utils;

namespace lanbenia.pnds.view.parameters.connection.pdo;

public partial class UCPdoControl : UserControl
{
	public UCPdoControl()
	{
		WpfApplicationInvoker.InvokeAsync(() => InitializeComponent());
	}
}
