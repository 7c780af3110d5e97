/*
 * Names the ways a jog can start.
 */
namespace lanbenia.pnds.model.enums;
public enum JogStartMode : int
{
    /// <summary>
    /// Zero, so an unset value defaults to Acceleration.
    /// </summary>
    Acceleration = 0x00
}
