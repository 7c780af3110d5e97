using lanbenia.pnds.service.epim;
using lanbenia.pnds.tests.files;
using Microsoft.Extensions.Logging.Abstractions;

namespace lanbenia.pnds.tests.viewmodel.application;

/// <summary>
/// The guided start-up's device search, as its search step (DeviceSearchViewModelBase.SearchDevice)
/// and the autoscan (AutoscanViewModel, by the name the found device reports) call the EPIM device
/// query service: the variant is found by name or product number and classified from its attributes.
/// Its view models activate messaging and so load WPF; they are followed in the closing note.
/// </summary>
[Collection("cloud")]
public class GuidedStartupTests
{
    private readonly CloudFixture _cloud;

    public GuidedStartupTests(CloudFixture cloud)
    {
        _cloud = cloud;
    }

    [Fact]
    public async Task DeviceSearchFindsTheStandInDriveAndClassifiesItAsAController()
    {
        _cloud.Write("datastore/graphql/en/variants.json", """
            [ { "uniqueId": "v-1", "name": "Stand-in drive", "productNr": "SD-1" },
              { "uniqueId": "v-2", "name": "AS4118", "productNr": "AS4118L" } ]
            """);
        _cloud.Write("datastore/graphql/en/attributes.json", """
            [ { "uniqueId": "a-1", "parentUniqueId": "v-1", "name": "ProductType", "values": [ { "valueString": "" }, { "valueString": "Controller" } ] },
              { "uniqueId": "a-2", "parentUniqueId": "v-1", "name": "BusType", "values": [ { "valueString": "USB" } ] },
              { "uniqueId": "a-3", "parentUniqueId": "v-1", "name": "RatedCurrent", "values": [ { "valueString": "2.5" } ] },
              { "uniqueId": "a-4", "parentUniqueId": "v-2", "name": "ProductType", "values": [ { "valueString": "Motor" } ] },
              { "uniqueId": "a-5", "parentUniqueId": "v-2", "name": "MotorType", "values": [ { "valueString": "Stepper" } ] } ]
            """);
        var service = new EpimDeviceQueryService(new DataStoreService(CloudFixture.DataStoreClient()),
            new EpimAssetServiceClient(NullLogger<EpimAssetServiceClient>.Instance, CloudFixture.DataStoreClient()));

        var drive = Assert.Single(await service.SearchProductVariantsAsync(" SD-1 "));
        var motor = Assert.Single(await service.SearchProductVariantsAsync("AS4118"));
        var classes = await service.GetDeviceClassificationsAsync([drive, motor]);

        Assert.Equal("Stand-in drive", drive.Name);
        Assert.Equal(("Controller", "USB", "UNKNOWN"), (classes["v-1"].ProductType, classes["v-1"].BusType, classes["v-1"].MotorType));
        Assert.Equal(("Motor", "Stepper"), (classes["v-2"].ProductType, classes["v-2"].MotorType));
        Assert.Equal("Controller", (await service.GetDeviceClassificationAsync("Stand-in drive")).ProductType);
        Assert.Empty((await service.GetDeviceClassificationAsync("Unknown drive")).ProductType);
        Assert.Empty(await service.SearchProductVariantsAsync("  "));
    }
}
