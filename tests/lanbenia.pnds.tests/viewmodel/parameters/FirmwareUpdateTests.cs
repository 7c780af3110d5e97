using System.Text;
using lanbenia.pnds.service.bootloader;
using lanbenia.services.nanolib.service.iface;
using lanbenia.services.nanolib.service.impl;
using Nlc;

namespace lanbenia.pnds.tests.viewmodel.parameters;

// The firmware update job: UCFirmwareUpdateViewModel.UpdateFirmwareData checks the file with
// BootloaderCommandsFactory and matches its product codes to the device's (read by CommService at
// connect); its UpdateFirmware hands the file to SystemDevice.UpdateFirmware (CommService, which
// needs WPF's dispatcher), which passes it with the view model's progress handler to the bus
// adapter. The check and that last step run here, on the stand-in device.
[Collection("nanolib")]
public class FirmwareUpdateTests
{
    // A 256-byte header, then one general command (version 0x0100, payload length at byte 4).
    private static byte[] FirmwareFile(int payload)
    {
        var file = new byte[256 + 8 + payload];
        Encoding.ASCII.GetBytes("Content: FW\nVersion: 1.8.0\nProductCodes: 0x1, 7\nHwGroups: 3\n").CopyTo(file, 0);
        BitConverter.GetBytes((ushort)0x0100).CopyTo(file, 256);
        BitConverter.GetBytes((uint)payload).CopyTo(file, 260);
        return file;
    }

    [Fact]
    public void AFirmwareFileIsCheckedThenTransferredWithRisingProgressAndTheDeviceStaysConnected()
    {
        byte[] file = FirmwareFile(1024);
        var factory = new BootloaderCommandsFactory();
        factory.CreateCommands(file);
        factory.ReadFirmwareProperties();
        Assert.Equal(("1.8.0", false), (factory.FirmwareVersion, factory.IsBootloader));
        Assert.Equal([1u, 7u], factory.ProductCodes);

        IBusAdapter adapter = new ComProvider("off").ScanForAdapters().Single(a => a.AdapterType == BusType.USB);
        Assert.True(adapter.Connect());
        try
        {
            DeviceHandle handle = adapter.AddDevice(adapter.ScanBus((sender, info, devices, data) => new ResultVoid()).Single());
            adapter.ConnectDevice(handle);
            Assert.Contains(adapter.GetDeviceProductCode(handle), factory.ProductCodes);
            var stages = new List<(DataTransferInfo Info, int Data)>();

            adapter.UpdateFirmware(handle, file, (sender, info, data) =>
            {
                stages.Add((info, data));
                return new ResultVoid();
            });

            Assert.Equal(DataTransferInfo.Finished, stages.Last().Info);
            int[] progress = stages.Where(s => s.Info == DataTransferInfo.Progress).Select(s => s.Data).ToArray();
            Assert.NotEmpty(progress);
            Assert.Equal(progress.Order(), progress);
            Assert.Equal(100, progress.Last());
            Assert.Equal(DeviceConnectionStateInfo.Connected, adapter.GetDeviceConnectionState(handle));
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
