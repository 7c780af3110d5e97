namespace lanbenia.pnds.service.tree.interfaces;

/// <summary>
/// The payload raised when a system device connects or disconnects.
/// </summary>
public class SystemConnectionChangedEventArgs
{
    public SystemConnectionChangedEventArgs()
    {
    }

    public ISystemDevice Device { get; set; }

    /// <summary>
    /// True when the device is connected and false when it has disconnected.
    /// </summary>
    public bool Connected { get; set; }
}

/// <summary>
/// The connection moves through Connecting and Disconnecting between its stable states. The
/// firmware and bootloader states are kept apart because the device answers differently in
/// each.
/// </summary>
public enum SystemConnectionState
{
    Disconnected,
    Connecting,
    ConnectedToFirmware,
    ConnectedToBootloader,
    Disconnecting
}
/// <summary>
/// Delegate for handling system connection change events.
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
public delegate void SystemConnectionChangedEventHandler(object sender, SystemConnectionChangedEventArgs e);
