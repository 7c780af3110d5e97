using lanbenia.services.nanolib.service.iface;
using lanbenia.services.nanolib.service.impl;
using Nlc;

namespace lanbenia.pnds.tests.nanolib;

// Device jobs through ComProvider and the bus adapters it hands out, down to NanoLib's native
// library (here the stand-in libnanolib_csharp). Its device host is one per process, so all of
// these tests run in one collection, one after the other.
[Collection("nanolib")]
public class BusAdapterTests
{
    internal static IBusAdapter Adapter(BusType type) =>
        new ComProvider("off").ScanForAdapters().First(adapter => adapter.AdapterType == type);

    private static ResultVoid Continue(object sender, BusScanInfo info, DeviceIdVector devicesFound, int data) => new ResultVoid();

    // Opens the bus, adds and connects the device a scan finds, runs the job, then closes the bus.
    internal static void WithConnectedDevice(BusType type, Action<IBusAdapter, DeviceHandle> job)
    {
        IBusAdapter adapter = Adapter(type);
        Assert.True(adapter.Connect());
        try
        {
            DeviceHandle handle = adapter.AddDevice(adapter.ScanBus(Continue).Single());
            adapter.ConnectDevice(handle);
            job(adapter, handle);
            adapter.DisconnectDevice(handle);
            adapter.RemoveDevice(handle);
        }
        finally
        {
            adapter.Disconnect();
        }
    }

    [Fact]
    public void AdaptersAreGroupedByProtocolAndPROFINETOnlyWhereDCPIsAvailable()
    {
        // The host lists its hardware in its own order; ComProvider groups it, joins USB's serial
        // (VCP) and storage (MSC) entries into one adapter, and adds PROFINET beside a REST entry
        // only where the DCP service answers (not on the loopback interface).
        Assert.Equal(
            new[] { BusType.CAN_BUS, BusType.MODBUS_RTU, BusType.USB, BusType.MODBUS_TCP, BusType.RESTFUL, BusType.RESTFUL, BusType.PROFINET, BusType.ETHERCAT },
            new ComProvider("off").ScanForAdapters().Select(adapter => adapter.AdapterType));
    }

    [Theory]
    [InlineData(BusType.USB)]
    [InlineData(BusType.PROFINET)]
    public void ScanFindsTheDeviceAndConnectDisconnectChangeItsState(BusType type)
    {
        IBusAdapter adapter = Adapter(type);
        Assert.True(adapter.Connect());
        try
        {
            var reported = new List<BusScanInfo>();
            DeviceIdVector found = adapter.ScanBus((sender, info, devices, data) =>
            {
                reported.Add(info);
                return new ResultVoid();
            });

            DeviceId deviceId = Assert.Single(found);
            Assert.Equal(BusScanInfo.Start, reported.First());
            Assert.Equal(BusScanInfo.Finished, reported.Last());
            DeviceHandle handle = adapter.AddDevice(deviceId);
            Assert.Equal(DeviceConnectionStateInfo.Disconnected, adapter.GetDeviceConnectionState(handle));
            Assert.True(adapter.ConnectDevice(handle));
            Assert.Equal(DeviceConnectionStateInfo.Connected, adapter.GetDeviceConnectionState(handle));
            adapter.DisconnectDevice(handle);
            Assert.Equal(DeviceConnectionStateInfo.Disconnected, adapter.CheckDeviceConnectionState(handle));
            adapter.RemoveDevice(handle);
        }
        finally
        {
            adapter.Disconnect();
        }
    }

    [Fact]
    public void APROFINETDeviceGivenANewAddressIsFoundAndConnectedThere()
    {
        var adapter = (BusAdapterProfinet)Adapter(BusType.PROFINET);
        Assert.True(adapter.Connect());
        try
        {
            adapter.ScanProfinetDevices();
            ProfinetDevice device = Assert.Single(adapter.ProfinetDevices);
            uint newAddress = device.ipAddress + 1;
            device.ipAddress = newAddress;
            adapter.SetupProfinetDevice(device, false);

            DeviceId found = Assert.Single(adapter.ScanBus(Continue));
            Assert.Equal(newAddress, found.getDeviceId());
            Assert.Equal("Stand-in drive", found.getDescription());
        }
        finally
        {
            adapter.Disconnect();
        }
    }

    [Fact]
    public void AnUploadEndsWithAPnDCommExceptionWhenItsHandlerRefusesToGoOn()
    {
        WithConnectedDevice(BusType.USB, (adapter, handle) =>
        {
            var reported = new List<DataTransferInfo>();
            var refused = Assert.Throws<PnDCommException>(() => adapter.UploadNanoJ(handle, new byte[256], (sender, info, data) =>
            {
                reported.Add(info);
                return info == DataTransferInfo.Progress ? new ResultVoid("cancelled by the user") : new ResultVoid();
            }));

            Assert.Equal(NlcErrorCode.OperationAborted, refused.ErrorCode);
            Assert.Equal(DataTransferInfo.Progress, reported.Last());
        });
    }
}
