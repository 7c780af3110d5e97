/*
 * Loads the NanoLib accessor once, sets its logging level from a name, and turns the bus hardware
 * it lists into bus adapter objects that share that accessor. ScanForAdapters takes a snapshot of
 * the hardware list through ScanBusHardware, then makes one pass per protocol, so adapters come
 * back grouped in a fixed order: CANopen, Modbus RTU, combined USB, Modbus TCP, REST, Profinet,
 * EtherCAT. USB hardware is handled separately, because a VCP entry and an MSC entry of the USB
 * bus are joined into a single adapter.
 */
using Nlc;
using lanbenia.services.nanolib.service.iface;
using System.Collections.ObjectModel;

namespace lanbenia.services.nanolib.service.impl
{
    /// <inheritdoc cref="IComProvider" />
    public class ComProvider : IComProvider
    {
        /// <summary>
        /// Passed to every adapter created here, so all of them go through the same NanoLib
        /// accessor.
        /// </summary>
        private readonly NanoLibAccessor accessor;

        /// <summary>The constructor of the communication provider.</summary>
        /// <exception cref="Exception"> Thrown on error in the constructor.</exception>
        public ComProvider(string loggingLevelName)
        {
            // load nanolib
            try
            {
                accessor = Nanolib.getNanoLibAccessor();
            }
            catch (Exception)
            {
                throw;
            }

            // try to set logging level - failures can be ignored
            LogLevel ll = LogLevel.Off;
            // A null or empty name, a blank one, or any name not in the list below leaves the
            // level at Off.
            if (!string.IsNullOrEmpty(loggingLevelName))
            {
                loggingLevelName = loggingLevelName.Trim();
                if (loggingLevelName.Length > 0)
                {
                    // Matching ignores case and surrounding spaces; for example, " Debug " trims
                    // to "Debug", lowers to "debug" and selects LogLevel.Debug.
                    loggingLevelName = loggingLevelName.ToLowerInvariant();
                    if (loggingLevelName.Equals("off"))
                    {
                        ll = LogLevel.Off;
                    }
                    else if (loggingLevelName.Equals("trace"))
                    {
                        ll = LogLevel.Trace;
                    }
                    else if (loggingLevelName.Equals("debug"))
                    {
                        ll = LogLevel.Debug;
                    }
                    else if (loggingLevelName.Equals("info"))
                    {
                        ll = LogLevel.Info;
                    }
                    else if (loggingLevelName.Equals("warn"))
                    {
                        ll = LogLevel.Warning;
                    }
                    else if (loggingLevelName.Equals("error"))
                    {
                        ll = LogLevel.Error;
                    }
                }
            }
            // Runs even when no name matched, so the accessor's level is set on every successful
            // construction, to Off by default.
            accessor.setLoggingLevel(ll);
        }

        /// <summary>Scan for adapters.</summary>
        /// <returns>The list of adapters (IBusAdapter).</returns>
        public Collection<IBusAdapter> ScanForAdapters()
        {
            // Every pass below walks this same snapshot, so the adapters reflect the hardware
            // listed at this moment.
            Collection<BusHardwareId> busHardwareIds = ScanBusHardware();
            Collection<IBusAdapter> busAdapters = [];

            foreach (BusHardwareId busHardwareId in busHardwareIds)
            {
                if (busHardwareId.getProtocol() == Nanolib.BUS_HARDWARE_ID_PROTOCOL_CANOPEN)
                {
                    busAdapters.Add(new BusAdapterCanOpen(accessor, busHardwareId));
                }
            }
            foreach (BusHardwareId busHardwareId in busHardwareIds)
            {
                if (busHardwareId.getProtocol() == Nanolib.BUS_HARDWARE_ID_PROTOCOL_MODBUS_RTU)
                {
                    busAdapters.Add(new BusAdapterModbusRtu(accessor, busHardwareId));
                }
            }
            //since USB driver report there MSC and VCP, we need to combine them
            //the device handler for VCP, msc  has to be mapped to the single deviceid
            //export the BusUsb adapter only
            BusHardwareId busHardwareVcp = null;
            BusHardwareId busHardwareMsc = null;
            // Only the first VCP entry and the first MSC entry on the USB bus are kept; the breaks
            // stop each search at its first match.
            foreach (BusHardwareId busHardwareId in busHardwareIds)
            {
                if (busHardwareId.getBusHardware() == Nanolib.BUS_HARDWARE_ID_USB_BUS && busHardwareId.getProtocol() == Nanolib.BUS_HARDWARE_ID_PROTOCOL_MODBUS_VCP)
                {
                    busHardwareVcp = busHardwareId;
                    break;
                }
            }
            foreach (BusHardwareId busHardwareId in busHardwareIds)
            {
                if (busHardwareId.getBusHardware() == Nanolib.BUS_HARDWARE_ID_USB_BUS && busHardwareId.getProtocol() == Nanolib.BUS_HARDWARE_ID_PROTOCOL_MSC)
                {
                    busHardwareMsc = busHardwareId;
                    break;
                }
            }
            // A USB adapter is made only when both a VCP entry and an MSC entry were found; with
            // just one of them, no USB adapter is made.
            if (busHardwareVcp != null && busHardwareMsc != null)
            {
                busAdapters.Add(new BusAdapteUsb(accessor, busHardwareVcp, busHardwareMsc));
            }


            foreach (BusHardwareId busHardwareId in busHardwareIds)
            {
                if (busHardwareId.getProtocol() == Nanolib.BUS_HARDWARE_ID_PROTOCOL_MODBUS_TCP)
                {
                    busAdapters.Add(new BusAdapterModbusTcp(accessor, busHardwareId));
                }
            }
            foreach (BusHardwareId busHardwareId in busHardwareIds)
            {
                if (busHardwareId.getProtocol() == Nanolib.BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API)
                {
                    busAdapters.Add(new BusAdapterRestful(accessor, busHardwareId));
                }
            }

            // The Profinet DCP service object is fetched once and reused for every check in the
            // next loop.
            ProfinetDCP profinetDCP = accessor.getProfinetDCP();
            foreach (BusHardwareId busHardwareId in busHardwareIds)
            {
                // This pass tests the same REST protocol entries as the pass above, so a REST
                // hardware id whose Profinet DCP service check returns no error yields both a REST
                // adapter and a Profinet adapter.
                if (busHardwareId.getProtocol() == Nanolib.BUS_HARDWARE_ID_PROTOCOL_RESTFULL_API)
                {
                    if (!profinetDCP.isServiceAvailable(busHardwareId).hasError())
                    {
                        busAdapters.Add(new BusAdapterProfinet(accessor, busHardwareId));
                    }
                }
            }
            foreach (BusHardwareId busHardwareId in busHardwareIds)
            {
                if (busHardwareId.getProtocol() == Nanolib.BUS_HARDWARE_ID_PROTOCOL_ETHERCAT)
                {
                    busAdapters.Add(new BusAdapterEtherCAT(accessor, busHardwareId));
                }
            }
            // An empty hardware list gives an empty collection.
            return busAdapters;
        }

        /// <summary>Scans the bus hardware.</summary>
        /// <returns>The list BusHardwareId objects.</returns>
        private Collection<BusHardwareId> ScanBusHardware()
        {
            ResultBusHardwareIdVector resultBusHardwareIds = accessor.listAvailableBusHardware();
            BusHWIdVector busHWIdVector = resultBusHardwareIds.getResult();
            Collection<BusHardwareId> busHardwareIdsCopy = [];
            foreach (BusHardwareId busHardwareId in busHWIdVector)
            {
                // Each entry is passed to the BusHardwareId constructor, so the returned
                // collection holds new objects rather than the vector's own elements.
                busHardwareIdsCopy.Add(new BusHardwareId(busHardwareId));
            }
            return busHardwareIdsCopy;
        }
    }
}
