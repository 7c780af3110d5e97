using System.Windows.Controls;

namespace lanbenia.pnds.view.parameters.single
{
    /// <summary>
    /// Interaction logic for UCConflict.xaml
    /// </summary>
    public partial class UCConflict : UserControl
    {
        public UCConflict()
        {
            // Builds the layout from the markup; named elements stay null before this.
            InitializeComponent();
        }
    }
}
