/*
 * Maps a statusword to a state by testing it against fixed bit patterns in turn. The first match
 * wins, and anything else is Unknown.
 */
namespace lanbenia.pnds.service.comm;

/// <summary>
/// Reads the CiA 402 device state from the statusword (bits 0-3, 5 and 6).
/// </summary>
public static class DS402StateHelper
{
    public static DS402State DecodeStatusWord(ushort statusWord)
    {
        if ((statusWord & 0x4F) == 0x00) return DS402State.NotReadyToSwitchOn;
        if ((statusWord & 0x4F) == 0x40) return DS402State.SwitchOnDisabled;
        // Bit 5 joins the mask from here on to tell these states apart. For example, 0x0237 fails
        // the earlier tests, since it masks to 0x07 under 0x4F, and masks to 0x27 here, which is
        // OperationEnabled.
        if ((statusWord & 0x6F) == 0x21) return DS402State.ReadyToSwitchOn;
        if ((statusWord & 0x6F) == 0x23) return DS402State.SwitchenOn;
        if ((statusWord & 0x6F) == 0x27) return DS402State.OperationEnabled;
        if ((statusWord & 0x6F) == 0x07) return DS402State.QuickStopActive;
        if ((statusWord & 0x4F) == 0x0F) return DS402State.FaultReactionActive;
        if ((statusWord & 0x4F) == 0x08) return DS402State.Fault;
        return DS402State.Unknown;
    }
}
