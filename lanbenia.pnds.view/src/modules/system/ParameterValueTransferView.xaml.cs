/*
 * Code-behind for an injected user control that only loads its XAML content and adds no behaviour.
 */
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.system
{
    /// <summary>
    /// Interaction logic for ParameterValueTransferView.xaml
    /// </summary>
    public partial class ParameterValueTransferView : InjectedUserControl
    {
        public ParameterValueTransferView()
        {
            InitializeComponent();
        }
    }
}
