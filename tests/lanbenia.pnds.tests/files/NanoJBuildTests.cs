using lanbenia.services.nanoj;
using lanbenia.services.nanoj.model;
using lanbenia.services.nanoj.model.enums;
using Version = lanbenia.services.nanoj.model.enums.Version;

namespace lanbenia.pnds.tests.files;

[Collection("NanoJPaths statics")]
public class NanoJBuildTests
{
    [Fact]
    public void BrokenProgramReportsItsErrorWithFileAndLine()
    {
        string project = Directory.CreateTempSubdirectory().FullName;
        string toolchain = Directory.CreateTempSubdirectory().FullName;
        string gcc = NanoJPaths.LocalGccPath, objcopy = NanoJPaths.LocalObjCopyPath, readelf = NanoJPaths.LocalReadElfPath;
        try
        {
            NanoJPaths.LocalGccPath = "/usr/bin/arm-none-eabi-gcc";
            NanoJPaths.LocalObjCopyPath = "/usr/bin/arm-none-eabi-objcopy";
            NanoJPaths.LocalReadElfPath = "/usr/bin/arm-none-eabi-readelf";
            string main = Path.Combine(project, "main.cpp");
            File.WriteAllText(main, NanoJBuilder.GetDefaultProgramText().Replace("void user()\n{\n}", "void user()\n{\n    undeclared = 1;\n}"));
            int line = File.ReadAllLines(main).ToList().FindIndex(l => l.Contains("undeclared")) + 1;
            var builder = new NanoJBuilder();
            builder.Initialize(toolchain);
            var paths = new NanoJPaths(project, toolchain, main, "main V3.usr");

            BuildResult result = builder.Build(paths, new LinkerInformation { Version = Version.V3 }, 0, []);

            Assert.NotEqual(BuildStatus.Success, result.Status);
            var error = Assert.Single(result.Messages, m => m.Type == NanoJConsoleMessageType.ERROR && m.Location != null);
            // The error points into the copy of main.cpp stripped of its mapping lines, which keeps
            // main.cpp's line numbers; the NanoJ commands show it under the main file's name.
            Assert.Equal((paths.StrippedVmmCodeCppPath, line), (Path.GetFullPath(error.Location.FilePath), error.Location.Line));
            Assert.Contains("undeclared", error.Message);
            Assert.False(File.Exists(paths.UsrFilePath));
        }
        finally
        {
            NanoJPaths.LocalGccPath = gcc; NanoJPaths.LocalObjCopyPath = objcopy; NanoJPaths.LocalReadElfPath = readelf;
            Directory.Delete(project, true);
            Directory.Delete(toolchain, true);
        }
    }
}
