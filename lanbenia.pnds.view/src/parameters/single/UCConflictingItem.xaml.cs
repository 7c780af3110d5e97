using System.Windows.Controls;

namespace lanbenia.pnds.view.parameters.single
{
    /// <summary>
    /// Interaction logic for UCConflictingItem.xaml
    /// </summary>
    public partial class UCConflictingItem : UserControl
    {
        public UCConflictingItem()
        {
            // Loads the markup layout; code using named elements must follow this call.
            InitializeComponent();
        }
    }
}
