/*
 * Code-behind for a wizard dialog window based on InjectedDialogWindow; a button click moves
 * keyboard focus to NextButton.
 */
using System.Windows;

using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.shared
{
  /// <summary>Interaction logic for ParametersWizard.xaml</summary>
  public partial class ParametersWizard : InjectedDialogWindow
  {
    #region c'tors

    public ParametersWizard()
    {
      InitializeComponent();
    }
    #endregion

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      NextButton.Focus();
    }
  }
}
