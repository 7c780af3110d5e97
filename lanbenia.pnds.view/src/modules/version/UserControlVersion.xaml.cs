/*
 * Code-behind for an injected user control that only loads its XAML content, with no behaviour.
 */
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.version
{
    /// <summary>
    /// Interaktionslogik für UserControlVersion.xaml
    /// </summary>
    public partial class UserControlVersion : InjectedUserControl
    {
        public UserControlVersion()
        {
            InitializeComponent();
        }
    }
}
