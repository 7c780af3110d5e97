namespace lanbenia.pnds.model.enums;
/// <summary>
/// Scripting element type (Command, Switch, Group)
/// </summary>
public enum ScriptingElementType : byte
{
    /// <summary>
    /// Command
    /// </summary>
    Command = 1,

    /// <summary>
    /// Switch
    /// </summary>
    Switch = 2,

    /// <summary>
    /// Group
    /// </summary>
    Group = 3
}
