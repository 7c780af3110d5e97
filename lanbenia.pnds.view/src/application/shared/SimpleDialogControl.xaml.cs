/*
 * Code-behind for a user control whose constructor only loads its XAML layout; it adds no event
 * handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace lanbenia.pnds.view.application.shared
{
  /// <summary>Interaction logic for SimpleDialogControl.xaml</summary>
  public partial class SimpleDialogControl : UserControl
  {
    public SimpleDialogControl()
    {
      InitializeComponent();
    }
  }
}
