/*
 * Checks that NewsViewModel and ReleaseInformationViewModel, built on a CloudAssetService that
 * reads files written into the cloud fixture, show only the active news item whose time window
 * contains now, and the highest release version.
 */
using System.Text.Json;
using lanbenia.pnds.service.files;
using lanbenia.pnds.tests.files;
using lanbenia.pnds.viewmodel.files.project;

namespace lanbenia.pnds.tests.viewmodel.application;

/// <summary>
/// The start-up assistant's news and update sections, as the start makes them (each loads through
/// the cloud asset service when it is made); the assistant itself activates messaging.
/// </summary>
[Collection("cloud")]
public class StartUpAssistantTests
{
    private readonly CloudFixture _cloud;

    public StartUpAssistantTests(CloudFixture cloud)
    {
        _cloud = cloud;
    }

    [Fact]
    public async Task TheAssistantShowsTheNewsRunningNowAndTheNewestRelease()
    {
        var now = DateTime.Now;
        // Only "Current" is both active and inside its start and end dates.
        _cloud.Write("datastore/news.json", JsonSerializer.Serialize(new[]
        {
            new { caption = "Current", active = true, start = now.AddDays(-1), end = now.AddDays(1) },
            new { caption = "Switched off", active = false, start = now.AddDays(-1), end = now.AddDays(1) },
            new { caption = "Over", active = true, start = now.AddDays(-9), end = now.AddDays(-1) },
        }));
        // The newest version sits in the middle of the list, so the pick goes by version, not by
        // position.
        _cloud.Write("datastore/releases.json", """[ { "version": "0.0.1" }, { "version": "99.0.0" }, { "version": "98.0.0" } ]""");
        var service = new CloudAssetService(CloudFixture.DataStoreClient());

        var news = new NewsViewModel(service);
        var updates = new ReleaseInformationViewModel(service);
        // Loading starts in the constructors. The loop polls every 100 ms for at most 100 rounds,
        // about ten seconds, before the asserts run.
        for (int i = 0; i < 100 && (news.IsLoading || updates.IsLoading); i++)
            await Task.Delay(100);

        Assert.Equal("Current", Assert.Single(news.NewsItems).Caption);
        Assert.False(news.IsEmpty);
        Assert.Equal("99.0.0", updates.ReleaseInformation?.Version);
        Assert.False(updates.IsEmpty);
    }
}
