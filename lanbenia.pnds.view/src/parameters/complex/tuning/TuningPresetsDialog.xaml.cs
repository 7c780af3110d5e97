/*
 * Code-behind for a dialog window that only builds its XAML-defined content when constructed.
 */
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.parameters.complex.tuning;

public partial class TuningPresetsDialog : InjectedDialogWindow, IDialog, IBaseDialog
{
	public TuningPresetsDialog() => InitializeComponent();
}
