using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.service.od;
using lanbenia.services.nanolib.service.iface;
using lanbenia.services.nanolib.service.impl;
using lanbenia.wpfbase.ioc;
using Microsoft.Extensions.DependencyInjection;
using Nlc;

namespace lanbenia.pnds.tests.start;

// Replaces IocHandler's container and uses the device host, so it runs alone, after the others.
[CollectionDefinition("start", DisableParallelization = true)]
public class StartCollection;

[Collection("start")]
public class CompositionTests
{
    // Services of AddPndsServices that load WPF and so can't be resolved here: the modeless
    // dialog service (PresentationFramework) and CommService (its DispatcherTimer), with what is
    // built on it: ProjectService, PnDService, the oscilloscope, OD monitor, trace log, document
    // viewer, unit, DHCP server, NanoJ prototype and template management services.
    private static readonly string[] LoadWpf =
    {
        "IModelessDialogService", "ICommService", "IProjectService", "IPnDService", "IOscilloscopeService",
        "IOdMonitorService", "ITraceLogService", "IDocumentViewerService", "IUnitService", "IDhcpServerService",
        "INanoJPrototypeService", "TemplateManagementService",
    };

    [Fact]
    public void TheStartsServicesComposeAndReadAParameterOfTheDeviceTheBusScanFinds()
    {
        IServiceCollection services = new ServiceCollection().AddPndsServices();
        using ServiceProvider provider = services.BuildServiceProvider();
        IocHandler.Instance.ServiceProvider = provider;
        // Each of the program's own services is registered once.
        List<Type> own = services.Select(service => service.ServiceType).Where(type => type.Namespace!.StartsWith("lanbenia")).ToList();
        Assert.Equal(own.Distinct(), own);
        foreach (Type type in services.Select(service => service.ServiceType)
                     .Where(type => !type.IsGenericTypeDefinition && !LoadWpf.Contains(type.Name)))
        {
            Assert.NotNull(provider.GetRequiredService(type));
        }

        // What CommService does: ScanAllAdapters through its own ComProvider, the CAN adapter it
        // selects first, ConnectSelectedAdapter, ScanBusDevices, then its system device connects
        // (AddDevice, ConnectDevice) and reads through the adapter.
        IBusAdapter adapter = new ComProvider("trace").ScanForAdapters().First(found => found.AdapterType == BusType.CAN_BUS);
        Assert.True(adapter.Connect());
        try
        {
            DeviceHandle handle = adapter.AddDevice(adapter.ScanBus((sender, info, devices, data) => new ResultVoid()).Single());
            Assert.True(adapter.ConnectDevice(handle));

            // The device type, as the object dictionary service names it once it holds the
            // system's dictionary (here the common one beside the service): a CiA 402 drive.
            var odService = provider.GetRequiredService<IObjectDictionaryService>();
            Assert.True(odService.LoadOdXml(new SystemDataItem { ObjectDictionary = File.ReadAllBytes("Resources/ODXML/CommonOD.xml") }));
            ObjectDictionaryItem deviceType = odService.LoadItem(0x1000, 0);
            Assert.Equal("Device type", deviceType.SubEntryName);
            Assert.Equal(402, adapter.ReadObject(handle, deviceType.Index, deviceType.SubIndex) & 0xFFFF);

            adapter.DisconnectDevice(handle);
            adapter.RemoveDevice(handle);
        }
        finally
        {
            adapter.Disconnect();
        }
    }
}
