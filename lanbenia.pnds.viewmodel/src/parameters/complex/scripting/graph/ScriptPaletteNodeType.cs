/*
 * Node kinds offered by the script palette: command, switch, switch case and group.
 */
namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph;

public enum ScriptPaletteNodeType
{
    Command,
    Switch,
    SwitchCase,
    Group,
}
