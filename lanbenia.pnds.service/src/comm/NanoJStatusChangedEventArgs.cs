using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.service.comm;

/// <summary>
/// Raised by a system device when the NanoJ status object (0x2301) it polls changes.
/// </summary>
public class NanoJStatusChangedEventArgs : EventArgs
{
    /// <summary>
    /// The new status bits; -1 when the device is disconnected.
    /// </summary>
    public int NanoJStatus { get; set; }

    /// <summary>
    /// The device whose status changed.
    /// </summary>
    public ISystemDevice systemDevice { get; set; }
}
