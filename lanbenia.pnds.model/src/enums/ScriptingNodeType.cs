namespace lanbenia.pnds.model.enums;
/// <summary>
/// How to decode the command type
/// </summary>
public enum ScriptingNodeType : byte
{
    /// <summary>
    /// Node codes differ from ScriptingElementType: Group is five here.
    /// </summary>
    Command     = 0x01,
    Switch      = 0x02,
    SwitchCase  = 0x03,
    SwitchEnd   = 0x04,
    Group       = 0x05
}
