using System.Collections.Concurrent;
using lanbenia.pnds.model.enums;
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

    [Fact]
    public void AStopWhileNothingRunsLeavesTheNextStartWatchingTheProgram()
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

            service.StopNanoJProgram(device); // the program is not running
            Assert.Equal("stopped", Next());
            service.RunNanoJProgram(device);
            Assert.Equal("started", Next());
            // The program ends on the drive, not through the service.
            adapter.WriteObject(handle, 0x2300, 0, 0, 32);
            Assert.Equal("stopped", Next());
        });
    }
}
