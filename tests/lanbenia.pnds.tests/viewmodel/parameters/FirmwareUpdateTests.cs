using lanbenia.services.nanolib.service.iface;
using lanbenia.services.nanolib.service.impl;
using Nlc;

namespace lanbenia.pnds.tests.viewmodel.parameters;

// The firmware update job: UCFirmwareUpdateViewModel.UpdateFirmware hands the file to
// SystemDevice.UpdateFirmware (CommService, which needs WPF's dispatcher), which passes it with the
// view model's progress handler to the bus adapter; this runs that last step on the stand-in device.
[Collection("nanolib")]
public class FirmwareUpdateTests
{
    [Fact]
    public void AFirmwareFileIsTransferredWithRisingProgressAndTheDeviceStaysConnected()
    {
        IBusAdapter adapter = new ComProvider("off").ScanForAdapters().Single(a => a.AdapterType == BusType.USB);
        Assert.True(adapter.Connect());
        try
        {
            DeviceHandle handle = adapter.AddDevice(adapter.ScanBus((sender, info, devices, data) => new ResultVoid()).Single());
            adapter.ConnectDevice(handle);
            var stages = new List<(DataTransferInfo Info, int Data)>();

            adapter.UpdateFirmware(handle, new byte[1024], (sender, info, data) =>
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
}
