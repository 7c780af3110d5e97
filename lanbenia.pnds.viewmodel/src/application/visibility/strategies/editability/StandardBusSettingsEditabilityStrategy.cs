using lanbenia.pnds.service.comm;

namespace lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

/// <summary>
/// Bus type, adapter and baud rate are chosen while no adapter is connected; devices are
/// scanned and linked to systems through a connected adapter. Nothing changes during a scan.
/// </summary>
public class StandardBusSettingsEditabilityStrategy
{
    public bool CheckBusTypeEditability(ICommService commService) => IsDisconnectedIdle(commService);

    public bool CheckAdaptersEditability(ICommService commService) => IsDisconnectedIdle(commService);

    public bool CheckScanAdaptersEditability(ICommService commService) => IsDisconnectedIdle(commService);

    public bool CheckBaudRateEditability(ICommService commService) => IsDisconnectedIdle(commService);

    public bool CheckScanDevicesEditability(ICommService commService) => IsConnectedIdle(commService);

    public bool CheckSystemLinksEditability(ICommService commService) => IsConnectedIdle(commService);

    private static bool IsDisconnectedIdle(ICommService commService) => !commService.IsAdapterConnected && !commService.Scanning;

    private static bool IsConnectedIdle(ICommService commService) => commService.IsAdapterConnected && !commService.Scanning;
}
