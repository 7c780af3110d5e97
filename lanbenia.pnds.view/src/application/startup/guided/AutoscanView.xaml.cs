using System.Windows.Controls;

namespace lanbenia.pnds.view.application.startup.guided
{
    /// <summary>
    /// The guided start-up's autoscan stage: choose the bus adapters, scan, pick the devices found.
    /// </summary>
    public partial class AutoscanView : UserControl
    {
        public AutoscanView()
        {
            InitializeComponent();
        }
    }
}
