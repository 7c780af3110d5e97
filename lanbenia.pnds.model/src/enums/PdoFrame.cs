namespace lanbenia.pnds.model.enums;

/// <summary>
/// CAN frame format of a PDO COB-ID; no member is named by the code yet, so only the stored number
/// is kept.
/// </summary>
public enum PdoFrame
{
}
