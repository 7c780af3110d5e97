/*
 * Tests FirmwareReleaseList: releases sorted newest first by version, the latest and default
 * flags, the condensed list built from those two, and how IsSameRelease matches version texts.
 */
using lanbenia.pnds.service.files.objects;
using lanbenia.pnds.viewmodel.parameters.complex.firmware;

namespace lanbenia.pnds.tests.viewmodel.parameters;

// The firmware update job offers the releases of the asset service: the newest and the configured
// default one, the others on request.
public class FirmwareReleaseListTests
{
    private static AssetInformation Asset(string release) => new() { Release = release };

    [Fact]
    public void TheNewestAndTheDefaultReleaseFormTheCondensedList()
    {
        // The default text has a FIR-v prefix and no -prod tag, yet it still marks
        // 1.7.3-25.03.01-prod as the default.
        var list = new FirmwareReleaseList(
            [Asset("1.7.3-25.03.01-prod"), Asset("1.8.0-25.06.01-prod"), Asset("1.6.0-24.11.01-prod")],
            "FIR-v1.7.3-25.03.01");

        Assert.Equal(["1.8.0-25.06.01-prod", "1.7.3-25.03.01-prod", "1.6.0-24.11.01-prod"],
            list.AllReleases.Select(r => r.FirmwareVersion));
        Assert.True(list.AllReleases[0].IsLatest);
        Assert.True(list.AllReleases[1].IsDefault);
        // 1.6.0 is neither the newest nor the default, so it is left out and HasHiddenReleases is
        // set.
        Assert.Equal(["1.8.0-25.06.01-prod", "1.7.3-25.03.01-prod"], list.CondensedReleases.Select(r => r.FirmwareVersion));
        Assert.True(list.HasHiddenReleases);
    }

    [Fact]
    public void ATenthMinorVersionIsNewerThanANinth()
    {
        // As text, 1.9.0 would sort above 1.10.0; the order shows that version parts are compared
        // as numbers.
        var list = new FirmwareReleaseList([Asset("1.9.0-25.03.01-prod"), Asset("1.10.0-25.06.01-prod")], null);

        Assert.Equal(["1.10.0-25.06.01-prod", "1.9.0-25.03.01-prod"], list.AllReleases.Select(r => r.FirmwareVersion));
        Assert.True(list.AllReleases[0].IsLatest);
    }

    [Theory]
    [InlineData("FIR-v1.7.3-25.03.01-prod", "v1.7.3-25.03.01", true)]
    [InlineData("1.7.3-25.03.01-prod", "1.7.3-25.03.01-prod_extra", true)]
    [InlineData("1.7.3-25.03.01-prod", "1.7.3-25.03.01-test", false)]
    [InlineData("1.7.3-25.03.01", "1.7.3-25.03.02", false)]
    [InlineData("", "", false)]
    public void ReleasesMatchWhenOnlyTheBuildTagIsShortened(string version, string other, bool same)
    {
        // A prefix with a missing tag, or text after the tag, still matches; another tag, another
        // date or two empty texts do not.
        Assert.Equal(same, FirmwareReleaseList.IsSameRelease(version, other));
    }
}
