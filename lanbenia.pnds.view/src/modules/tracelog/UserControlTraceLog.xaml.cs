/*
 * Code-behind for an injected user control that only loads its XAML content and adds no behaviour.
 */
using System.Windows;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.tracelog
{
    /// <summary>
    /// Interaktionslogik für UserControlTraceLog.xaml
    /// </summary>
    public partial class UserControlTraceLog : InjectedUserControl
    {
        public UserControlTraceLog()
        {
            InitializeComponent();
        }
    }
}
