using System.Windows.Controls;

namespace lanbenia.pnds.view.modules.monitoring
{
    /// <summary>
    /// One group of monitored values, each shown by the control its kind asks for.
    /// </summary>
    public partial class ActualGroupsView : UserControl
    {
        public ActualGroupsView()
        {
            InitializeComponent();
        }
    }
}
