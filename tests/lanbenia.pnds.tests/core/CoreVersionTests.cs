/*
 * Checks that ReduceVersion cuts a pre-release version down to its release prefix, keeps a plain
 * release unchanged and gives null for null.
 */
using lanbenia.pnds.core;

namespace lanbenia.pnds.tests.core;

public class CoreVersionTests
{
    [Theory]
    [InlineData("3.2.0-beta20-3e9fad02fe-1f007a7a07-20250201", "3.2.0")]
    [InlineData("3.1.4", "3.1.4")]
    [InlineData(null, null)]
    public void ReduceVersionKeepsTheReleasePrefixForTheProjectVersionCheck(string? version, string? expected)
    {
        Assert.Equal(expected, version.ReduceVersion());
    }
}
