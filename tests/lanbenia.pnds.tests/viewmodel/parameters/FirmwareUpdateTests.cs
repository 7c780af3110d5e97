using System.Text;
using lanbenia.pnds.service.bootloader;

namespace lanbenia.pnds.tests.viewmodel.parameters;

// The firmware update job: UCFirmwareUpdateViewModel.UpdateFirmwareData checks the file with
// BootloaderCommandsFactory and matches its product codes and hardware groups to the device's (read
// by CommService at connect); its UpdateFirmware or UpdateBootloader hands the file to the system
// device (CommService, which needs WPF's dispatcher), which passes it to the bus adapter. The
// factory's check runs here.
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
    public void AFirmwareFileIsAcceptedWithItsVersionAndProductCodes()
    {
        var factory = new BootloaderCommandsFactory();
        factory.CreateCommands(FirmwareFile(1024));
        factory.ReadFirmwareProperties();
        Assert.Equal(("1.8.0", false), (factory.FirmwareVersion, factory.IsBootloader));
        Assert.Equal([1u, 7u], factory.ProductCodes);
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
