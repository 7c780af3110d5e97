/*
 * Code-behind for a system settings control that only builds its XAML on construction.
 */
using lanbenia.wpfbase.ioc;

using System.Windows.Controls;

namespace lanbenia.pnds.view.parameters.connection;

public partial class UserControlSystemSettings : InjectedUserControl
{
	public UserControlSystemSettings() => InitializeComponent();

}
