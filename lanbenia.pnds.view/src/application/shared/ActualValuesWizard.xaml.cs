/*
 * Code-behind for a dialog window based on InjectedDialogWindow, whose constructor only loads the
 * layout from the matching XAML.
 */
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using System.Windows;

namespace lanbenia.pnds.view.application.shared;

public partial class ActualValuesWizard : InjectedDialogWindow, IDialog, IBaseDialog {
    public ActualValuesWizard() { InitializeComponent(); }
}
