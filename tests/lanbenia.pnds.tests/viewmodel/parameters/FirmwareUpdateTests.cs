using System.Text;
using lanbenia.pnds.service.bootloader;
using lanbenia.services.nanolib.service.iface;
using lanbenia.services.nanolib.service.impl;
using Nlc;

namespace lanbenia.pnds.tests.viewmodel.parameters;

// The firmware update job: UCFirmwareUpdateViewModel.UpdateFirmwareData checks the file with
// BootloaderCommandsFactory and matches its product codes and hardware groups to the device's (read
// by CommService at connect); its UpdateFirmware or UpdateBootloader hands the file to the system
// device (CommService, which needs WPF's dispatcher), which passes it to the bus adapter. After
// the device's reboot CommService reads the identity again, which the page shows (DeviceVersion,
// the build id) and checks (BootloaderVersion, HardwareGroup). The check, the transfer and the
// identity reads run here, on the stand-in device.
[Collection("nanolib")]
public class FirmwareUpdateTests
{
    // A 256-byte header, then one general command (version 0x0100, payload length at byte 4).
    private static byte[] FirmwareFile(int payload, string content = "FW", string version = "1.8.0")
    {
        var file = new byte[256 + 8 + payload];
        Encoding.ASCII.GetBytes($"Content: {content}\nVersion: {version}\nProductCodes: 0x1, 7\nHwGroups: 3\n").CopyTo(file, 0);
        BitConverter.GetBytes((ushort)0x0100).CopyTo(file, 256);
        BitConverter.GetBytes((uint)payload).CopyTo(file, 260);
        return file;
    }

    [Fact]
    public void AnUploadedFirmwareOrBootloaderIsWhatTheDeviceReportsAfterwards()
    {
        byte[] file = FirmwareFile(1024), bootloader = FirmwareFile(512, "BL", "5.1.0");
        var factory = new BootloaderCommandsFactory();
        factory.CreateCommands(file);
        factory.ReadFirmwareProperties();
        Assert.Equal(("1.8.0", false), (factory.FirmwareVersion, factory.IsBootloader));
        Assert.Equal([1u, 7u], factory.ProductCodes);

        IBusAdapter adapter = new ComProvider("off").ScanForAdapters().Single(a => a.AdapterType == BusType.ETHERCAT);
        Assert.True(adapter.Connect());
        try
        {
            DeviceHandle handle = adapter.AddDevice(adapter.ScanBus((sender, info, devices, data) => new ResultVoid()).Single());
            adapter.ConnectDevice(handle);
            Assert.Contains(adapter.GetDeviceProductCode(handle), factory.ProductCodes);
            Assert.DoesNotContain(adapter.GetDeviceHardwareGroup(handle), factory.HwGroups);

            adapter.UpdateFirmware(handle, file, (sender, info, data) => new ResultVoid());
            adapter.UpdateBootloader(handle, bootloader, (sender, info, data) => new ResultVoid());

            Assert.Equal("FIR-v" + factory.FirmwareVersion, adapter.GetDeviceFirmwareBuildId(handle));
            Assert.Equal(0x010800, adapter.ReadObject(handle, 0x4042, 1));
            Assert.Contains(adapter.GetDeviceHardwareGroup(handle), factory.HwGroups);
            Assert.Equal(("BL-v5.1.0", 0x050100u), (adapter.GetDeviceBootloaderBuildId(handle), adapter.GetDeviceBootloaderVersion(handle)));
            adapter.DisconnectDevice(handle);
            adapter.RemoveDevice(handle);
        }
        finally
        {
            adapter.Disconnect();
        }
    }

    [Fact]
    public void AFileWhoseCommandRunsPastItsEndIsRefused()
    {
        byte[] file = FirmwareFile(1024);
        Assert.Throws<FormatException>(() => new BootloaderCommandsFactory().CreateCommands(file[..^1]));
        file[256] = 0x07; // no command version
        Assert.Throws<FormatException>(() => new BootloaderCommandsFactory().CreateCommands(file));
    }
}
