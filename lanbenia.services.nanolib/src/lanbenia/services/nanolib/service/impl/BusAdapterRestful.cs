/*
 * Specializes the generic bus adapter for RESTful buses and adds a check against the Profinet DCP
 * service.
 */
using Nlc;
using lanbenia.services.nanolib.service.iface;

namespace lanbenia.services.nanolib.service.impl;

public class BusAdapterRestful : BusAdapterGeneric
{

    public BusAdapterRestful(NanoLibAccessor accessor, BusHardwareId busHwId) : base(accessor, busHwId) { }

    public override BusType AdapterType => BusType.RESTFUL;


    /// <summary>
    /// True when the DCP availability check for this adapter's hardware id returns a result with no
    /// error.
    /// </summary>
    public bool IsNonAdminBootloaderComAvailable()
    {
        return !Accessor.getProfinetDCP().isServiceAvailable(BusHardwareId).hasError();
    }

    protected override BusHardwareOptions GetBusHardwareOptions()
    {
        return new BusHardwareOptions();
    }
}
