/*
 * Builds small NanoJ programs with an ARM cross compiler from the system and checks the outcome.
 * It checks the .usr header and mapping table for both linker versions, error locations for a
 * broken program, and that identifiers starting with "map" are not taken as mappings. It also
 * checks that a user's own file survives a build. Each build runs in temporary folders and puts
 * the static tool paths back afterwards.
 */
using lanbenia.services.nanoj;
using lanbenia.services.nanoj.model;
using lanbenia.services.nanoj.model.enums;
using Version = lanbenia.services.nanoj.model.enums.Version;

namespace lanbenia.pnds.tests.nanoj;

/// <summary>
/// The tests change NanoJPaths' static tool paths, so the collection keeps them from running
/// alongside others that read those paths.
/// </summary>
[Collection("NanoJPaths statics")]
public class NanoJBuilderTests
{
    // Builds main.cpp, the default program with `user` replaced, with Debian's gcc-arm-none-eabi
    // standing in for the bundled toolchain, then hands the paths and the result to the checks.
    private static void Build(string user, Version version, Action<string, NanoJPaths, BuildResult> check)
    {
        string project = Directory.CreateTempSubdirectory().FullName;
        string toolchain = Directory.CreateTempSubdirectory().FullName;
        // The static paths are saved here and restored in finally, so a failed assertion does not
        // leave later tests pointing at the system tools.
        string gcc = NanoJPaths.LocalGccPath, objcopy = NanoJPaths.LocalObjCopyPath, readelf = NanoJPaths.LocalReadElfPath;
        try
        {
            NanoJPaths.LocalGccPath = "/usr/bin/arm-none-eabi-gcc";
            NanoJPaths.LocalObjCopyPath = "/usr/bin/arm-none-eabi-objcopy";
            NanoJPaths.LocalReadElfPath = "/usr/bin/arm-none-eabi-readelf";
            string main = Path.Combine(project, "main.cpp");
            // The default text must contain void user() with its braces on their own lines and LF
            // endings; otherwise nothing is replaced and the test's code is not inserted.
            File.WriteAllText(main, NanoJBuilder.GetDefaultProgramText().Replace("void user()\n{\n}", user));
            var builder = new NanoJBuilder();
            builder.Initialize(toolchain);
            var paths = new NanoJPaths(project, toolchain, main, "main V3.usr");

            check(main, paths, builder.Build(paths, new LinkerInformation { Version = version }, 0, []));
        }
        finally
        {
            NanoJPaths.LocalGccPath = gcc; NanoJPaths.LocalObjCopyPath = objcopy; NanoJPaths.LocalReadElfPath = readelf;
            Directory.Delete(project, true);
            Directory.Delete(toolchain, true);
        }
    }

    [Theory]
    [InlineData(Version.V3, 0x03)] // links the start code from wrapper.c
    [InlineData(Version.Legacy, 0x02)] // links the prebuilt wrapper.o
    public void ProgramWithMappingsBuildsIntoAUsrFile(Version version, byte deviceType)
    {
        Build("map U32 Position as input 0x6064:00\nmap S32 Target as output 0x607A:00\nvoid user()\n{\n    Out.Target = In.Position;\n}", version, (main, paths, result) =>
        {
            Assert.True(result.Status == BuildStatus.Success, string.Join(Environment.NewLine, result.Messages.Select(m => m.Message)));
            byte[] usr = File.ReadAllBytes(paths.UsrFilePath);
            // The file starts with the bytes of "NVMM" and holds the device type in byte 5: 3 for
            // V3, 2 for Legacy.
            Assert.Equal("NVMM"u8.ToArray(), usr[..4]);
            Assert.Equal(deviceType, usr[5]);
            // One input and one output mapping, their addresses packed as index, subindex, bit width.
            Assert.Equal(1, BitConverter.ToInt32(usr, 12));
            Assert.Equal(1, BitConverter.ToInt32(usr, 16));
            // Position at 0x6064:00, 32 bits wide, packs to 0x6064, 0x00, 0x20, giving 0x60640020;
            // Target at 0x607A:00 likewise gives 0x607A0020.
            Assert.Equal(0x60640020u, BitConverter.ToUInt32(usr, 32));
            Assert.Equal(0x607A0020u, BitConverter.ToUInt32(usr, 36));
            Assert.Contains("in;$60640020;", File.ReadAllText(paths.MappingTxtFilePath));
        });
    }

    [Fact]
    public void BrokenProgramReportsItsErrorWithFileAndLine()
    {
        Build("void user()\n{\n    undeclared = 1;\n}", Version.V3, (main, paths, result) =>
        {
            // FindIndex counts from zero and compiler lines from one, hence the + 1.
            int line = File.ReadAllLines(main).ToList().FindIndex(l => l.Contains("undeclared")) + 1;
            Assert.NotEqual(BuildStatus.Success, result.Status);
            var error = Assert.Single(result.Messages, m => m.Type == NanoJConsoleMessageType.ERROR && m.Location != null);
            // The error points into the copy of main.cpp stripped of its mapping lines, which keeps
            // main.cpp's line numbers; the NanoJ commands show it under the main file's name.
            Assert.Equal((paths.StrippedVmmCodeCppPath, line), (Path.GetFullPath(error.Location.FilePath), error.Location.Line));
            Assert.Contains("undeclared", error.Message);
            // A failed build leaves no .usr file.
            Assert.False(File.Exists(paths.UsrFilePath));
        });
    }

    [Fact]
    public void LineStartingWithAnIdentifierBeginningWithMapIsNoMapping()
    {
        // If "mapped = 5;" were taken as a mapping line and stripped, the build would fail;
        // success shows only real map statements are removed.
        Build("map S32 Target as output 0x607A:00\nvoid user()\n{\n    S32 mapped;\n    mapped = 5;\n    Out.Target = mapped;\n}", Version.V3, (main, paths, result) =>
            Assert.True(result.Status == BuildStatus.Success, string.Join(Environment.NewLine, result.Messages.Select(m => m.Message))));
    }

    [Fact]
    public void BuildKeepsTheUsersOwnTestTxt()
    {
        string project = Directory.CreateTempSubdirectory().FullName;
        try
        {
            string main = Path.Combine(project, "main.cpp"), own = Path.Combine(project, "test.txt");
            File.WriteAllText(main, NanoJBuilder.GetDefaultProgramText());
            File.WriteAllText(own, "notes");
            var builder = new NanoJBuilder();
            // Here the project folder also serves as the toolchain folder and the tool paths are
            // not replaced; only test.txt's text is checked, not the build result.
            builder.Initialize(project);

            builder.Build(new NanoJPaths(project, project, main, "main V3.usr"), new LinkerInformation { Version = Version.V3 }, 0, []);

            Assert.Equal("notes", File.ReadAllText(own));
        }
        finally
        {
            Directory.Delete(project, true);
        }
    }
}
