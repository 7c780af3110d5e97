/*
 * Code-behind for a dialog window based on InjectedDialogWindow; the constructor only loads the
 * XAML layout.
 */
using System.Windows;

using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.shared
{
  /// <summary>Interaction logic for ComplexParameters.xaml</summary>
  public partial class ComplexParameters : InjectedDialogWindow
  {
    public ComplexParameters()
    {
      InitializeComponent();
    }
  }
}
