namespace lanbenia.pnds.model.enums;

/// <summary>
/// Command of a scripting element; the display text is the resource "ScriptingCommandType_Member".
/// </summary>
public enum ScriptingCommandType : byte
{
    ReadOd = 0,
    WriteOd = 1,
    CalculateFormula = 2,
    Sleep = 3,
    WaitFor = 4,
    Exit = 5
}
