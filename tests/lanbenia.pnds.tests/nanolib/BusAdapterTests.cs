using System.Text;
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
    private static IBusAdapter Adapter(BusType type) =>
        new ComProvider("off").ScanForAdapters().Single(adapter => adapter.AdapterType == type);

    private static ResultVoid Continue(object sender, BusScanInfo info, DeviceIdVector devicesFound, int data) => new ResultVoid();

    // Opens the bus, adds and connects the device a scan finds, runs the job, then closes the bus.
    private static void WithConnectedDevice(BusType type, Action<IBusAdapter, DeviceHandle> job)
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
    public void AdaptersAreListedOnePerProtocolInGroupOrder()
    {
        // USB joins its serial (VCP) and storage (MSC) entries into one adapter; PROFINET is
        // offered beside REST where the DCP service is available.
        Assert.Equal(
            new[] { BusType.CAN_BUS, BusType.MODBUS_RTU, BusType.USB, BusType.MODBUS_TCP, BusType.RESTFUL, BusType.PROFINET, BusType.ETHERCAT },
            new ComProvider("off").ScanForAdapters().Select(adapter => adapter.AdapterType));
    }

    [Theory]
    [InlineData(BusType.CAN_BUS)]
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
    public void WrittenObjectsReadBackAndAMissingObjectIsAPnDCommException()
    {
        WithConnectedDevice(BusType.MODBUS_TCP, (adapter, handle) =>
        {
            adapter.WriteObject(handle, 0x2031, 0x01, -123456, 32);
            adapter.WriteBytes(handle, 0x2032, 0x00, Encoding.ASCII.GetBytes("axis one"));
            adapter.WriteBytes(handle, 0x2033, 0x00, new byte[] { 0x00, 0x7F, 0xFF });

            Assert.Equal(-123456, adapter.ReadObject(handle, 0x2031, 0x01));
            Assert.Equal("axis one", adapter.ReadString(handle, 0x2032, 0x00));
            Assert.Equal(new byte[] { 0x00, 0x7F, 0xFF }, adapter.ReadBytes(handle, 0x2033, 0x00));

            var missing = Assert.Throws<PnDCommException>(() => adapter.ReadObject(handle, 0x2FFF, 0x05));
            Assert.Equal(NlcErrorCode.ODDoesNotExist, missing.ErrorCode);
        });
    }

    [Fact]
    public void ASamplerRunReturnsSamplesOfTheConfiguredObject()
    {
        WithConnectedDevice(BusType.CAN_BUS, (adapter, handle) =>
        {
            adapter.WriteObject(handle, 0x2034, 0x00, 77, 16);
            var tracked = new OdIndexVector(1);
            tracked.Add(new OdIndex(0x2034, 0x00));
            var configuration = new SamplerConfiguration { mode = SamplerMode.Normal, periodMilliseconds = 1, durationMilliseconds = 10 };
            configuration.trackedAddresses = tracked;
            var notified = new List<SamplerState>();

            IDeviceSampler sampler = adapter.GetDeviceSampler(handle);
            sampler.SetNotificationContext((context, error, state, data) => notified.Add(state), null);
            sampler.Configure(configuration);
            sampler.Start();

            Assert.Equal(SamplerState.Completed, Assert.Single(notified));
            Assert.False(sampler.Running);
            SampledValueVector values = Assert.Single(sampler.GetData()).sampledValues;
            Assert.Equal(10, values.Count);
            Assert.All(Enumerable.Range(0, values.Count), i => Assert.Equal(77, values[i].value));
        });
    }

    [Fact]
    public void ANanoJUploadReportsProgressToItsEnd()
    {
        WithConnectedDevice(BusType.USB, (adapter, handle) =>
        {
            var reported = new List<(DataTransferInfo Info, int Data)>();
            adapter.UploadNanoJ(handle, new byte[256], (sender, info, data) =>
            {
                reported.Add((info, data));
                return new ResultVoid();
            });

            Assert.Equal(DataTransferInfo.Init, reported.First().Info);
            Assert.Equal((DataTransferInfo.Finished, 100), reported.Last());
            List<int> progress = reported.Where(r => r.Info == DataTransferInfo.Progress).Select(r => r.Data).ToList();
            Assert.Equal(progress.Order(), progress);
            Assert.Equal(100, progress.Last());
        });
    }
}
