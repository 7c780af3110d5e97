using Nlc;
using lanbenia.services.nanolib.service.iface;

namespace lanbenia.services.nanolib.service.impl;

public class BusAdapterEtherCAT : BusAdapterGeneric
{
    public BusAdapterEtherCAT(NanoLibAccessor accessor, BusHardwareId busHwId) : base(accessor, busHwId) { }

    public override BusType AdapterType => BusType.ETHERCAT;

    /// <summary>
    /// Supplies default-constructed options with no settings added, like the Modbus TCP and
    /// Restful adapters; NanoLib then uses its EtherCAT defaults.
    /// </summary>
    protected override BusHardwareOptions GetBusHardwareOptions()
    {
        return new BusHardwareOptions();
    }
}
