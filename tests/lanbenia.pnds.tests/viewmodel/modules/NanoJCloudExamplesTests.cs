using lanbenia.pnds.service.files;
using lanbenia.pnds.tests.files;

namespace lanbenia.pnds.tests.viewmodel.modules;

// The NanoJ editor's cloud examples: NanoJCloudExamplesDialogViewModel's Loaded command lists them
// through INanoJPrototypeService.LoadCloudExamples, its import command fetches the chosen one's
// archive through ImportCloudExample; both call ICloudAssetService. The prototype service needs the
// device services (WPF here), so the cloud service goes to the stubs/cloud server.
[Collection("cloud")]
public class NanoJCloudExamplesTests
{
    private readonly CloudFixture _cloud;

    public NanoJCloudExamplesTests(CloudFixture cloud)
    {
        _cloud = cloud;
    }

    [Fact]
    public async Task TheExamplesAreListedAndTheChosenOnesArchiveIsFetched()
    {
        _cloud.Write("datastore/nanojexamples.json", """[ { "id": "blink", "title": "Blink", "description": "Toggles an output" }, { "id": "count up", "title": "Count" } ]""");
        _cloud.Write("datastore/nanojexamples/count up/files", new byte[] { 0x50, 0x4B, 3, 4 });
        var service = new CloudAssetService(CloudFixture.DataStoreClient());

        var examples = await service.LoadNanoJExamplesList();
        Assert.Equal(new[] { "Blink", "Count" }, examples.Select(example => example.Title));
        await service.LoadNanoJExampleFiles(examples[1]);
        Assert.Equal(new byte[] { 0x50, 0x4B, 3, 4 }, examples[1].Files);
        await Assert.ThrowsAsync<HttpRequestException>(() => service.LoadNanoJExampleFiles(examples[0]));
    }
}
