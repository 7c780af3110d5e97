/*
 * Code-behind that only loads the motor selection stage's XAML layout; it derives from
 * InjectedUserControl.
 */
using System.Windows;
using System.Windows.Controls;
using lanbenia.pnds.view.Properties;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.startup.guided
{
    public partial class MotorSelectionStageView : InjectedUserControl
    {
        public MotorSelectionStageView()
        {
            InitializeComponent();
        }
    }
}
