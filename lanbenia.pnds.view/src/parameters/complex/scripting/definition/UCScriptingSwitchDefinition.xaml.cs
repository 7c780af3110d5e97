/*
 * Code-behind for a WPF control whose only behaviour is making a mouse click on a switch-case grid
 * row select that row.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace lanbenia.pnds.view.parameters.complex.scripting.definition
{
    public partial class UCScriptingSwitchDefinition : UserControl
    {
        public UCScriptingSwitchDefinition()
        {
            InitializeComponent();
        }

        private void SwitchCase_DataGridRow_MouseClick(object sender, MouseButtonEventArgs e)
        {
            // Events from any sender other than a DataGridRow are ignored.
            if (sender is DataGridRow row)
            {
                // Selects by the row's bound data item, not the row element.
                this.SwitchCasesDataGrid.SelectedItem = row.Item;
            }
        }
    }
}
