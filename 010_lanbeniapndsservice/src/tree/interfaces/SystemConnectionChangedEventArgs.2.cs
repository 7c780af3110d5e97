namespace lanbenia.pnds.service.tree.interfaces
{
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
}
