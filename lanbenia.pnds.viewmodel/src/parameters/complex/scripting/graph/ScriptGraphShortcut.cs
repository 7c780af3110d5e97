/*
 * Script graph shortcut actions: undo, redo, delete, copy, paste, escape, or None.
 */
namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph;

public enum ScriptGraphShortcut
{
    None,
    Undo,
    Redo,
    Delete,
    Copy,
    Paste,
    Escape,
}
