using Nlc;
using lanbenia.services.nanolib.service.iface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lanbenia.services.nanolib.service.impl
{
    //Generic behaviour which is valid on all bus interfaces. 

    /**
     * @brief This abstract class provides a default implementation of the IBusAdapter interface.
     * It is meant to be subclasses which reflect specific bus types instead of direct implementations
     * of the interface.
     */
    public abstract class BusAdapterGeneric : IBusAdapter
    {
        /**
         * Sampler instances associated with handles of newly added devices. They are lazy initialized
         * at the first device sampling request.
         * 
         * The hash of the handle is used as key in the map, as the class 
         * DeviceHandle does not provide any means for comparison or unique identification.
         */
        private Dictionary<int, IDeviceSampler> devicesSamplers = null;

        /**
         * @brief This property returns the bus type of the adapter.
         */
        public abstract BusType AdapterType { get; }

        /**
         * @brief This method returns the special options for the hardware bus.
         * @return The special options for the hardware bus.
         */
        protected abstract BusHardwareOptions GetBusHardwareOptions();

        /**
         * @brief This property holds the bus adapters name.
         */
        public string Name { get; private set; } =
            lanbenia.services.nanolib.Properties.Resources.BusAdapterGeneric_Name_Name_not_set;

        /**
         * A NanoLibAccessor instance also needs to be externally synchronized.
         * This object provides access to the meant synchronization lock.
         */
        protected object Sync { get; } = new object();

        /**
         * @brief This property gets / sets the additional options for the hardware bus.
         * These options are later merged with the default options.
         */
        public BusHardwareOptions AdditionalOptions { get; } = new BusHardwareOptions();

        /**
         * @brief This is the constructor which takes a bus hardware id and sets 
         * it as property and uses it as bus adapter name as well.
         * @param accessor The NanoLibAccessor instance to be used for communication.
         * @param busHwId The bus hardware id of the representated bus.
         */
        protected BusAdapterGeneric(NanoLibAccessor accessor, BusHardwareId busHwId)
        {
            // Accessor must be assigned before Name, since nothing else reads it here; the bus
            // hardware id name replaces the resource placeholder name.
            this.Accessor = accessor;
            this.BusHardwareId = busHwId;
            this.Name = busHwId.getName();
        }

        /**
         * @brief This property holds the bus hardware id.
         */
        public BusHardwareId BusHardwareId { get; protected set; }

        /**
         * @brief This property holds the bus connection state.
         */
        public bool Connected { get; private set; }

        /**
         * @brief This property holds the NanoLibAccessor instance.
         */
        protected NanoLibAccessor Accessor { get; }

        private async Task DoAsyncConnect()
        {
            // Timeout in milliseconds: 15000 ms is 15 seconds for the whole disconnect-then-open
            // sequence.
            int connectionTimeout = 15000;
            // A cold task is built first and started explicitly below, so the timeout delay is
            // created only after the open attempt has begun.
            Task connectionTask = new Task(() =>
            {
                // Any previous link is closed before reopening, which also deactivates and drops
                // all device samplers of the old connection.
                Disconnect();
                lock (Sync)
                {
                    // Subclass defaults are fetched fresh on every connect, so baud rate or parity
                    // changes made while disconnected take effect here.
                    BusHardwareOptions opts = GetMergedOptions();
                    ResultVoid result = Accessor.openBusHardwareWithProtocol(BusHardwareId, opts);
                    // Connected is set from the open result before throwing, so a failed open
                    // leaves the adapter marked as disconnected.
                    Connected = !result.hasError(); //let 15 sec error, we set is as failed in that time span
                    if (result.hasError())
                    {
                        throw new PnDCommException(result);
                    }
                }
                return;
            });
            connectionTask.Start();
            Task timeoutTask = Task.Delay(connectionTimeout); //set timeout and abort on timeout
            // If the timeout wins, the open task keeps running in the background; Disconnect only
            // acts if Connected was already set to true.
            if (await Task.WhenAny(connectionTask, timeoutTask) != connectionTask)
            {
                // The connect task is not awaited here, so an exception it throws later is not
                // observed by this method.
                Disconnect();
                throw new Exception("Connection aborted due to timeout."); //(timeout)
            }
        }

        /**
         * @brief This method connects opens the communication bus.
         * @return The success of the connet.
         */
        public virtual bool Connect()
        {
            // Blocks the caller until the asynchronous connect finishes; a failure or timeout
            // surfaces as an AggregateException from Wait.
            Task.Run(async () =>
            {
                await DoAsyncConnect(); //we provoke exception here if connect fails
            }).Wait();
            // Only reached when no exception was thrown, so this is normally true.
            return Connected;
        }

        /**
         * @brief This method closes an open communication bus.
         */
        public virtual void Disconnect()
        {
            // Does nothing when not connected, so calling it repeatedly or before any connect is
            // harmless.
            if (Connected)
            {
                lock (Sync)
                {
                    // The sampler map is created lazily by GetDeviceSampler, so it may still be
                    // null if sampling was never requested.
                    if (devicesSamplers != null)
                    {
                        //deactivate all device samplers
                        foreach (var deviceSampler in devicesSamplers)
                        {
                            // Samplers are deactivated while the bus is still open, before
                            // closeBusHardware below.
                            deviceSampler.Value.Deactivate();
                        }
                        // Clearing the map means later GetDeviceSampler calls create fresh
                        // samplers for the next connection.
                        devicesSamplers.Clear();
                    }
                    Accessor.closeBusHardware(BusHardwareId);
                    Connected = false;
                }
            }
        }

        /**
         * @brief This method sets the state of all newly found devices.
         * @param busState The bus state to be set as string
         */
        public void SetBusDevicesState(string busState)
        {
            // Unlike SetBusDeviceState, this call does not take the Sync lock.
            ResultVoid result = Accessor.setBusState(BusHardwareId, busState);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
        }

        /// <summary>
        /// Adapts the NanoLib scan callback to the caller's delegate and passes this adapter along
        /// as the sender.
        /// </summary>
        private class PrivateScanBusCallback : NlcScanBusCallback
        {
            private readonly ScanEventHandler scanEventHandler;
            private readonly IBusAdapter adapter;

            public PrivateScanBusCallback(ScanEventHandler scanEventHandler, IBusAdapter adapter)
            {
                this.scanEventHandler = scanEventHandler;
                this.adapter = adapter;
            }

            public override ResultVoid callback(BusScanInfo info, DeviceIdVector devicesFound, int data)
            {
                if (scanEventHandler != null)
                {
                    return scanEventHandler.Invoke(adapter, info, devicesFound, data);
                }
                // With no handler, an empty result is returned, which has no error, so the scan
                // continues.
                return new ResultVoid();
            }
        }

        /**
         * @brief This method requests a device scan on the communication bus and returns its result.
         * @param scanEventHandler The event handler to perform bus operations during bus scanning.
         * @return The devices found during the device scan.
         */
        public virtual DeviceIdVector ScanBus(ScanEventHandler scanEventHandler)
        {
            PrivateScanBusCallback psbCb = new PrivateScanBusCallback(scanEventHandler, this);
            // Blocks until the scan ends; the callback runs during this call.
            ResultDeviceIds result = Accessor.scanDevices(BusHardwareId, psbCb);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            DeviceIdVector devIds = result.getResult();

            // Return deep copy.
            var devIdsCopy = new DeviceIdVector();
            // Each DeviceId is copied, so the returned vector does not share elements with the
            // NanoLib result.
            foreach (DeviceId deviceId in devIds)
            {
                devIdsCopy.Add(new DeviceId(deviceId));
            }
            return devIdsCopy;
        }

        /**
         * @brief This method adds a new device to nanolib communication.
         * @param deviceId The device id of the device to be added.
         * @return The device handle of the added device.
         */
        public virtual DeviceHandle AddDevice(DeviceId deviceId)
        {
            ResultDeviceHandle result = this.Accessor.addDevice(deviceId);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            return result.getResult();
        }

        /**
         * @brief This method removes a device from nanolib communication.
         * @param handle The device handle of the device to be removed.
         */
        public void RemoveDevice(DeviceHandle handle)
        {
            //any device sampler needs to be freed before device may be removed
            this.Accessor.removeDevice(handle);
        }

        /**
         * @brief This method connects nanolib communication with a device.
         * @param handle The device handle of the device to be connected.
         * @return The success of the connect.
         */
        public bool ConnectDevice(DeviceHandle handle)
        {
            // An error throws, so the returned value is always true when this method returns.
            ResultVoid result = this.Accessor.connectDevice(handle);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            return !result.hasError();
        }

        /**
         * @brief This method disconnects nanolib communication from a device.
         * @param handle The device handle of the device to be disconnected.
         */
        public void DisconnectDevice(DeviceHandle handle)
        {
            // The sampler is freed before the device is disconnected, so it is not left reading
            // from a closed device.
            FreeDeviceSampler(handle);
            this.Accessor.disconnectDevice(handle);
        }

        /**
         * @brief This method returns the device sampler instance for a device handle.
         * @param deviceHandle The device handle to get device sampler for.
         * @return The device sampler instance associated with corresponding device handle.
         */
        public IDeviceSampler GetDeviceSampler(DeviceHandle deviceHandle)
        {
            lock (Sync)
            {
                IDeviceSampler deviceSampler;
                // Samplers are keyed by the handle's hash code; two different handles with the
                // same hash would share one entry.
                int handleHash = deviceHandle.GetHashCode();
                if (devicesSamplers == null)
                {
                    deviceSampler = null;
                    // The first request creates the map, and deviceSampler stays null so a sampler
                    // is created below.
                    this.devicesSamplers = new Dictionary<int, IDeviceSampler>();
                }
                else if (!devicesSamplers.TryGetValue(handleHash, out deviceSampler))
                {
                    deviceSampler = null;
                }
                if (deviceSampler == null)
                {
                    deviceSampler = new DeviceSampler(Accessor, deviceHandle);
                    // Add cannot collide here, because this point is reached only when the lookup
                    // found no entry for this hash.
                    devicesSamplers.Add(handleHash, deviceSampler);
                }
                return deviceSampler;
            }
        }

        /**
         * @brief This method frees the device sampler instance associated with a device handle.
         * @param deviceHandle The device handle to free associated device sampler for.
         */
        public void FreeDeviceSampler(DeviceHandle deviceHandle)
        {
            lock (Sync)
            {
                // Returns quietly when no sampler exists, so freeing an unknown or already freed
                // handle does nothing.
                if (devicesSamplers != null && devicesSamplers.Count > 0)
                {
                    int handleHash = deviceHandle.GetHashCode();
                    if (devicesSamplers.TryGetValue(handleHash, out var deviceSampler))
                    {
                        // The entry is removed before Dispose, so the map never holds a disposed
                        // sampler.
                        devicesSamplers.Remove(handleHash);
                        deviceSampler.Dispose();
                    }
                }
            }
        }

        /**
         * @brief This method returns the device id of a device.
         * @param handle The device handle to get device id of.
         * @return The device id of the device handle.
         */
        public DeviceId GetDeviceId(DeviceHandle handle)
        {
            ResultDeviceId result = this.Accessor.getDeviceId(handle);
            if(result.hasError())
            {
                throw new PnDCommException(result);
            }
            return result.getResult();
        }

        /**
         * @brief This method returns the connection state information for a device.
         * The connect state info also contains the NanoLibD communication protocol version.
         * @param handle The device handle to get connection state of.
         * @return The connection state of a device.
         */
        public DeviceConnectionStateInfo GetDeviceConnectionState(DeviceHandle handle)
        {
            ResultConnectionState result = this.Accessor.getConnectionState(handle);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            return result.getResult();
        }

        /**
         * @brief This method returns the connection state information for a device.
         * Contrary to getDeviceConnectionState(), this method probes the device for its
         * connection state. The connect state info also contains the NanoLibD communication
         * protocol version.
         * @param handle The device handle to check connection state of.
         * @return The connection state of a device.
         */
        public DeviceConnectionStateInfo CheckDeviceConnectionState(DeviceHandle handle)
        {
            ResultConnectionState result = this.Accessor.checkConnectionState(handle);
            if (result.hasError())
            {
                // Any probe error is reported as Disconnected instead of an exception, unlike
                // GetDeviceConnectionState.
                return DeviceConnectionStateInfo.Disconnected; //in this case we only return disconnected
            }
            return result.getResult();
        }

        /**
         * @brief This method returns the vendor id of a device.
         * @param handle The device handle to get vendor id of.
         * @return The vendor id of the device handle.
         */
        public uint GetDeviceVendorId(DeviceHandle handle)
        {
            ResultInt result = this.Accessor.getDeviceVendorId(handle);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            // The int result is cast to uint, so a negative value becomes a large unsigned number,
            // e.g. -1 becomes 4294967295.
            return (uint)result.getResult();
        }

        /**
         * @brief This method returns the product code of a device.
         * @param handle The device handle to get product code of.
         * @return The product code of the device handle.
         */
        public uint GetDeviceProductCode(DeviceHandle handle)
        {
            ResultInt result = this.Accessor.getDeviceProductCode(handle);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            return (uint)result.getResult();
        }

        /**
         * @brief This method returns the name of a device.
         * @param handle The device handle to get device name of.
         * @return The device name of the device handle.
         */
        public string GetDeviceName(DeviceHandle handle)
        {
            ResultString result = this.Accessor.getDeviceName(handle);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            return result.getResult();
        }

        /**
         * @brief This method returns the hardware version of a device.
         * @param handle The device handle to get hardware version of.
         * @return The hardware version of the device handle.
         */
        public string GetDeviceHardwareVersion(DeviceHandle handle)
        {
            ResultString result = this.Accessor.getDeviceHardwareVersion(handle);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            return result.getResult();
        }

        /**
         * @brief This method returns the firmware build id of a device.
         * @param handle The device handle to get firmware build id of.
         * @return The firmware build id of the device handle.
         */
        public string GetDeviceFirmwareBuildId(DeviceHandle handle)
        {
            ResultString result = this.Accessor.getDeviceFirmwareBuildId(handle);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            return result.getResult();
        }

        /**
         * @brief This method returns the bootloader build id of a device.
         * @param handle The device handle to get bootloader build id of.
         * @return The bootloader build id of the device handle.
         */
        public string GetDeviceBootloaderBuildId(DeviceHandle handle)
        {
            ResultString result = this.Accessor.getDeviceBootloaderBuildId(handle);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            return result.getResult();
        }

        /**
         * @brief This method returns the serial number of a device.
         * @param handle The device handle to get serial number of.
         * @return The serial number of the device handle
         */
        public string GetDeviceSerialNumber(DeviceHandle handle)
        {
            ResultString result = this.Accessor.getDeviceSerialNumber(handle);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            return result.getResult();
        }

        /**
         * @brief This method returns the unique id of a device.
         * @param handle The device handle to get unique id of.
         * @return The unique of the device handle.
         */
        public byte[] GetDeviceUid(DeviceHandle handle)
        {
            ResultArrayByte result = this.Accessor.getDeviceUid(handle);
            if (result.hasError())
            {
                // An error returns an empty array instead of throwing, so callers cannot tell a
                // failed read from an empty UID.
                return Array.Empty<byte>();
            }
            ByteVector bytes = result.getResult();
            byte[] uidBytes = new byte[bytes.Count];
            // Copied element by element into a managed array, so the result does not depend on the
            // NanoLib ByteVector.
            for (int i = 0; i < bytes.Count; i++)
            {
                uidBytes[i] = bytes[i];
            }
            return uidBytes;
        }

        /**
         * @brief This method returns the bootloader version of a device.
         * The version format is MMmp as follows:
         *
         *   * MM: Bootloader major version
         *   * m: Bootloader minor version
         *   * p: Bootloader patch version
         * @param handle The device handle to get bootloader version of.
         * @return The bootloader version of the device handle.
         */
        public uint GetDeviceBootloaderVersion(DeviceHandle handle)
        {
            ResultInt result = this.Accessor.getDeviceBootloaderVersion(handle);
            if (result.hasError())
            {
                // An error returns 0, so callers cannot tell a failed read from version 0.
                return 0;
            }
            return (uint)result.getResult();
        }

        /**
         * @brief This method returns the hardware group of a device.
         * @param handle The device handle to get hardware group of.
         * @return The hardware group of the device handle.
         */
        public uint GetDeviceHardwareGroup(DeviceHandle handle)
        {
            ResultInt result = this.Accessor.getDeviceHardwareGroup(handle);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            return (uint)result.getResult();
        }

        /**
         * @brief This method reads a 32bit object from the object dictionary of a device
         * encapsulated in a 64bit integer.
         * @param handle The device handle to read object dictionary of.
         * @param index The object dictionary main index.
         * @param subIndex The object dictionary sub index.
         * @return The object dictionary object, a 32bit integer encapsulated in a 64bit integer
         */
        public long ReadObject(DeviceHandle handle, ushort index, byte subIndex)
        {
            // The result is passed through as long without conversion.
            ResultInt result = this.Accessor.readNumber(handle, new OdIndex(index, subIndex));
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            return result.getResult();
        }

        /**
         * @brief This method reads an 8 bit string without 0 termination from the object dictionary
         * of a device.
         * @param handle The device handle to read object dictionary of.
         * @param index The object dictionary main index.
         * @param subIndex The object dictionary sub index.
         * @return The object dictionary object.
         */
        public string ReadString(DeviceHandle handle, ushort index, byte subIndex)
        {
            ResultString result = this.Accessor.readString(handle, new OdIndex(index, subIndex));
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            return result.getResult();
        }

        /**
         * @brief This method reads an any number of bytes from the object dictionary of a device.
         * @param handle The device handle to read object dictionary of.
         * @param index The object dictionary main index.
         * @param subIndex The object dictionary sub index.
         * @return The object dictionary object.
         */
        public byte[] ReadBytes(DeviceHandle handle, ushort index, byte subIndex)
        {
            ResultArrayByte result = this.Accessor.readBytes(handle, new OdIndex(index, subIndex));
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            return result.getResult().ToArray();
        }

        /**
         * @brief This method writes a 32bit object into the object dictionary of a device
         * encapsulated in a 64bit integer.
         * @param handle The device handle whose object dictionary should by written to.
         * @param index The object dictionary main index.
         * @param subIndex The object dictionary sub index.
         * @param value The object value to be written.
         * @param length The byte length of the written value, should equal the size of the odObject type.
         */
        public void WriteObject(DeviceHandle handle, ushort index, byte subIndex,  long value, uint length)
        {
            // length gives the byte width of the object to write; value is sent as a 64-bit
            // number.
            ResultVoid result = this.Accessor.writeNumber(handle, value, new OdIndex(index, subIndex), length);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
        }

        /**
         * @brief This method writes an any number of bytes into the object dictionary of a device.
         * @param handle The device handle whose object dictionary should by written to.
         * @param index The object dictionary main index.
         * @param subIndex The object dictionary sub index.
         * @param bytes The object value to be written.
         */
        public void WriteBytes(DeviceHandle handle, ushort index, byte subIndex, byte[] bytes)
        {
            ByteVector byteVector = new ByteVector(bytes);
            ResultVoid result = this.Accessor.writeBytes(handle, byteVector, new OdIndex(index, subIndex));
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
        }

        /// <summary>
        /// Adapts the NanoLib transfer progress callback to the caller's delegate, which also
        /// receives the device handle.
        /// </summary>
        private class PrivateDataTransferCallback : NlcDataTransferCallback
        {
            private readonly TransferUpdateEventHandler transferUpdateEventHandler;
            private readonly DeviceHandle deviceHandle;

            public PrivateDataTransferCallback(TransferUpdateEventHandler transferUpdateEventHandler, DeviceHandle handle)
            {
                this.transferUpdateEventHandler = transferUpdateEventHandler;
                this.deviceHandle = handle;
            }

            public override ResultVoid callback(DataTransferInfo info, int data)
            {
                if (transferUpdateEventHandler != null)
                {
                    return transferUpdateEventHandler.Invoke(deviceHandle, info, data);
                }
                // With no handler, an empty result lets the transfer continue.
                return new ResultVoid();
            }
        }

        /**
         * @brief This method updates the firmware of a device.
         * @param handle The device handle of the device to be updated.
         * @param firmwareData The firmware update data as byte array.
         * @param transferUpdateEventHandler The event handler to get data transfer update events.
         */
        public virtual void UpdateFirmware(DeviceHandle handle, byte[] firmwareData, TransferUpdateEventHandler transferUpdateEventHandler)
        {
            PrivateDataTransferCallback pdtCb = new PrivateDataTransferCallback(transferUpdateEventHandler, handle);
            ByteVector data = new ByteVector(firmwareData);
            ResultVoid result = this.Accessor.uploadFirmware(handle, data, pdtCb);
            if(result.hasError())
            {
                throw new PnDCommException(result);
            }
        }

        /**
         * @brief This method updates the bootloader of a device.
         * @param handle The device handle of the device to be updated.
         * @param bootloaderData The bootloader update data as byte array.
         * @param transferUpdateEventHandler The event handler to get data transfer update events.
         */
        public void UpdateBootloader(DeviceHandle handle, byte[] bootloaderData, TransferUpdateEventHandler transferUpdateEventHandler)
        {
            PrivateDataTransferCallback pdtCb = new PrivateDataTransferCallback(transferUpdateEventHandler, handle);
            ByteVector data = new ByteVector(bootloaderData);
            ResultVoid result = this.Accessor.uploadBootloader(handle, data, pdtCb);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
        }

        /**
         * @brief This method updates both the bootloader and the firmware of a device.
         * @param handle The device handle of the device to be updated.
         * @param bootloaderData The bootloader update data as byte array.
         * @param firmwareData The firmware update data as byte array.
         * @param transferUpdateEventHandler The event handler to get data transfer update events.
         */
        public void UpdateBootloaderFirmware(DeviceHandle handle, byte[] bootloaderData, byte[] firmwareData, TransferUpdateEventHandler transferUpdateEventHandler)
        {
            PrivateDataTransferCallback pdtCb = new PrivateDataTransferCallback(transferUpdateEventHandler, handle);
            ByteVector blData = new ByteVector(bootloaderData);
            ByteVector fwData = new ByteVector(firmwareData);
            //firmware first as this command will fail if updated file is a bootloader update
            //file so, that the connection does not get lost and the bootloader may be updated instead.
            ResultVoid result = this.Accessor.uploadFirmware(handle, fwData, pdtCb);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            // The same callback reports progress for both steps, and fwData is sent again as part
            // of the combined upload.
            result = this.Accessor.uploadBootloaderFirmware(handle, blData, fwData, pdtCb);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
        }

        /**
         * @brief This method uploads a NanoJ program to a device.
         * @param handle The device handle of the device to be updated.
         * @param nanoJData The firmware update data as byte array.
         * @param transferUpdateEventHandler The event handler to get data transfer update events.
         */
        public void UploadNanoJ(DeviceHandle handle, byte[] nanoJData, TransferUpdateEventHandler transferUpdateEventHandler)
        {
            // Unlike the other upload methods, a null handler here passes a null callback to
            // NanoLib instead of a wrapper.
            PrivateDataTransferCallback pdtCb = null;
            if (transferUpdateEventHandler != null)
            {
                pdtCb = new PrivateDataTransferCallback(transferUpdateEventHandler, handle);
            }
            ByteVector data = new ByteVector(nanoJData);
            ResultVoid result = this.Accessor.uploadNanoJ(handle, data, pdtCb);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
        }

        /**
         * @brief This method gets the bus state of the device.
         * @param handle The device handle of the device.
         * @return The bus state of the device.
         */
        public string GetBusDeviceState(DeviceHandle handle)
        {
            ResultString result = this.Accessor.getDeviceState(handle);
            if (result.hasError())
            {
                throw new PnDCommException(result);
            }
            return result.getResult();
        }

        /**
         * @brief This method sets the bus state of the device.
         * @param handle The device handle of the device.
         * @param busState The bus state to be set. `DeviceIdP.BUS_STATE_PREOP`,
         * `DeviceIdP.BUS_STATE_OP`, `DeviceIdP.BUS_STATE_INIT`,
         * `DeviceIdP.BUS_STATE_SAFEOP` are accepted as state according to the EtherCAT
         * State Machine or `DeviceIdP.NO_BUS_STATE` if no state should be changed.
         */
        public void SetBusDeviceState(DeviceHandle handle, string busState)
        {
            // Unlike most device calls in this class, setting the device state takes the Sync
            // lock.
            lock (Sync)
            {
                ResultVoid result = Accessor.setDeviceState(handle, busState);
                if (result.hasError())
                {
                    throw new PnDCommException(result);
                }
            }
        }

        private BusHardwareOptions GetMergedOptions()
        {
            // A new options object is built on each call, so adding additional options never
            // changes the subclass defaults.
            BusHardwareOptions defaultOptions = GetBusHardwareOptions();
            foreach (KeyValuePair<string, string> option in AdditionalOptions.getOptions())
            {
                // Additional options are added after the defaults; for a key present in both,
                // addOption decides which value remains.
                defaultOptions.addOption(option.Key, option.Value);
            }
            return defaultOptions;
        }
    }
}
