/*
 * Code-behind for a dialog window based on InjectedDialogWindow; its constructor only loads the
 * layout defined in the matching XAML.
 */
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.shared;

/// <summary>
/// Interaction logic for SelectObjectDictionaryDataEntry.xaml
/// </summary>
public partial class SelectObjectDictionaryDataEntry : InjectedDialogWindow, IDialog, IBaseDialog {
    public SelectObjectDictionaryDataEntry() { InitializeComponent(); }
}
