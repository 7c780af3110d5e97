using System.Windows;
using System.Windows.Input;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph;

/// <summary>
/// Maps <see cref="Key"/> + <see cref="ModifierKeys"/> combinations to the matching
/// <see cref="ScriptGraphShortcut"/> enum value. This keeps shortcut translation in one place so
/// different UI surfaces all resolve identically.
/// </summary>
public static class ScriptGraphShortcuts
{
    /// <summary>
    /// Returns the <see cref="ScriptGraphShortcut"/> matching the given key and modifier state, or
    /// <see cref="ScriptGraphShortcut.None"/> when the combination is not recognised.
    /// </summary>
    public static ScriptGraphShortcut FromKeyGesture(Key key, ModifierKeys modifiers)
    {
        // Modifiers are compared by equality, so extra modifiers such as Ctrl+Alt+Z match nothing
        // and return None.
        return key switch
        {
            Key.Z    when modifiers == ModifierKeys.Control                    => ScriptGraphShortcut.Undo,
            Key.Z    when modifiers == (ModifierKeys.Control | ModifierKeys.Shift) => ScriptGraphShortcut.Redo,
            Key.Y    when modifiers == ModifierKeys.Control                    => ScriptGraphShortcut.Redo,
            Key.C    when modifiers == ModifierKeys.Control                    => ScriptGraphShortcut.Copy,
            Key.V    when modifiers == ModifierKeys.Control                    => ScriptGraphShortcut.Paste,
            Key.Delete when modifiers == ModifierKeys.None                     => ScriptGraphShortcut.Delete,
            Key.Escape when modifiers == ModifierKeys.None                     => ScriptGraphShortcut.Escape,
            _                                                                  => ScriptGraphShortcut.None,
        };
    }
}
