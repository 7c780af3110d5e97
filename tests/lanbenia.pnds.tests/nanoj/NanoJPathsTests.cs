using lanbenia.services.nanoj;

namespace lanbenia.pnds.tests.nanoj;

// Shares the static Local* paths with NanoJBuilderTests, so the two do not run side by side.
[Collection("NanoJPaths statics")]
public class NanoJPathsTests
{
    [Fact]
    public void BuildFilesLieUnderTheProjectRootAndToolsUnderTheToolchainRoot()
    {
        string project = Directory.CreateTempSubdirectory().FullName;
        string toolchain = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var paths = new NanoJPaths(project, toolchain, Path.Combine(project, "main.cpp"), "main V3.usr");

            Assert.Equal(Path.Combine(project, "gen"), paths.GenPath);
            Assert.Equal(Path.Combine(project, "gen", "mapping.h"), paths.MappingHFilePath);
            Assert.Equal(Path.Combine(project, "gen", "mappings", "vmmcode.cpp"), paths.StrippedVmmCodeCppPath);
            Assert.Equal(Path.Combine(project, "bin", "vmmcode.elf"), paths.VmmCodeElfPath);
            Assert.Equal(Path.Combine(project, "bin", "main V3.usr"), paths.UsrFilePath);
            Assert.StartsWith(Path.Combine(toolchain, "toolchain", "bin", "arm-none-eabi-gcc"), paths.GccPath);
            // A root that does not exist is refused.
            Assert.Throws<ArgumentException>(() => new NanoJPaths(Path.Combine(project, "missing"), toolchain, "main.cpp", "x.usr"));
        }
        finally
        {
            Directory.Delete(project, true);
            Directory.Delete(toolchain, true);
        }
    }
}
