/*
 * Checks that a project tree written with System.Text.Json and read back loses nothing. The tree
 * holds an item of each of several kinds a saved project uses, and derived items kept in
 * base-typed lists come back as their own classes through the "$type" tags in the JSON.
 */
using System.Text.Json;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.enums.sorting;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.model.persistance.tree.communication;
using lanbenia.pnds.model.persistance.tree.complex;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.services.nanolib.enums;

namespace lanbenia.pnds.tests.model;

public class ProjectDataItemTests
{
    /// <summary>
    /// A project tree as the service saves it: project, system, module group, module, properties
    /// group and module entries of several kinds, each with data entries of several kinds.
    /// </summary>
    private static ProjectDataItem BuildProject()
    {
        // The list entry carries a ComboBox pair among plain pairs, so the read-back can show that
        // a derived item inside ListItems keeps its class.
        var list = new ObjectDictionaryListDataItem
        {
            ID = Guid.NewGuid(), Name = "Mode", Index = 0x6060, SubIndex = 0, Value = 1, TemplateValue = 1,
            ValueType = ObjectEntryDataType.I8, Access = ObjectAccess.ReadWrite, DataEntryType = DataEntryType.ObjectDictionary,
            ArrangementMethod = ArrangementMethods.Numeric, SortingMethod = SortingMethods.Descending,
            ListItems = new List<KeyValuePairDataItem>
            {
                new() { Key = "1", Value = "Profile position" },
                new ComboBoxPropertyKeyValuePairDataItem { Key = "3", Value = "Velocity", PropertyType = "combo", PropertyValue = new() { "a", "b" } }
            }
        };
        // DataEntries mixes a ushort object entry, a string entry, a blob and the list entry; the
        // read-back checks them in this order.
        var entry = new ModuleEntryDataItem
        {
            ID = Guid.NewGuid(), Name = "Controlword", Type = ModuleEntryType.TextBox, OdFormat = "HEX",
            Accessibility = UserRoles.Engineer, Editability = UserRoles.Mechanic,
            Properties = { new CheckBoxPropertyKeyValuePairDataItem { Key = "AutoRefresh", Value = "True", IsSwitch = true } },
            DataEntries =
            {
                new ObjectDictionaryDataItem<ushort> { Name = "6040", Index = 0x6040, Value = 0x0F, ValueType = ObjectEntryDataType.U16, IsSafeValue = true },
                new DataEntryItem<string> { Name = "Text", Value = "hello", Unit = Unit.Qc },
                new BlobDataEntryDataItem { Name = "Blob", Value = new byte[] { 1, 2, 3 } },
                list
            }
        };
        // CAN and Modbus settings sit in CommunicationControls; their DeviceId and Parity are
        // checked after the read to show the subclass fields survived.
        var can = new CanSettingsModuleEntryDataItem { Name = "CAN", DeviceId = 5, CanBusBaudrate = CanBusBaudrate.Baudrate_500K };
        var modbus = new ModbusRtuSettingsModuleEntryDataItem { Name = "Modbus", DeviceId = 7, Parity = ModbusRtuParity.Odd };
        // The script nests a command inside a group inside a button definition, so a tagged item
        // is checked below the top-level lists as well.
        var script = new ScriptingDataItem
        {
            Name = "Script", Type = ModuleEntryType.Scripting,
            ButtonDefinitions =
            {
                new ScriptingButtonDefinition
                {
                    ScriptName = "Run",
                    ScriptCode = { new ScriptingCommand { OrderNo = 1, CommandType = ScriptingCommandType.WriteOd, Format = ScriptingFormat.Hex, Arguments = { "0x6040:00", "15" } } },
                    ScriptGroups = { new ScriptingGroup { OrderNo = 2, Elements = { new ScriptingCommand { OrderNo = 1, CommandType = ScriptingCommandType.Sleep, Arguments = { "100" } } } } }
                }
            }
        };
        var group = new PropertiesGroupDataItem
        {
            Name = "Parameters", IsExpanded = false,
            ParameterControls = { entry },
            CommunicationControls = { can, modbus },
            ComplexControls = { script, new NanoJComplexParameterDataItem { Name = "NanoJ", SelectedNanoJSettingsID = 2, NanoJSettingsData = new BlobDataEntryDataItem { Value = new byte[] { 9 } } } }
        };
        return new ProjectDataItem
        {
            ID = Guid.NewGuid(), Name = "Project", PnDVersion = "1.0", FieldbusDefinition = "CANopen",
            ProjectSettings = new ProjectSettings { ProjectUserRole = UserRoles.Engineer },
            CommunicationsSettings = new DeviceDescriptorDataItem { Name = "Bus", Properties = new() { new KeyValuePairDataItem { Key = "Port", Value = "can0" } } },
            Systems =
            {
                new SystemDataItem
                {
                    // The system also carries a raw byte array, which System.Text.Json writes as
                    // Base64 text.
                    Name = "Drive", ObjectDictionary = new byte[] { 0x10, 0x20 },
                    ModuleGroups = { new ModulesGroupDataItem { Name = "Group", Modules = { new ModuleDataItem { Name = "Module", PropertiesGroups = { group } } } } }
                }
            }
        };
    }

    [Fact]
    public void ProjectTreeWrittenAndReadBackIsTheSameTree()
    {
        ProjectDataItem project = BuildProject();

        // Serializing against typeof(ProjectDataItem) fixes the root type; nested derived items
        // are still written with their tags, as the Contains check below shows.
        string json = JsonSerializer.Serialize(project, typeof(ProjectDataItem));
        var read = (ProjectDataItem)JsonSerializer.Deserialize(json, typeof(ProjectDataItem))!;

        // Written again, the read tree gives the same text: no item, kind or field got lost.
        Assert.Equal(json, JsonSerializer.Serialize(read, typeof(ProjectDataItem)));

        // The checks walk the deserialized tree, not the one built above, so each value seen came
        // through the JSON.
        PropertiesGroupDataItem group = read.Systems[0].ModuleGroups[0].Modules[0].PropertiesGroups[0];
        // Assert.Collection also fails when the count differs, so an extra or lost data entry is
        // caught here.
        Assert.Collection(group.ParameterControls[0].DataEntries,
            e => Assert.Equal(0x0F, Assert.IsType<ObjectDictionaryDataItem<ushort>>(e).Value),
            e => Assert.Equal("hello", Assert.IsType<DataEntryItem<string>>(e).Value),
            e => Assert.Equal(new byte[] { 1, 2, 3 }, Assert.IsType<BlobDataEntryDataItem>(e).Value),
            e => Assert.IsType<ComboBoxPropertyKeyValuePairDataItem>(Assert.IsType<ObjectDictionaryListDataItem>(e).ListItems![1]));
        // The CAN entry keeps its old tag, which another data item class also bears.
        Assert.Contains("\"$type\":\"ObjectDictionaryMaskedListDataItem\"", json);
        Assert.Equal(5u, Assert.IsType<CanSettingsModuleEntryDataItem>(group.CommunicationControls[0]).DeviceId);
        Assert.Equal(ModbusRtuParity.Odd, Assert.IsType<ModbusRtuSettingsModuleEntryDataItem>(group.CommunicationControls[1]).Parity);
        ScriptingButtonDefinition button = Assert.IsType<ScriptingDataItem>(group.ComplexControls[0]).ButtonDefinitions[0];
        Assert.IsType<ScriptingCommand>(Assert.Single(button.ScriptGroups[0].Elements));
        // Type was never set on the NanoJ item, yet it reads back as NanoJ, so the class itself
        // supplies that value.
        Assert.Equal(ModuleEntryType.NanoJ, Assert.IsType<NanoJComplexParameterDataItem>(group.ComplexControls[1]).Type);
        // A property from the root's communication settings checks a branch outside the system
        // tree.
        Assert.Equal("can0", read.CommunicationsSettings.Properties[0].Value);
    }
}
