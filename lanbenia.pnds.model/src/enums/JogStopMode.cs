/*
 * Names the ways a jog can stop.
 */
namespace lanbenia.pnds.model.enums;
public enum JogStopMode : int
{
    /// <summary>
    /// Zero, so an unset value defaults to Shutdown.
    /// </summary>
    Shutdown = 0x00,
    Deceleration = 0x01
}
