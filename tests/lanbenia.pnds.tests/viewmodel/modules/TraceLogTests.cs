using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Reflection;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.tests.nanolib;
using lanbenia.services.nanolib.service.iface;
using lanbenia.wpfbase.utils;
using Nlc;

namespace lanbenia.pnds.tests.viewmodel.modules;

// The trace log: TraceLogViewModel turns listening on through TraceLogService, which has each
// connected system device register its TraceLogCallback with NanoLibAccessor.setLoggingCallback
// for its bus's log module; NanoLib's log lines then come back as entries (Timestamp, Device,
// LogLevel, LogMessage) through the service's LogItemsChanged. The view model activates messaging
// (WPF here), so the test listens at the service.
[Collection("nanolib")]
public class TraceLogTests
{
    // CommService (WPF) hands the service its system devices.
    public class Devices : DispatchProxy
    {
        internal ISystemDevice Device = null!;

        protected override object Invoke(MethodInfo? method, object?[]? args) => method!.Name == "get_SystemDevices"
            ? new ReadOnlyObservableCollectionWithEvents<ISystemDevice>(new ObservableCollection<ISystemDevice> { Device })
            : throw new NotSupportedException(method.Name);
    }

    [Fact]
    public void ARefusedReadOfAListenedDeviceArrivesAsAnEntryUntilListeningStops()
    {
        BusAdapterTests.WithConnectedDevice(BusType.CAN_BUS, (adapter, handle) =>
        {
            ICommService commService = DispatchProxy.Create<ICommService, Devices>();
            ((Devices)(object)commService).Device = BusAdapterSystemDevice.Create(adapter, handle, LogModule.NanolibCANopen);
            var service = new TraceLogService(commService);
            var entries = new ConcurrentQueue<Dictionary<string, string>>();
            service.LogItemsChanged += entries.Enqueue;

            service.EnableNanolibListening().Wait();
            Assert.Throws<PnDCommException>(() => adapter.ReadObject(handle, 0x2FFF, 1));
            service.DisableNanolibListening().Wait();
            Assert.Throws<PnDCommException>(() => adapter.ReadObject(handle, 0x2FFF, 1));

            Dictionary<string, string> entry = Assert.Single(entries);
            Assert.Equal("Error", entry["LogLevel"]);
            Assert.Contains("0x2FFF:01", entry["LogMessage"]);
            Assert.True(DateTime.TryParse(entry["Timestamp"], Thread.CurrentThread.CurrentUICulture, out DateTime logged));
            Assert.True(Math.Abs((DateTime.Now - logged).TotalMinutes) < 1);
        });
    }
}
