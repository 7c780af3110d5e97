using System.Collections.Concurrent;
using System.Diagnostics;
using lanbenia.services.nanolib.service.iface;
using Nlc;

namespace lanbenia.pnds.tests.nanolib;

// The drive jobs (jog, moving test, oscilloscope) through the bus adapter, with the object writes
// and waits their view models and services make.
[Collection("nanolib")]
public class DriveTests
{
    private const ushort Controlword = 0x6040, Statusword = 0x6041, ModesOfOperation = 0x6060, PositionActualValue = 0x6064;

    // UCMovingTestViewModel.ValidateOperationEnabled: the CiA 402 pattern of "operation enabled".
    private static bool OperationEnabled(IBusAdapter adapter, DeviceHandle handle) =>
        (adapter.ReadObject(handle, Statusword, 0) & 0x6F) == 0x27;

    // UCJogModeViewModel.MoveMotor's writes, in its order.
    private static void Jog(IBusAdapter adapter, DeviceHandle handle, long velocity)
    {
        adapter.WriteObject(handle, Controlword, 0, 0x6, 16);
        adapter.WriteObject(handle, ModesOfOperation, 0, 0x3, 8);
        adapter.WriteObject(handle, 0x60FF, 0, velocity, 32);
        adapter.WriteObject(handle, Controlword, 0, 0x6, 16);
        adapter.WriteObject(handle, Controlword, 0, 0x7, 16);
        adapter.WriteObject(handle, Controlword, 0, 0xF, 16);
    }

    [Fact]
    public void TheJogStartEnablesOperationAndAPositioningRunReachesItsTarget()
    {
        BusAdapterTests.WithConnectedDevice(BusType.MODBUS_TCP, (adapter, handle) =>
        {
            adapter.WriteObject(handle, Controlword, 0, 0, 16); // MotorQuickStop, as the moving test starts
            Assert.False(OperationEnabled(adapter, handle));
            Jog(adapter, handle, 0);
            Assert.True(OperationEnabled(adapter, handle));

            // CommService.MoveToPosition's writes once operation is enabled; then the moving
            // test's wait for target reached (bit 10) while operation stays enabled.
            long target = adapter.ReadObject(handle, PositionActualValue, 0) + 300;
            adapter.WriteObject(handle, ModesOfOperation, 0, 1, 8);
            Assert.Equal(1, (sbyte)adapter.ReadObject(handle, 0x6061, 0));
            adapter.WriteObject(handle, Controlword, 0, 15, 16);
            adapter.WriteObject(handle, 0x607A, 0, target, 32);
            adapter.WriteObject(handle, 0x6081, 0, 3000, 32);
            adapter.WriteObject(handle, Controlword, 0, 63, 16);
            var waited = Stopwatch.StartNew();
            long statusword;
            while (((statusword = adapter.ReadObject(handle, Statusword, 0)) & (1 << 10)) == 0)
            {
                Assert.Equal(0x27, statusword & 0x6F);
                Assert.True(waited.ElapsedMilliseconds < 5000, "the target is not reached");
                Thread.Sleep(10);
            }

            Assert.True(waited.ElapsedMilliseconds >= 50, "the move takes no time");
            Assert.Equal(target, adapter.ReadObject(handle, PositionActualValue, 0));
            adapter.WriteObject(handle, Controlword, 0, 6, 16); // MotorStop
            Assert.False(OperationEnabled(adapter, handle));
        });
    }

    [Fact]
    public void AContinuousSamplerRunGivesChangingValuesUntilStopped()
    {
        BusAdapterTests.WithConnectedDevice(BusType.CAN_BUS, (adapter, handle) =>
        {
            Jog(adapter, handle, 2000);
            var tracked = new OdIndexVector(1);
            tracked.Add(new OdIndex(PositionActualValue, 0));
            var configuration = new SamplerConfiguration { mode = SamplerMode.Continuous, usingSoftwareImplementation = true, periodMilliseconds = 5 };
            configuration.trackedAddresses = tracked;
            var positions = new ConcurrentQueue<long>();

            IDeviceSampler sampler = adapter.GetDeviceSampler(handle);
            sampler.SetNotificationContext((context, error, state, data) =>
            {
                foreach (SampleData sample in data)
                {
                    SampledValueVector values = sample.sampledValues;
                    for (int i = 0; i < values.Count; i++)
                    {
                        positions.Enqueue(values[i].value);
                    }
                }
            }, null);
            sampler.Configure(configuration);
            sampler.Start();
            SpinWait.SpinUntil(() => positions.Count >= 60, 5000);
            Assert.True(sampler.Running);
            sampler.Stop();
            adapter.WriteObject(handle, Controlword, 0, 6, 16);

            Assert.False(sampler.Running);
            Assert.True(positions.Count >= 60);
            Assert.True(positions.Distinct().Count() > 10, "the samples do not change");
            int afterStop = positions.Count;
            Thread.Sleep(100);
            Assert.Equal(afterStop, positions.Count);
            adapter.FreeDeviceSampler(handle);
        });
    }

    [Fact]
    public void AWriteToAReadOnlyObjectIsRefusedWithTheCodesCommServiceReports()
    {
        BusAdapterTests.WithConnectedDevice(BusType.USB, (adapter, handle) =>
        {
            long statusword = adapter.ReadObject(handle, Statusword, 0);
            var refused = Assert.Throws<PnDCommException>(() => adapter.WriteObject(handle, Statusword, 0, 0x27, 16));

            // CommService.HandleWriteObjectException: the read-only refusal with this extra code
            // marks the entry with PnDErrorType.OdWriteRoObject.
            Assert.Equal(NlcErrorCode.ODInvalidAccess, refused.ErrorCode);
            Assert.Equal(0x06010002u, refused.ExErrorCode);
            Assert.Equal(statusword, adapter.ReadObject(handle, Statusword, 0));

            // An object never there is refused (CommService: OdObjectNotSupported) and not created by a write.
            Assert.Equal(NlcErrorCode.ODDoesNotExist, Assert.Throws<PnDCommException>(() => adapter.WriteObject(handle, 0x2FFF, 1, 1, 8)).ErrorCode);
            Assert.Equal(NlcErrorCode.ODDoesNotExist, Assert.Throws<PnDCommException>(() => adapter.ReadObject(handle, 0x2FFF, 1)).ErrorCode);
        });
    }
}
