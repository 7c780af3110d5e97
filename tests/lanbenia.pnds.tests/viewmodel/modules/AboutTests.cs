using lanbenia.pnds.model.project.about;
using lanbenia.pnds.service.about;
using lanbenia.pnds.service.files;
using lanbenia.pnds.tests.files;

namespace lanbenia.pnds.tests.viewmodel.modules;

// The About window: AboutViewModel lists IApplicationInformationService.LoadComponents and shows
// the release notes of LoadReleaseInfos (the cloud's releases). The view model activates messaging
// (WPF here), so the service is asked, with the cloud service on the stubs/cloud server.
[Collection("cloud")]
public class AboutTests
{
    private readonly CloudFixture _cloud;

    public AboutTests(CloudFixture cloud)
    {
        _cloud = cloud;
    }

    [Fact]
    public async Task TheOutsideComponentsAreListedWithTheirUsersAndTheReleasesComeFromTheCloud()
    {
        _cloud.Write("datastore/releases.json", """[ { "version": "2.1.0" }, { "version": "2.0.0" } ]""");
        var service = new ApplicationInformationService(new CloudAssetService(CloudFixture.DataStoreClient()));

        List<ApplicationComponentInformation> components = service.LoadComponents();
        ApplicationComponentInformation toolkit = Assert.Single(components, c => c.PackageName == "CommunityToolkit.Mvvm");
        Assert.Contains("lanbenia.pnds.service", toolkit.UsedInProjects!.Split(", "));
        Assert.DoesNotContain(components, c => c.PackageName!.StartsWith("lanbenia") || c.PackageName!.StartsWith("System") || c.PackageName == "WindowsBase");

        Assert.Equal(new[] { "2.1.0", "2.0.0" }, (await service.LoadReleaseInfos()).Select(release => release.Version));
    }
}
