/*
 * Contract for one communication adapter and the devices reached through it. Callers connect the
 * adapter, scan the bus for device IDs, and register a DeviceId with AddDevice to get the
 * DeviceHandle that every per-device member takes. Per-device members cover connection state,
 * identity data, object reads and writes by index and sub-index, and firmware, bootloader and
 * NanoJ transfers. Scans and transfers report progress through the two callback delegates.
 */
using Nlc;

namespace lanbenia.services.nanolib.service.iface
{
    /// <summary>
    /// Called during ScanBus with the current scan stage, the devices found and an int; the
    /// ResultVoid it returns goes back to the caller that invoked it.
    /// </summary>
    public delegate ResultVoid ScanEventHandler(object sender, BusScanInfo info, DeviceIdVector devicesFound, int data);
    public delegate ResultVoid TransferUpdateEventHandler(object sender, DataTransferInfo info, int data);

    public interface IBusAdapter
    {
        string Name { get; }
        BusType AdapterType { get; }
        bool Connected { get; }
        BusHardwareOptions AdditionalOptions { get; }

        bool Connect();
        void Disconnect();
        IDeviceSampler GetDeviceSampler(DeviceHandle deviceHandle);

        /// <summary>
        /// Counterpart of GetDeviceSampler for the same handle.
        /// </summary>
        void FreeDeviceSampler(DeviceHandle deviceHandle);

        DeviceConnectionStateInfo GetDeviceConnectionState(DeviceHandle handle);
        DeviceConnectionStateInfo CheckDeviceConnectionState(DeviceHandle handle);

        uint GetDeviceVendorId(DeviceHandle handle);
        uint GetDeviceProductCode(DeviceHandle handle);
        string GetDeviceName(DeviceHandle handle);
        string GetDeviceHardwareVersion(DeviceHandle handle);
        string GetDeviceFirmwareBuildId(DeviceHandle handle);
        string GetDeviceBootloaderBuildId(DeviceHandle handle);
        string GetDeviceSerialNumber(DeviceHandle handle);
        byte[] GetDeviceUid(DeviceHandle handle);
        uint GetDeviceBootloaderVersion(DeviceHandle handle);
        uint GetDeviceHardwareGroup(DeviceHandle handle);

        void SetBusDevicesState(string busState);
        DeviceIdVector ScanBus(ScanEventHandler scanEventHandler);
        DeviceHandle AddDevice(DeviceId deviceId);
        void RemoveDevice(DeviceHandle handle);
        bool ConnectDevice(DeviceHandle handle);
        void DisconnectDevice(DeviceHandle handle);
        DeviceId GetDeviceId(DeviceHandle handle);
        /// <summary>
        /// Objects are addressed by a 16-bit index and an 8-bit sub-index, and numeric reads come
        /// back as long.
        /// </summary>
        long ReadObject(DeviceHandle handle, ushort index, byte subIndex);
        string ReadString(DeviceHandle handle, ushort index, byte subIndex);
        byte[] ReadBytes(DeviceHandle handle, ushort index, byte subIndex);
        /// <summary>
        /// The value is passed as a long, so length gives the width to write.
        /// </summary>
        void WriteObject(DeviceHandle handle, ushort index, byte subIndex, long value, uint length);
        void WriteBytes(DeviceHandle handle, ushort index, byte subIndex, byte[] bytes);
        void UpdateFirmware(DeviceHandle handle, byte[] firmwareData, TransferUpdateEventHandler transferUpdateEventHandler);
        void UpdateBootloader(DeviceHandle handle, byte[] bootloaderData, TransferUpdateEventHandler transferUpdateEventHandler);
        void UpdateBootloaderFirmware(DeviceHandle handle, byte[] bootloaderData, byte[] firmwareData, TransferUpdateEventHandler transferUpdateEventHandler);
        void UploadNanoJ(DeviceHandle handle, byte[] nanoJData, TransferUpdateEventHandler transferUpdateEventHandler);
        string GetBusDeviceState(DeviceHandle handle);
        void SetBusDeviceState(DeviceHandle handle, string busState);
    }
}
