/*
 * Code-behind that only loads the device selection stage's XAML layout; it derives from
 * InjectedUserControl.
 */
using System.Windows;
using System.Windows.Controls;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.startup.guided
{
    public partial class DeviceSelectionStageView : InjectedUserControl
    {
        public DeviceSelectionStageView()
        {
            InitializeComponent();
        }
    }
}
