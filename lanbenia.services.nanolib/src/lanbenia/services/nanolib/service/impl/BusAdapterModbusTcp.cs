/*
 * Specializes the generic bus adapter for Modbus TCP by reporting that bus type.
 */
using Nlc;
using lanbenia.services.nanolib.service.iface;

namespace lanbenia.services.nanolib.service.impl;

public class BusAdapterModbusTcp : BusAdapterGeneric
{
    public BusAdapterModbusTcp(NanoLibAccessor accessor, BusHardwareId busHwId) : base(accessor, busHwId) { }


    public override BusType AdapterType => BusType.MODBUS_TCP;

    /// <summary>
    /// Returns default options, with nothing set for this bus type.
    /// </summary>
    protected override BusHardwareOptions GetBusHardwareOptions()
    {
        return new BusHardwareOptions();
    }
}
