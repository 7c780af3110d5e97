using lanbenia.pnds.model.od;
using lanbenia.pnds.tests.nanolib;
using lanbenia.services.nanoj;
using lanbenia.services.nanoj.model;
using lanbenia.services.nanoj.model.enums;
using lanbenia.services.nanolib.service.iface;
using Nlc;
using Version = lanbenia.services.nanoj.model.enums.Version;

namespace lanbenia.pnds.tests.files;

// The NanoJ device job: the program NanoJBuilder builds is uploaded to the stand-in device, then
// started and stopped with the object writes and status reads of NanoJDeviceCommandsService
// (whose device class, CommService's, needs WPF's dispatcher and cannot run here).
[Collection("nanolib")]
public class NanoJDeviceTests
{
    [Fact]
    public void BuiltProgramUploadsToTheDeviceAndStartsAndStops()
    {
        string project = Directory.CreateTempSubdirectory().FullName;
        string toolchain = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // Debian's gcc-arm-none-eabi, where the builder looks for the bundled toolchain.
            Directory.CreateDirectory(Path.Combine(toolchain, NanoJPaths.LocalToolchainBinFolder));
            foreach (string tool in new[] { "gcc", "objcopy", "readelf" })
            {
                File.CreateSymbolicLink(Path.Combine(toolchain, NanoJPaths.LocalToolchainBinFolder, "arm-none-eabi-" + tool), "/usr/bin/arm-none-eabi-" + tool);
            }

            string main = Path.Combine(project, "main.cpp");
            File.WriteAllText(main, NanoJBuilder.GetDefaultProgramText());
            var builder = new NanoJBuilder();
            builder.Initialize(toolchain);
            var paths = new NanoJPaths(project, toolchain, main, "main V3.usr");
            Assert.Equal(BuildStatus.Success, builder.Build(paths, new LinkerInformation { Version = Version.V3 }, 0, []).Status);
            byte[] program = File.ReadAllBytes(paths.UsrFilePath);

            BusAdapterTests.WithConnectedDevice(BusType.MODBUS_RTU, (adapter, handle) =>
            {
                var reported = new List<DataTransferInfo>();
                adapter.UploadNanoJ(handle, program, (sender, info, data) =>
                {
                    reported.Add(info);
                    return new ResultVoid();
                });
                Assert.Contains(DataTransferInfo.Progress, reported);

                // RunNanoJProgram: control 1, then the status shows running (bit 0) and no error (bit 2).
                adapter.WriteObject(handle, OdAddress.NanoJControl_x2300_x00.Index, OdAddress.NanoJControl_x2300_x00.SubIndex, 1, 32);
                Assert.Equal(1, adapter.ReadObject(handle, OdAddress.NanoJStatus_x2301_x00.Index, OdAddress.NanoJStatus_x2301_x00.SubIndex) & 0x5);
                // StopNanoJProgram: control 0, then the running bit clears.
                adapter.WriteObject(handle, OdAddress.NanoJControl_x2300_x00.Index, OdAddress.NanoJControl_x2300_x00.SubIndex, 0, 32);
                Assert.Equal(0, adapter.ReadObject(handle, OdAddress.NanoJStatus_x2301_x00.Index, OdAddress.NanoJStatus_x2301_x00.SubIndex) & 0x1);
            });
        }
        finally
        {
            Directory.Delete(project, true);
            Directory.Delete(toolchain, true);
        }
    }
}
