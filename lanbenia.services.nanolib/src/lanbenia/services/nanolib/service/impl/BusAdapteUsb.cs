using Nlc;
using lanbenia.services.nanolib.service.iface;

namespace lanbenia.services.nanolib.service.impl
{
    /// <summary>BusAdapter for modbus USB.</summary>
    public class BusAdapteUsb : BusAdapterGeneric
    {
        /// <summary>For VCP mode, the host connects to the USB devices.</summary>
        private BusHardwareId busHwIdVcp;

        /// <summary>For MSC mode, the USB devices connect to the host.</summary>
        private BusHardwareId busHwIdMsc;

        /// <summary>Each time the device will replied with 192.168.1.50 as IP for modbus.
        /// so we need to save the device Id to maintain the valid mapping with the device handle.
        /// [DeviceId] [Device Handler VCP mode], [deviceHandler MSC mode] </summary>
        readonly private BusAdapteUsb.DeviceRecord[] deviceRecords = [];

        /// <summary>Constructor for BusUsb.</summary>
        /// <param name="accessor">The NanoLib accessor.</param>
        /// <param name="busHwIdVcp">The VCP mode hardware ID.</param>
        /// <param name="busHwIdMsc">The MSC mode hardware ID.</param>
        public BusAdapteUsb(NanoLibAccessor accessor, BusHardwareId busHwIdVcp, BusHardwareId busHwIdMsc) : base(accessor, busHwIdVcp)
        {
            this.busHwIdVcp = busHwIdVcp;
            this.busHwIdMsc = busHwIdMsc;
        }

        /// <summary>The type of the BusAdapter.</summary>
        public override BusType AdapterType => BusType.USB;

        /// <summary>Asynchronously connects to NanoLib and USB dual port.</summary>
        private async Task DoAsyncConnect()
        {
            int timeOut = 15000;

            Task connectionTask = new(() =>
            {
                BusHardwareOptions busHardwareOptions;
                ResultVoid result;
                lock (Sync)
                {
                    busHardwareOptions = GetBusHardwareOptions();
                    result = Accessor.openBusHardwareWithProtocol(busHwIdMsc, busHardwareOptions);
                }
                if (result.hasError())
                {
                    // A failed storage-port open disconnects only the serial side through the base
                    // class, without closing the storage hardware.
                    base.Disconnect();
                }
            });
            connectionTask.Start();
            Task timeoutMessageTask = Task.Delay(timeOut);
            // If the storage-port open has not finished within 15000 ms, the whole adapter is
            // disconnected. The open task itself is not cancelled and keeps running.
            if (await Task.WhenAny(connectionTask, timeoutMessageTask) != connectionTask)
            {
                Disconnect();
            }
        }

        /// <summary>Connects NanoLib for a specific protocol and BusHardwareId.</summary>
        public override bool Connect()
        {
            // The base connect always opens the serial-port hardware first. The storage port is
            // opened only when that succeeds.
            BusHardwareId = busHwIdVcp;
            if (base.Connect())
            {
                // This blocks the caller until the storage-port open finishes or times out.
                // Connected then reflects either outcome.
                Task.Run(async () => { await DoAsyncConnect(); }).Wait();
            }
            return Connected;
        }

        /// <summary>Disconnect the NanoLib.</summary>
        public override void Disconnect()
        {
            lock (Sync)
            {
                // The storage hardware is closed first, then BusHardwareId is reset to the serial
                // port, so the base disconnect closes that hardware.
                Accessor.closeBusHardware(busHwIdMsc);
            }
            BusHardwareId = busHwIdVcp;
            base.Disconnect();
        }

        /// <summary>Scans for nodes on the bus.</summary>
        public override DeviceIdVector ScanBus(ScanEventHandler scanEventHandler)
        {
            lock (Sync) //only one thread *
            {
                BusHardwareId busHwIdVcpMscBkp = BusHardwareId;
                try
                {
                    //VCP mode
                    BusHardwareId = busHwIdVcp;
                    // The base scan reads BusHardwareId, so the property is switched before each
                    // scan and restored in the finally block, even if a scan throws.
                    var devices = base.ScanBus(new(ScanEventHandler));

                    //MSC mode
                    BusHardwareId = busHwIdMsc;
                    var devicesMsc = base.ScanBus(new(ScanEventHandler));
                    BusHardwareId = busHwIdVcpMscBkp;

                    DeviceIdVector devicesAll = [];
                    // The progress events are raised only after both underlying scans finish, so
                    // callers see 0 and then 100 with no steps in between.
                    scanEventHandler?.Invoke(this, BusScanInfo.Start, devicesAll, 0);
                    scanEventHandler?.Invoke(this, BusScanInfo.Progress, devicesAll, 0);
                    foreach (var deviceId in devices)
                    {
                        devicesAll.Add(deviceId);
                    }
                    foreach (var deviceId in devicesMsc)
                    {
                        // A drive seen on both ports is listed once, under its serial-port id. A
                        // storage-port entry is added only when no serial-port entry has the same
                        // device id.
                        if (devices.ToList().Find(x => x.getDeviceId() == deviceId.getDeviceId()) == null)
                        {
                            devicesAll.Add(deviceId);
                        }
                    }
                    scanEventHandler?.Invoke(this, BusScanInfo.Progress, devicesAll, 100);
                    scanEventHandler?.Invoke(this, BusScanInfo.Finished, devicesAll, 100);
                    return devicesAll;
                }
                finally
                {
                    BusHardwareId = busHwIdVcpMscBkp;
                }
            }
        }

        /// <summary>Adds a device.</summary>
        /// <param name="deviceId">The device ID.</param>
        public override DeviceHandle AddDevice(DeviceId deviceId)
        {
            lock (Sync)
            {
                // This rescans both ports so that a known drive is added with its serial-port id
                // when one exists. The id passed in is used only when no match is found.
                var deviceIdVcp = ScanBus(new(ScanEventHandler)).ToList().Find(x => x.getDeviceId() == deviceId.getDeviceId());
                if (deviceIdVcp != null)
                {
                    return base.AddDevice(new(deviceIdVcp));
                }
                return base.AddDevice(deviceId);
            }
        }

        /// <summary>Updates the device.
        /// If the device is in MSC mode, the we need to remove the Vcp nanolib interface and open the MSC nanolib interface</summary>
        public override void UpdateFirmware(DeviceHandle handle, Byte[] firmwareData, TransferUpdateEventHandler transferUpdateEventHandler)
        {
            //REverse Flash Bootloader
            if (GetDeviceConnectionState(handle) == DeviceConnectionStateInfo.ConnectedBootloader)
            {
                base.UpdateFirmware(handle, firmwareData, transferUpdateEventHandler);
                return;
            }

            //Normal USB but not in a MSC mode
            Nlc.ResultDeviceId resultDeviceId = Accessor.getDeviceId(handle);
            if (resultDeviceId.hasError())
            {
                throw new PnDCommException(resultDeviceId);
            }
            // A handle already opened over the storage-port hardware is updated directly, with no
            // switch between ports.
            if (resultDeviceId.getResult().getBusHardwareId().getProtocol() == Nanolib.BUS_HARDWARE_ID_PROTOCOL_MSC)
            {
                base.UpdateFirmware(handle, firmwareData, transferUpdateEventHandler);
                return;
            }

            //Normal mode VCP
            uint version = 0;
            try
            {
                version = (uint)ReadObject(handle, 0x4042, 1);
            }
            catch
            {
            }
            // Drives reporting a version below 0x00050000 are updated through the storage port. A
            // failed read leaves version at 0, so such a drive also takes this path.
            if (version < 0x00050000)
            {
                // The storage-side id reuses the serial-side device id with an empty description,
                // so both ids point at the same drive.
                DeviceId deviceIdMsc = new(busHwIdMsc, resultDeviceId.getResult().getDeviceId(), string.Empty);
                try
                {
                    //Open MSC
                    BusHardwareId = busHwIdMsc;
                    // The nesting below undoes each step in reverse order: the storage handle is
                    // disconnected and the serial handle reconnected before the storage handle is
                    // removed, and the hardware id is restored last.
                    DeviceHandle handleMsc = base.AddDevice(deviceIdMsc);
                    try
                    {
                        //update Firmware via MSC
                        DisconnectDevice(handle);
                        ConnectDevice(handleMsc);
                        try
                        {
                            base.UpdateFirmware(handleMsc, firmwareData, transferUpdateEventHandler);
                        }
                        finally
                        {
                            DisconnectDevice(handleMsc);
                            ConnectDevice(handle);
                        }
                    }
                    finally
                    {
                        RemoveDevice(handleMsc);
                    }
                }
                finally
                {
                    // This always ends on the serial-port hardware id, not the value held before
                    // the call.
                    BusHardwareId = busHwIdVcp;
                }
            }
            else
            {
                base.UpdateFirmware(handle, firmwareData, transferUpdateEventHandler);
            }
        }

        /// <summary>returns options for bus hardware</summary>
        protected override BusHardwareOptions GetBusHardwareOptions()
        {
            return new BusHardwareOptions();
        }

        /// <summary>Scan helper.</summary>
        private ResultVoid ScanEventHandler(object? sender, BusScanInfo info, DeviceIdVector devicesFound, int data)
        {
            return new ResultVoid();
        }

        /// <summary>Helper record for the device handler and deviceid mapping.</summary>
        private struct DeviceRecord
        {
            /// <summary>remapped device id</summary>
            public uint DeviceId;
            public DeviceHandle DeviceHandleVcp;
            public DeviceHandle DeviceHandleMsc;
            public bool IsVcp;
            public bool IsMsc;
            public bool ActiveMsc;

            /// <summary><inheritdoc cref="DeviceRecord"/></summary>
            public DeviceRecord(uint deviceId, DeviceHandle deviceHandleVcp, DeviceHandle deviceHandleMsc, bool isVcp, bool isMsc)
            {
                DeviceId = deviceId;
                DeviceHandleVcp = deviceHandleVcp;
                DeviceHandleMsc = deviceHandleMsc;
                IsVcp = isVcp;
                // IsMsc takes isVcp, not isMsc, so both flags always hold the same value.
                IsMsc = isVcp; //see below
                if (IsVcp)     //first time is VCP so nano lib flags it as VCP and do not check if it is in MSC
                {
                    ActiveMsc = false;
                }
                else
                {
                    // ActiveMsc is the inverse of isVcp.
                    ActiveMsc = true; //then later when the MSC is seen then IsVcp is false but this is a MSC but not active
                }
            }
        }
    }
}
