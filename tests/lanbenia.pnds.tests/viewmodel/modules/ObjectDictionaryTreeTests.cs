using System.Text;
using lanbenia.pnds.core;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.tree;

namespace lanbenia.pnds.tests.viewmodel.modules;

// The object dictionary tree: ObjectDictionaryTreeViewModel's loading command fills its groups from
// IObjectDictionaryService.GetSelectableOdGroups and each group's GetSelectableOdElements. The view
// model activates messaging (WPF here), so the service is asked. A BOOLEAN object keeps its own
// type, which the oscilloscope's trigger range 0..1 rests on (OscilloscopeChannelDataEntry's, which
// holds a WPF colour and so can't load here), and is one byte wide wherever an UNSIGNED8 is: the
// tree shows it as a byte entry and a read value is shown as one byte.
public class ObjectDictionaryTreeTests
{
    private const string Xml = """
        <objectDictionary>
          <entry index="0x1018"><name>Identity</name>
            <subEntry subindex="0x01"><name>Vendor ID</name><dataType>U32</dataType><access>ro</access></subEntry>
            <subEntry subindex="0x02"><name>Product code</name><dataType>U32</dataType><access>ro</access></subEntry>
          </entry>
          <entry index="0x2400"><name>Brake</name>
            <subEntry subindex="0x00"><name>Brake enabled</name><dataType>BOOLEAN</dataType><access>rw</access></subEntry>
          </entry>
          <entry index="0x2FFF" private="true"><name>Factory</name>
            <subEntry subindex="0x00"><name>Factory</name><dataType>U8</dataType><access>rw</access></subEntry>
          </entry>
        </objectDictionary>
        """;

    [Fact]
    public void EachObjectIsAGroupOfItsSubEntriesAndPrivateObjectsOnlyInAdminMode()
    {
        var service = new ObjectDictionaryService();
        Assert.True(service.LoadOdXml(new SystemDataItem { ObjectDictionary = Encoding.UTF8.GetBytes(Xml) }));

        OdGroup[] groups = service.GetSelectableOdGroups().Cast<OdGroup>().ToArray();
        Assert.Equal([("Identity", 0x1018), ("Brake", 0x2400)], groups.Select(group => (group.Name, (int)group.Index)));
        Assert.Equal(new[] { "Vendor ID", "Product code" }, service.GetSelectableOdElements(groups[0]).Cast<OdElement>().Select(element => element.Name));
        OdElement brake = Assert.IsType<OdElement>(Assert.Single(service.GetSelectableOdElements(groups[1])));
        Assert.Equal((ObjectEntryDataType.BOOLEAN, (byte)8), (brake.SubEntry.DataType, brake.SubEntry.BitLength));
        Assert.IsType<ObjectDictionaryListViewModel.GroupedODCollection<byte>>(brake.DataEntry);
        Assert.Equal("0x01", OdCommandExecutorHelper.GetReadOdValueAsString(0x101, ScriptingFormat.Hex, brake.SubEntry.DataType));

        bool adminMode = AppConfig.IsAdminMode;
        AppConfig.IsAdminMode = true;
        try
        {
            Assert.Equal(3, service.GetSelectableOdGroups().Count());
        }
        finally
        {
            AppConfig.IsAdminMode = adminMode;
        }
    }
}
