using System.Diagnostics;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.service.modules.nanoj;

/// <summary>
/// Device-level commands on a connected system.
/// </summary>
public class SystemService
{
    private const int ReconnectTimeoutMilliseconds = 20000;

    /// <summary>
    /// Reboots the device, connects it again and waits until it is back, at most 20 s while the
    /// adapter stays connected. A failed reboot throws and leaves the device connected.
    /// </summary>
    public void RestartDevice(ISystemDevice device, ICommService commService)
    {
        device.RebootAndDisconnect();
        Thread.Sleep(2000);
        device.ConnectSync();
        var stopwatch = Stopwatch.StartNew();
        while (commService.IsAdapterConnected && !device.IsConnectedAny && stopwatch.ElapsedMilliseconds < ReconnectTimeoutMilliseconds)
        {
            Thread.Sleep(200);
        }
    }
}
