/*
 * User control whose constructor passes its XAML initialization to
 * WpfApplicationInvoker.InvokeAsync rather than running it inline.
 */
using System.Windows.Controls;

using lanbenia.wpfbase.utils;

namespace lanbenia.pnds.view.parameters.complex.tuning;

public partial class UCTuningParameterGroup : UserControl
{
public UCTuningParameterGroup()
{
	WpfApplicationInvoker.InvokeAsync(() => InitializeComponent());
}
}
