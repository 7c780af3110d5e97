using lanbenia.services.nanoj;

namespace lanbenia.pnds.tests.nanoj;

public class NanoJPathsTests
{
    [Fact]
    public void AProjectRootThatDoesNotExistIsRefused()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        try
        {
            _ = new NanoJPaths(root, root, "main.cpp", "x.usr");
            Assert.Throws<ArgumentException>(() => new NanoJPaths(Path.Combine(root, "missing"), root, "main.cpp", "x.usr"));
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
