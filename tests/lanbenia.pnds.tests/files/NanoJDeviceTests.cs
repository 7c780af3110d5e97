using System.Collections.Concurrent;
using System.Reflection;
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
// service is handed passes its object reads and writes to the bus adapter.
[Collection("nanolib")]
public class NanoJDeviceTests
{
    public class AdapterDevice : DispatchProxy
    {
        internal IBusAdapter Adapter = null!;
        internal DeviceHandle Handle;

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            switch (method!.Name)
            {
                case "get_NanoJStatus":
                    return (int)Adapter.ReadObject(Handle, OdAddress.NanoJStatus_x2301_x00.Index, OdAddress.NanoJStatus_x2301_x00.SubIndex);
                case "ReadObject":
                    return Adapter.ReadObject(Handle, (ushort)args![0]!, (byte)args[1]!);
                case "WriteObject":
                    Adapter.WriteObject(Handle, (ushort)args![0]!, (byte)args[1]!, (long)args[2]!, 32);
                    return true;
                default:
                    throw new NotSupportedException(method.Name);
            }
        }
    }

    [Fact]
    public void TheServiceStartsTheUploadedProgramReportsASecondStartAndStopsIt()
    {
        BusAdapterTests.WithConnectedDevice(BusType.MODBUS_RTU, (adapter, handle) =>
        {
            adapter.UploadNanoJ(handle, new byte[256], (sender, info, data) => new ResultVoid());
            ISystemDevice device = DispatchProxy.Create<ISystemDevice, AdapterDevice>();
            ((AdapterDevice)(object)device).Adapter = adapter;
            ((AdapterDevice)(object)device).Handle = handle;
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
}
