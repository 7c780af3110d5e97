using System.Text;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.tree;

namespace lanbenia.pnds.tests.service;

// A BOOLEAN object of a device's dictionary keeps its own type, which the oscilloscope's trigger
// range 0..1 rests on, and is one byte wide wherever an UNSIGNED8 is: the object dictionary tree
// shows it as a byte entry and a read value is shown as one byte. The range itself is
// OscilloscopeChannelDataEntry's, which holds a WPF colour and so can't load here.
public class BooleanObjectTests
{
    private const string Xml = """
        <objectDictionary>
          <entry index="0x2400"><name>Brake</name>
            <subEntry subindex="0x00"><name>Brake enabled</name><dataType>BOOLEAN</dataType><access>rw</access></subEntry>
          </entry>
        </objectDictionary>
        """;

    [Fact]
    public void ABooleanObjectKeepsItsTypeAndIsOneByteWide()
    {
        var service = new ObjectDictionaryService();
        Assert.True(service.LoadOdXml(new SystemDataItem { ObjectDictionary = Encoding.UTF8.GetBytes(Xml) }));

        OdGroup brake = Assert.IsType<OdGroup>(Assert.Single(service.GetSelectableOdGroups()));
        OdElement element = Assert.IsType<OdElement>(Assert.Single(service.GetSelectableOdElements(brake)));
        Assert.Equal((ObjectEntryDataType.BOOLEAN, (byte)8), (element.SubEntry.DataType, element.SubEntry.BitLength));
        Assert.IsType<ObjectDictionaryListViewModel.GroupedODCollection<byte>>(element.DataEntry);
        Assert.Equal("0x01", OdCommandExecutorHelper.GetReadOdValueAsString(0x101, ScriptingFormat.Hex, ObjectEntryDataType.BOOLEAN));
    }
}
