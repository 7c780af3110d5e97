using lanbenia.services.nanolib.service.iface;
using Nlc;
using System;

namespace lanbenia.services.nanolib.service.impl
{
    /**
     * @brief This class provides the Profinet functionality of the BusAdapterGeneric.
     */
    public class BusAdapterProfinet : BusAdapterGeneric
    {
        private ProfinetDCP profinetDCP;
        /// <summary>
        /// Starts empty, so ProfinetDevices returns an empty vector before the first scan.
        /// </summary>
        private ProfinetDeviceVector profinetDevices = new ProfinetDeviceVector();

        /**
         * @brief This is the constructor of the adapter.
         * @param accessor The NanoLibAccessor instance to be used for communication.
         * @param busHwId The bus hardware id of the represented serial bus.
         */
        public BusAdapterProfinet(NanoLibAccessor accessor, BusHardwareId busHwId) : base(accessor, busHwId)
        {
            this.profinetDCP = accessor.getProfinetDCP();
        }

        /**
         * @brief This property holds the Profinet devices discovered during a Profinet scan.
         */
        public ProfinetDeviceVector ProfinetDevices
        {
            get
            {
                // Returns the live vector, and each scan replaces it with a new one.
                return profinetDevices;
            }
        }

        /**
         * @brief This method returns the bus type of Profinet.
         */
        public override BusType AdapterType
        {
            get { return BusType.PROFINET; }
        }

        /**
         * @brief This method blinks a Profinet device.
         * @param profinetDevice The Profinet device to be blinked.
         */
        public void BlinkProfinetDevice(ProfinetDevice profinetDevice)
        {
            profinetDCP.blinkProfinetDevice(BusHardwareId, profinetDevice);
        }

        /**
         * @brief This method resets a Profinet device.
         * @param profinetDevice The Profinet device to be reset.
         */
        public void ResetProfinetDevice(ProfinetDevice profinetDevice)
        {
            profinetDCP.resetProfinetDevice(BusHardwareId, profinetDevice);
        }

        /**
         * @brief This method sets the device setup for a Profinet device.
         * @param profinetDevice The Profinet device to be changed.
         * @param savePermanent The flag if the setup should remain non volatile in the device.
         */
        public void SetupProfinetDevice(ProfinetDevice profinetDevice, bool savePermanent)
        {
            ResultVoid result = profinetDCP.setupProfinetDevice(BusHardwareId, profinetDevice, savePermanent);
            if (result.hasError())
            {
                // Unlike the other error paths, this throws a plain Exception carrying only the
                // error text.
                throw new Exception(result.getError());
            }
        }

        /**
         * @brief This method scans for Profinet devices.
         * These devices can then be obtained with the ProfinetDevices property.
         */
        public void ScanProfinetDevices()
        {
            ResultProfinetDevices result = profinetDCP.scanProfinetDevices(BusHardwareId);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            ProfinetDeviceVector scannedDevices = result.getResult();
            // The list is replaced, not added to, so only the latest scan's devices remain.
            this.profinetDevices = new ProfinetDeviceVector();
            foreach (ProfinetDevice profinetDevice in scannedDevices)
            {
                // Each field is copied into a new object, so the stored list does not reference
                // the NanoLib scan result.
                ProfinetDevice newProfinetDev = new ProfinetDevice();
                newProfinetDev.macAddress = profinetDevice.macAddress;
                newProfinetDev.deviceName = profinetDevice.deviceName;
                newProfinetDev.ipAddress = profinetDevice.ipAddress;
                newProfinetDev.netMask = profinetDevice.netMask;
                newProfinetDev.defaultGateway = profinetDevice.defaultGateway;
                newProfinetDev.deviceVendor = profinetDevice.deviceVendor;
                this.profinetDevices.Add(newProfinetDev);
            }
        }

        /**
         * @brief This method requests a device scan on the communication bus and returns its result.
         * @param scanEventHandler The event handler to perform bus operations during bus scanning.
         * @return The devices found during the device scan.
         */
        public override DeviceIdVector ScanBus(ScanEventHandler scanEventHandler)
        {
            DeviceIdVector devicesFound = new DeviceIdVector();
            // The Start event is sent before scanning; an error result from the handler cancels
            // the scan and returns an empty list.
            if (scanEventHandler.Invoke(this, BusScanInfo.Start, devicesFound, 0).hasError()) {
                return devicesFound;
            }
            // An error from the DCP scan throws, and then Finished is never reported.
            this.ScanProfinetDevices();

            int deviceCounter = 0;
            foreach (ProfinetDevice profinetDevice in this.ProfinetDevices) {
                ++deviceCounter;

                // Progress is shown in percent, e.g. device 2 of 4 gives 50. Count is at least 1
                // inside this loop, so there is no division by zero.
                if (scanEventHandler.Invoke(this, BusScanInfo.Progress, devicesFound, (deviceCounter * 100)/ProfinetDevices.Count).hasError()) {
                    return devicesFound;
                }

                //validate that we can connect to profinet device via our ip settings (so that the ip address is passable)
                if (!this.profinetDCP.validateProfinetDeviceIp(this.BusHardwareId, profinetDevice).hasError()) {

                    // A temporary id built from the IP address is used only to open a connection
                    // and read the real device id.
                    DeviceId devId = new DeviceId(this.BusHardwareId, profinetDevice.ipAddress, string.Empty);
                    ResultDeviceHandle result = this.Accessor.addDevice(devId);
                    if (result.hasError()) {
                        throw new PnDCommException(result);
                    }
                    DeviceHandle handle = result.getResult();
                    // The handle is removed on failure, so skipped devices do not stay registered
                    // in NanoLib.
                    if (this.Accessor.connectDevice(handle).hasError()) { //we can not connect to the device, so we just ignore an continue with the next one
                        this.Accessor.removeDevice(handle);
                        continue;
                    }

                    // getResult is used without an error check here.
                    devId = new DeviceId(this.Accessor.getDeviceId(handle).getResult());
                    
                    // We want the 'Device name from Object 1008h' as the device name
                    ResultString res = this.Accessor.readString(handle, new OdIndex(0x1008, 0x00));
                    // If object 1008h cannot be read, the device keeps an empty name instead of
                    // failing the scan.
                    string devName = string.Empty;
                    if (!res.hasError())
                    {
                        devName = res.getResult();
                    }
                    // A new DeviceId is built because only the name field changes; all other parts
                    // come from the id read from the device.
                    devId = new DeviceId(devId.getBusHardwareId(), devId.getDeviceId(), devName, devId.getExtraId(), devId.getExtraStringId());

                    devicesFound.Add(devId);

                    // Every probed device is disconnected and removed again; callers must use
                    // AddDevice with the returned ids to keep them.
                    this.Accessor.disconnectDevice(handle);
                    this.Accessor.removeDevice(handle);

                    if (scanEventHandler.Invoke(this, BusScanInfo.FoundDevice, devicesFound, (deviceCounter * 100)/ProfinetDevices.Count).hasError()) {
                        return devicesFound;
                    }
                }
            }

            // The handler's result is ignored, since there is nothing left to cancel.
            _ = scanEventHandler.Invoke(this, BusScanInfo.Finished, devicesFound, 0);

            return devicesFound;
        }

        /**
         * @brief This method returns the special options for the hardware bus.
         * @return The special options for the hardware bus.
         */
        protected override BusHardwareOptions GetBusHardwareOptions()
        {
            // Profinet needs no bus-specific options, so only AdditionalOptions end up in the
            // merged set.
            return new BusHardwareOptions();
        }
    }
}
