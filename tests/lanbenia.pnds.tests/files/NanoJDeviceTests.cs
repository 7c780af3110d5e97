using System.Collections.Concurrent;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.od;
using lanbenia.pnds.service.modules.nanoj;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.tests.nanolib;
using lanbenia.services.nanolib.service.iface;
using Nlc;

namespace lanbenia.pnds.tests.files;

// The NanoJ device job: NanoJDeviceCommandsService starts and stops the program on the stand-in
// device. CommService's system device needs WPF's dispatcher and cannot run here, so the device the
// service is handed passes its object reads and writes to the bus adapter (BusAdapterSystemDevice).
[Collection("nanolib")]
public class NanoJDeviceTests
{
    [Fact]
    public void TheServiceStartsTheUploadedProgramReportsASecondStartAndStopsIt()
    {
        BusAdapterTests.WithConnectedDevice(BusType.MODBUS_RTU, (adapter, handle) =>
        {
            adapter.UploadNanoJ(handle, new byte[256], (sender, info, data) => new ResultVoid());
            ISystemDevice device = BusAdapterSystemDevice.Create(adapter, handle);
            var service = new NanoJDeviceCommandsService();
            var reported = new BlockingCollection<object>();
            service.RaiseNanoJStarted += (sender, e) => reported.Add("started");
            service.RaiseNanoJStopped += (sender, e) => reported.Add("stopped");
            service.RaiseNanoJHasError += (sender, status) => reported.Add(status);
            object Next() => reported.TryTake(out object? item, TimeSpan.FromSeconds(10)) ? item : "nothing";

            service.RunNanoJProgram(device);
            Assert.Equal("started", Next());
            Assert.Equal(1, device.NanoJStatus & 0x5); // running, no error
            service.RunNanoJProgram(device); // the start thread still watches the program
            Assert.Equal(NanoJProgramStatus.NanoJProgramAlreadyRunning, Next());

            service.StopNanoJProgram(device);
            Assert.Equal("stopped", Next());
            Assert.Equal(0, device.NanoJStatus & 0x1);
        });
    }

    // A reboot (CommService's SystemDevice.Reboot: the delay, then "boot" to 0x2800:01) restarts the
    // device: NanoJDeviceCommandsService, watching the program it started, sees it stop, and the drive
    // is back in "switch on disabled".
    [Fact]
    public void AfterARebootTheStartedProgramIsSeenStoppedAndTheDriveIsSwitchOnDisabled()
    {
        BusAdapterTests.WithConnectedDevice(BusType.USB, (adapter, handle) =>
        {
            adapter.UploadNanoJ(handle, [1, 2, 3, 4], (sender, info, data) => new ResultVoid());
            foreach (long command in new long[] { 6, 7, 15 })
            {
                adapter.WriteObject(handle, 0x6040, 0, command, 16);
            }
            ISystemDevice device = BusAdapterSystemDevice.Create(adapter, handle);
            var service = new NanoJDeviceCommandsService();
            using var started = new ManualResetEventSlim();
            using var stopped = new ManualResetEventSlim();
            service.RaiseNanoJStarted += (sender, e) => started.Set();
            service.RaiseNanoJStopped += (sender, e) => stopped.Set();

            service.RunNanoJProgram(device);
            Assert.True(started.Wait(5000));
            adapter.WriteObject(handle, OdAddress.RebootDelayTimeInMs_x2800_x02.Index, OdAddress.RebootDelayTimeInMs_x2800_x02.SubIndex, 0, 32);
            adapter.WriteObject(handle, OdAddress.RebootCommand_x2800_x01.Index, OdAddress.RebootCommand_x2800_x01.SubIndex, OdAddress.MagicNumber_BOOT_x746F6F62, 32);

            Assert.True(stopped.Wait(5000));
            Assert.Equal(0x40, adapter.ReadObject(handle, 0x6041, 0) & 0x4F);
        });
    }
}
