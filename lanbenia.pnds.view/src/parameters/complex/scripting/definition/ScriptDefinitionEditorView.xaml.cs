using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.parameters.complex.scripting.definition;

/// <summary>
/// The script definition editor: the script's graph of commands and switches, edited through its toolbar.
/// </summary>
public partial class ScriptDefinitionEditorView : InjectedUserControl
{
    public ScriptDefinitionEditorView()
    {
        InitializeComponent();
    }
}
