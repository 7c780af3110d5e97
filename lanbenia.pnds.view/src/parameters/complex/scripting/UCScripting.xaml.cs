/*
 * Code-behind for a WPF user control whose content is declared in XAML.
 */
using System.Windows.Controls;

namespace lanbenia.pnds.view.parameters.complex.scripting
{
    /// <summary>
    /// Interaktionslogik für UCScripting.xaml
    /// </summary>
    public partial class UCScripting : UserControl
    {
        public UCScripting()
        {
            // Builds that XAML content; omitting this leaves the control empty.
            InitializeComponent();
        }

    }
}
