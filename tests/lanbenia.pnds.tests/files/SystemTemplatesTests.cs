using System.IO.Compression;
using System.Text;
using System.Text.Json;
using lanbenia.pnds.core;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.epim;
using lanbenia.pnds.service.files;
using Microsoft.Extensions.Logging.Abstractions;

namespace lanbenia.pnds.tests.files;

/// <summary>
/// The collection shares one CloudFixture, so files one test writes stay on the server for the
/// next; each test writes again the paths it reads.
/// </summary>
[Collection("cloud")]
public class SystemTemplatesTests
{
    private readonly CloudFixture _cloud;

    public SystemTemplatesTests(CloudFixture cloud)
    {
        _cloud = cloud;
    }

    /// <summary>
    /// The control ID is passed in so a test can aim an override at this control or check that the
    /// ID survives an import.
    /// </summary>
    private static SystemDataItem BuildSystem(Guid controlId) => new()
    {
        ID = Guid.NewGuid(),
        Name = "Axis 1",
        Modules =
        {
            new ModuleDataItem
            {
                ID = Guid.NewGuid(), Name = "Drive",
                PropertiesGroups =
                {
                    new PropertiesGroupDataItem
                    {
                        ID = Guid.NewGuid(), Name = "Limits",
                        ParameterControls =
                        {
                            new ModuleEntryDataItem
                            {
                                ID = controlId, Name = "Max current", Type = ModuleEntryType.TextBox,
                                DataEntries = { new ObjectDictionaryDataItem<ushort> { Index = 0x2031, Value = 1, ValueType = ObjectEntryDataType.U16 } }
                            }
                        }
                    }
                }
            }
        }
    };

    /// <summary>
    /// A system template package as exported: the project's JSON gzip-compressed in OriginalData,
    /// one system assignment, and the control overrides.
    /// </summary>
    private static SystemTemplateExportDocument Export(SystemDataItem system, string title, params ControlOverrideExport[] overrides)
    {
        var project = new ProjectDataItem { ID = Guid.NewGuid(), Name = "Project", Systems = { system } };
        var compressed = new MemoryStream();
        // The GZipStream must be disposed before ToArray below; otherwise its last compressed
        // block is not yet in the memory stream and the data cannot be unpacked.
        using (var gzip = new GZipStream(compressed, CompressionMode.Compress))
        {
            gzip.Write(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(project)));
        }

        return new SystemTemplateExportDocument
        {
            FormatVersion = "2.1", Title = title,
            OriginalData = new OriginalDataExport { Compression = "GZip", Data = Convert.ToBase64String(compressed.ToArray()) },
            SystemAssignments = { new SystemAssignmentExport { SystemID = system.ID.ToString(), IncludePatterns = { "PD4" }, ExcludePatterns = { "PD4-E" } } },
            ControlOverrides = overrides.ToList()
        };
    }

    /// <summary>
    /// The cloud client is built on the fixture's data store client, so catalog requests reach the
    /// local server.
    /// </summary>
    private static SystemTemplatesService CreateService() =>
        new(new SystemTemplatesCloudClient(NullLogger<SystemTemplatesCloudClient>.Instance, CloudFixture.DataStoreClient()));

    private static void ClearTemplatesFolder()
    {
        // The templates folder is shared by all tests, so it is emptied first to keep earlier
        // files out of the listed names.
        if (Directory.Exists(AppConfig.Paths.SystemTemplatesFolder)) Directory.Delete(AppConfig.Paths.SystemTemplatesFolder, true);
        Directory.CreateDirectory(AppConfig.Paths.SystemTemplatesFolder);
    }

    [Fact]
    public void ExportedTemplateImportsBackAsTheSameSystemForMatchingProducts()
    {
        ClearTemplatesFolder();
        var controlId = Guid.NewGuid();
        var system = BuildSystem(controlId);
        File.WriteAllText(Path.Combine(AppConfig.Paths.SystemTemplatesFolder, "axis.json"),
            JsonSerializer.Serialize(Export(system, "Axis template", new ControlOverrideExport { ControlID = controlId.ToString(), Attribute = "RatedCurrent" })));

        var service = CreateService();

        // The built-in Blank template is listed first for each product code; the exported one
        // follows only where the assignment patterns match.
        Assert.Equal(new[] { "Blank", "Axis template" }, service.GetTemplatesForProductCode("PD4-C5918").Select(t => t.Name));
        Assert.Equal(new[] { "Blank" }, service.GetTemplatesForProductCode("PD4-E601").Select(t => t.Name));
        // Templates are addressed by file name without .json; the Base64 content holds the JSON of
        // the assigned system alone, not the project around it.
        var imported = JsonSerializer.Deserialize<SystemDataItem>(Convert.FromBase64String(service.GetTemplateFileBase64("axis")))!;
        Assert.Equal(system.ID, imported.ID);
        Assert.Equal(controlId, imported.Modules[0].PropertiesGroups[0].ParameterControls[0].ID);
        // Comparing the serialized forms checks that the whole tree came back, not just the two
        // IDs above.
        Assert.Equal(JsonSerializer.Serialize(system), JsonSerializer.Serialize(imported));
        Assert.Equal("RatedCurrent", Assert.Single(service.GetControlOverrides("axis")).Attribute);
        // Blank has no file behind it, so asking for its content throws.
        Assert.Throws<TemplateNotFoundException>(() => service.GetTemplateFileBase64(SystemTemplatesService.BlankTemplateId));
    }

    [Fact]
    public async Task CloudTemplatesForThisVersionReplaceTheLocalOnes()
    {
        ClearTemplatesFolder();
        var system = BuildSystem(Guid.NewGuid());
        File.WriteAllText(Path.Combine(AppConfig.Paths.SystemTemplatesFolder, "local.json"), JsonSerializer.Serialize(Export(system, "Local")));
        string Entries(params object[] entries) => JsonSerializer.Serialize(entries);
        // A cloud catalog is a JSON array of identifier, name and template entries, one file per
        // version under pnds/systemtemplates.
        _cloud.Write("pnds/systemtemplates/1.0.0.json", Entries(new { Identifier = "every-version", Name = "Generic", Template = Export(system, "") }));
        _cloud.Write($"pnds/systemtemplates/{AppConfig.Version4Digit}.json", Entries(
            new { Identifier = "this-version", Name = "Cloud", Template = Export(system, "Cloud axis") },
            new { Identifier = "", Name = "No identifier", Template = Export(system, "Skipped") }));
        _cloud.Write("pnds/systemtemplates/0.0.1.json", Entries(new { Identifier = "other-version", Name = "Other", Template = Export(system, "Other") }));
        var service = CreateService();

        // After the refresh, entries from 1.0.0.json and from the running version's file are
        // listed, the entry with an empty identifier is skipped, 0.0.1.json adds nothing and the
        // local template drops out of the list.
        Assert.True(await service.RefreshFromCloudAsync());

        // An empty document title falls back to the catalog name.
        Assert.Equal(new[] { "Blank", "Generic", "Cloud axis" }, service.GetTemplatesForProductCode("PD4-C").Select(t => t.Name));
        // The template the user picked before the refresh can still be read.
        Assert.NotEmpty(service.GetTemplateFileBase64("local"));
    }

    [Fact]
    public async Task OverrideTakesTheDatastoreAttributeThroughItsExpressionAndReportsAMissingOne()
    {
        // Variants and attributes are served per language, here German; an attribute belongs to a
        // variant through its parentUniqueId.
        _cloud.Write("datastore/graphql/de/variants.json", """
            [ { "uniqueId": "v-1", "name": "PD4-C5918", "productNr": "PD4-C5918" },
              { "uniqueId": "v-2", "name": "Other", "productNr": "X-1" } ]
            """);
        _cloud.Write("datastore/graphql/de/attributes.json", """
            [ { "uniqueId": "a-1", "parentUniqueId": "v-1", "name": "RatedCurrent", "datatype": "NUMBER", "values": [ { "valueString": "2.5 A" } ] },
              { "uniqueId": "a-2", "parentUniqueId": "v-2", "name": "RatedCurrent", "datatype": "NUMBER", "values": [ { "valueString": "9" } ] } ]
            """);
        Guid currentId = Guid.NewGuid(), missingId = Guid.NewGuid();
        var system = BuildSystem(currentId);
        var controls = system.Modules[0].PropertiesGroups[0].ParameterControls;
        controls.Add(new ModuleEntryDataItem { ID = missingId, Name = "Brake", DataEntries = { new ObjectDictionaryDataItem<ushort> { Value = 1 } } });
        var service = new SystemTemplateOverrideService(new DataStoreService(CloudFixture.DataStoreClient()));

        var result = await service.ApplyOverridesAsync(system, new List<ControlOverrideExport>
        {
            new() { ControlID = currentId.ToString(), Attribute = "RatedCurrent", TargetType = "Controller", SameAttributeForMotorAndController = true,
                    MotorAdditionalParsing = true, MotorMathExpression = "# * 1000", DefaultValue = "1" },
            new() { ControlID = missingId.ToString(), Attribute = "BrakeVoltage", TargetType = "Controller", SameAttributeForMotorAndController = true, DefaultValue = "24" },
        }, "PD4-C5918", null);

        // Variant v-1 matches the product number, so its attribute "2.5 A" is read as 2.5 and run
        // through "# * 1000": 2.5 × 1000 = 2500; v-2's value 9 is not used.
        Assert.Equal((ushort)2500, ((ObjectDictionaryDataItem<ushort>)controls[0].DataEntries[0]).Value);
        // No BrakeVoltage attribute exists, so the control gets its DefaultValue 24 and the
        // override is reported as a fallback.
        Assert.Equal((ushort)24, ((ObjectDictionaryDataItem<ushort>)controls[1].DataEntries[0]).Value);
        var fallback = Assert.Single(result.Fallbacks);
        Assert.Equal((missingId, OverrideFallbackReason.AttributeNotFound), (fallback.ControlId, fallback.Reason));
    }

    [Fact]
    public async Task VariantImageComesFromTheFirstPublishedPreview()
    {
        // The lookup is answered from the English files, although the call below passes "de" and a
        // product number wrapped in spaces.
        _cloud.Write("datastore/graphql/en/variants.json", """
            [ { "uniqueId": "v-1", "productNr": "PD4-C5918", "parentUniqueId": "p-1",
                "imageAssignments": [ { "objects": [ { "uniqueId": "e-1", "objectType": "image" } ] } ] } ]
            """);
        _cloud.Write("datastore/graphql/en/products.json", """[ { "uniqueId": "p-1" } ]""");
        // The element's preview path preview/versions/c1/t1/a/b/pd4.png is served only at
        // preview/c1/t1/pd4.png, without the versions segment and the two folders before the file
        // name.
        _cloud.Write("datastore/graphql/en/elements.json", """[ { "uniqueId": "e-1", "phyPreviewFile": "preview/versions/c1/t1/a/b/pd4.png" } ]""");
        byte[] png = [0x89, 0x50, 0x4E, 0x47, 1, 2, 3];
        // Only the short form of the versioned preview path is published.
        _cloud.Write("preview/c1/t1/pd4.png", png);
        var client = new EpimAssetServiceClient(NullLogger<EpimAssetServiceClient>.Instance, CloudFixture.DataStoreClient());

        Assert.Equal(png, await client.GetVariantImageAsync(" PD4-C5918 ", "de"));
        // An unknown product number gives null rather than an exception.
        Assert.Null(await client.GetVariantImageAsync("unknown"));
    }

    [Fact]
    public async Task OverrideSetsABitToItsFalseLabelThatContainsTheTrueLabel()
    {
        _cloud.Write("datastore/graphql/de/variants.json", """[ { "uniqueId": "v-1", "name": "PD4-C5918", "productNr": "PD4-C5918" } ]""");
        _cloud.Write("datastore/graphql/de/attributes.json", """
            [ { "uniqueId": "a-1", "parentUniqueId": "v-1", "name": "BrakeMode", "datatype": "STRING", "values": [ { "valueString": "Inactive" } ] } ]
            """);
        var controlId = Guid.NewGuid();
        var system = BuildSystem(Guid.NewGuid());
        // The value "Inactive" also contains the true label "active", so the expected 0 shows it
        // is taken as the false label "inactive", despite the different case.
        var bit = new ObjectDictionaryBitDataItem { Value = 1, TrueBitLabel = "active", FalseBitLabel = "inactive" };
        system.Modules[0].PropertiesGroups[0].ParameterControls.Add(new ModuleEntryDataItem { ID = controlId, Name = "Brake", DataEntries = { bit } });
        var service = new SystemTemplateOverrideService(new DataStoreService(CloudFixture.DataStoreClient()));

        await service.ApplyOverridesAsync(system, new List<ControlOverrideExport>
        {
            new() { ControlID = controlId.ToString(), Attribute = "BrakeMode", TargetType = "Controller", SameAttributeForMotorAndController = true, DefaultValue = "1" },
        }, "PD4-C5918", null);

        Assert.Equal(0, bit.Value);
    }
}
