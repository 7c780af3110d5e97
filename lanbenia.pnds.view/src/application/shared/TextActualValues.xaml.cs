using System.Windows.Controls;

namespace lanbenia.pnds.view.application.shared
{
    /// <summary>
    /// A monitored value shown as text; the actual values wizard offers it by this class name.
    /// </summary>
    public partial class TextActualValues : UserControl
    {
        public TextActualValues()
        {
            InitializeComponent();
        }
    }
}
