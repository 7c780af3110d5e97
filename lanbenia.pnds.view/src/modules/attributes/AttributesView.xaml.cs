using System.Windows.Controls;
using System.Windows.Input;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.attributes;

/// <summary>
/// The attributes tab: the attributes of the open project, the current system, module group or
/// module as name and value; an edit runs the view model's OnCellEditEnding command (bound to the
/// grid's Tag).
/// </summary>
public partial class AttributesView : InjectedUserControl
{
    public AttributesView()
    {
        InitializeComponent();
    }

    private void attributesDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        if (e.EditAction == DataGridEditAction.Commit && attributesDataGrid.Tag is ICommand command)
        {
            command.Execute(null);
        }
    }
}
