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
// model activates messaging (WPF here), so the service is asked.
public class ObjectDictionaryTreeTests
{
    private const string Xml = """
        <objectDictionary>
          <entry index="0x1018"><name>Identity</name>
            <subEntry subindex="0x01"><name>Vendor ID</name><dataType>U32</dataType><access>ro</access></subEntry>
            <subEntry subindex="0x02"><name>Product code</name><dataType>U32</dataType><access>ro</access></subEntry>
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

        OdGroup identity = Assert.IsType<OdGroup>(Assert.Single(service.GetSelectableOdGroups()));
        Assert.Equal(("Identity", 0x1018), (identity.Name, (int)identity.Index));
        Assert.Equal(new[] { "Vendor ID", "Product code" }, service.GetSelectableOdElements(identity).Cast<OdElement>().Select(element => element.Name));

        bool adminMode = AppConfig.IsAdminMode;
        AppConfig.IsAdminMode = true;
        try
        {
            Assert.Equal(2, service.GetSelectableOdGroups().Count());
        }
        finally
        {
            AppConfig.IsAdminMode = adminMode;
        }
    }

    private const string BooleanXml = """
        <objectDictionary>
          <entry index="0x2400"><name>Brake</name>
            <subEntry subindex="0x00"><name>Brake enabled</name><dataType>BOOLEAN</dataType><access>rw</access></subEntry>
          </entry>
        </objectDictionary>
        """;

    // A BOOLEAN object of a device's dictionary keeps its own type, which the oscilloscope's trigger
    // range 0..1 rests on, and is one byte wide wherever an UNSIGNED8 is: the object dictionary tree
    // shows it as a byte entry and a read value is shown as one byte. The range itself is
    // OscilloscopeChannelDataEntry's, which holds a WPF colour and so can't load here.
    [Fact]
    public void ABooleanObjectKeepsItsTypeAndIsOneByteWide()
    {
        var service = new ObjectDictionaryService();
        Assert.True(service.LoadOdXml(new SystemDataItem { ObjectDictionary = Encoding.UTF8.GetBytes(BooleanXml) }));

        OdGroup brake = Assert.IsType<OdGroup>(Assert.Single(service.GetSelectableOdGroups()));
        OdElement element = Assert.IsType<OdElement>(Assert.Single(service.GetSelectableOdElements(brake)));
        Assert.Equal((ObjectEntryDataType.BOOLEAN, (byte)8), (element.SubEntry.DataType, element.SubEntry.BitLength));
        Assert.IsType<ObjectDictionaryListViewModel.GroupedODCollection<byte>>(element.DataEntry);
        Assert.Equal("0x01", OdCommandExecutorHelper.GetReadOdValueAsString(0x101, ScriptingFormat.Hex, ObjectEntryDataType.BOOLEAN));
    }
}
