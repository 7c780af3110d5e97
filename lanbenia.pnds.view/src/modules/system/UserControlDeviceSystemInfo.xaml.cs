/*
 * Code-behind for an injected user control that only loads its XAML content and adds no behaviour.
 */
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.system
{
    /// <summary>
    /// Interaktionslogik für UserControlDeviceSystemInfo.xaml
    /// </summary>
    public partial class UserControlDeviceSystemInfo : InjectedUserControl
    {
        public UserControlDeviceSystemInfo()
        {
            InitializeComponent();
        }
    }
}
