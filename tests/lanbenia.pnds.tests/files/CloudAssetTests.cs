/*
 * Writes datastore files through the shared cloud fixture, then checks that CloudAssetService
 * reads from them the release list, a product variant, a firmware asset with its object
 * dictionary, and a ping.
 */
using System.Xml.Serialization;
using lanbenia.pnds.model.files;
using lanbenia.pnds.service.files;
using lanbenia.techbase.filesystem;

namespace lanbenia.pnds.tests.files;

[Collection("cloud")]
public class CloudAssetTests
{
    private readonly CloudFixture _cloud;

    public CloudAssetTests(CloudFixture cloud)
    {
        _cloud = cloud;
    }

    [Fact]
    public async Task FirmwareReleasesAndTheirObjectDictionaryComeFromTheDatastore()
    {
        // Both variants have the same product name, but only the second has a default firmware, so
        // the firmware assertion below passes only if the variant lookup returns the second entry.
        _cloud.Write("datastore/products.json", """
            { "productGroups": [ { "variants": [ { "productName": "PD4-C5918", "generation": "3" },
                                                 { "productName": "PD4-C5918", "defaultFirmware": "2.0" } ] } ] }
            """);
        const string v2 = """{ "release": "2.0", "firmware": "AQID", "objectDictionary": { "entry": [ { "index": "6040", "name": "Controlword" } ] } }""";
        _cloud.Write("datastore/products/PD4-C5918/assets.json", $$"""[ { "release": "1.0", "firmware": "AA==" }, {{v2}} ]""");
        _cloud.Write("datastore/products/PD4-C5918/assets/2.0.json", v2);
        var service = new CloudAssetService(CloudFixture.DataStoreClient());

        var releases = await service.LoadAssets("PD4-C5918");
        // The leading space and lower case make the test depend on the variant lookup matching the
        // product name regardless of both.
        var variant = await service.LoadProductVariant(" pd4-c5918");
        var asset = await service.LoadAsset("PD4-C5918", variant.DefaultFirmware);

        Assert.Equal(new[] { "1.0", "2.0" }, releases.Keys.Select(r => r.Version));
        Assert.Equal(new byte[] { 1, 2, 3 }, asset.Firmware);
        // The object dictionary loaded from the cloud is saved as the XML file the program reads.
        string xml = XmlFunctions.SaveToString(asset.ObjectDictionary);
        var read = (ObjectDictionaryFile)new XmlSerializer(typeof(ObjectDictionaryFile)).Deserialize(new StringReader(xml))!;
        Assert.Equal("Controlword", Assert.Single(read.Entry).Name);
        // No file exists under the assets folder for release 9.9, so loading that release must
        // give null rather than fail.
        Assert.Null(await service.LoadAsset("PD4-C5918", "9.9"));
        Assert.True(await service.Ping());
    }
}
