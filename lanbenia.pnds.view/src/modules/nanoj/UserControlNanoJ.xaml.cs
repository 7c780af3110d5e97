using System.Windows.Controls;

namespace lanbenia.pnds.view.modules.nanoj
{
    /// <summary>
    /// Interaction logic for UserControlNanoJ.xaml
    /// </summary>
    public partial class UserControlNanoJ : UserControl
    {
        /// <summary>
        /// The markup holds only an empty Grid, with no handlers.
        /// </summary>
        public UserControlNanoJ()
        {
            InitializeComponent();
        }
    }
}
