namespace lanbenia.pnds.service.comm;

/// <summary>
/// How an attempt to connect a device ended; logged with the connection state.
/// </summary>
public enum ConnectionResult
{
    Success,
    GeneralError,
    DeviceNotInRange,
    BusAdapterNotFound,
}
