/*
 * Code-behind that only loads the control's XAML-defined layout when the control is constructed.
 */
namespace lanbenia.pnds.view.modules.conflicts
{
    /// <summary>
    /// Interaktionslogik für UserControlConflicts.xaml
    /// </summary>
    public partial class UserControlConflicts : wpfbase.ioc.InjectedUserControl
    {
        public UserControlConflicts()
        {
            // Builds the XAML content; named elements are unavailable before this call.
            InitializeComponent();
        }
    }
}
