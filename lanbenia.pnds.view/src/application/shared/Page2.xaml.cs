/*
 * Code-behind for a plain user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace lanbenia.pnds.view.application.shared
{
  /// <summary>Interaction logic for Page2.xaml</summary>
  public partial class Page2 : UserControl
  {
    public Page2()
    {
      InitializeComponent();
    }
  }
}
