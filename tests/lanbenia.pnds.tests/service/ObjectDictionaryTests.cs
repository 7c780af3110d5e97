/*
 * Parses a small dictionary XML and checks what it yields. For the controlword it checks the type,
 * bit length, access, PDO mapping and default. It also checks that an absent object gives null and
 * that the accessor is handed to the device. Finally it checks per-device defaults and product
 * codes, and the dump text of a value. Device only keeps the accessor it is given, so the test can
 * query through it.
 */
using System.Text;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.od;
using lanbenia.pnds.service.od;

namespace lanbenia.pnds.tests.service;

public class ObjectDictionaryTests
{
    /// <summary>
    /// Indices and subindices come both with and without 0x and are read as hex either way: "1018"
    /// with "02" is found as 0x1018:2. Each defaultValue holds "device=value" pairs separated by
    /// semicolons.
    /// </summary>
    private const string Xml = """
        <objectDictionary>
          <entry index="0x1008"><name>Device name</name>
            <subEntry subindex="0x00"><name>Device name</name><dataType>VISIBLE_STRING</dataType><access>const</access><defaultValue>PD4-E=PD4-E;C5-E=C5-E</defaultValue></subEntry>
          </entry>
          <entry index="1018"><name>Identity</name>
            <subEntry subindex="02"><name>Product code</name><dataType>UNSIGNED32</dataType><access>ro</access><defaultValue>PD4-E=0x1234;C5-E=17</defaultValue></subEntry>
          </entry>
          <entry index="0x6040"><name>Controlword</name>
            <subEntry subindex="0x00"><name>Controlword</name><dataType>U16</dataType><access>rw</access><pdoMapping>RX</pdoMapping><defaultValue>6</defaultValue></subEntry>
          </entry>
        </objectDictionary>
        """;

    private sealed class Device : IObjectDictionaryComm
    {
        public ObjectDictionaryAccessor Accessor { get; private set; }

        public void SetObjectDictionaryAccessor(ObjectDictionaryAccessor accessor) => Accessor = accessor;
    }

    [Fact]
    public void TheDictionaryXmlGivesTypesAccessAndDefaultsPerDevice()
    {
        var device = new Device();
        var dictionary = new ObjectDictionary(Encoding.UTF8.GetBytes(Xml), device, true);

        ObjectSubEntryBase controlword = dictionary.GetObject(0x6040, 0);
        Assert.Equal((ObjectEntryDataType.U16, (byte)16, ObjectAccess.ReadWrite, ObjectPdoMapping.Rx, "6"),
            (controlword.DataType, controlword.BitLength, controlword.Access, controlword.PdoMapping, controlword.DefaultValue));
        Assert.Null(dictionary.GetObject(0x6041, 0));

        // The device it was made for gets its accessor, which reaches the same objects.
        Assert.True(device.Accessor.IsObjectInRegistry(0x1018, 2));
        Assert.False(device.Accessor.IsObjectInRegistry(0x1018, 1));

        Assert.Equal("0x1234", dictionary.GetDefaultValues(OdAddress.ProductCode__x1018_x02)["PD4-E"]);
        // Product codes are parsed per entry: "0x1234" as hex and "17" as decimal, giving {
        // 0x1234, 17 } in the order they are listed.
        Assert.Equal(new uint[] { 0x1234, 17 }, dictionary.GetSupportedProductCodeValues());
        Assert.Equal(new[] { "PD4-E", "C5-E" }, dictionary.GetSupportedDevices());

        var value = new ControllerObject(controlword);
        // The U16 object keeps only its low 16 bits of 0xFFFF000F, which is 0x000F, dumped as 15.
        value.SetValueFromLong(0xFFFF000F);
        Assert.Equal("0x6040:0x00=15 // Controlword", value.ToDumpFormattedString());
    }
}
