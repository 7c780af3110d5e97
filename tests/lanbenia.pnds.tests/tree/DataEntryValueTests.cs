using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree.dataentries;

namespace lanbenia.pnds.tests.tree;

/// <summary>
/// A value typed as text becomes the entry's value the way the device stores it.
/// </summary>
public class DataEntryValueTests
{
    [Fact]
    public void TextInEachFormatBecomesTheDeviceValue()
    {
        // Hex text is sign-extended from the object's width.
        var signed = new DataEntry<sbyte> { ValueType = ObjectEntryDataType.I8 };
        signed.SetValueFromString("FF", ODFormatEnum.HEX_8);
        Assert.Equal(-1, signed.Value);

        var unsigned = new DataEntry<uint> { ValueType = ObjectEntryDataType.U32 };
        unsigned.SetValueFromString("FFFFFFFF", ODFormatEnum.HEX_32);
        Assert.Equal(uint.MaxValue, unsigned.Value);
        Assert.Equal(-1, unsigned.GetValueAsInt());

        // A real number typed for a 32-bit object is stored as its IEEE bits.
        unsigned.SetValueFromString("1", ODFormatEnum.REAL32);
        Assert.Equal(BitConverter.SingleToUInt32Bits(1f), unsigned.Value);
        Assert.Equal(BitConverter.SingleToInt32Bits(1f), new DataEntry<float> { Value = 1f }.GetValueAsInt());

        var bytes = new DataEntry<byte[]>();
        bytes.SetValueFromString("0A0B", ODFormatEnum.HEX_8);
        Assert.Equal(new byte[] { 0x0A, 0x0B }, bytes.Value);
        bytes.SetValueFromString("AB", ODFormatEnum.DEC);
        Assert.Equal("AB"u8.ToArray(), bytes.Value);

        var number = new DataEntry<ushort>();
        Assert.Throws<OverflowException>(() => number.SetValueFromString("70000", ODFormatEnum.DEC));
    }

    // DataEntryFactory.CreateDataEntry (a copy in a monitoring group) carries the value over as
    // the text of GetValueAsInt, which for a float is its IEEE bits; hex text for a float is such bits.
    [Fact]
    public void AFloatEntryTakesIntegerTextAsItsBits()
    {
        var source = new ObjectDictionaryDataEntry<float> { ValueType = ObjectEntryDataType.REAL32, Value = 1.5f };
        var copy = (ObjectDictionaryDataEntry<float>)DataEntryFactory.CreateDataEntry(source, ObjectEntryDataType.REAL32);
        Assert.Equal(1.5f, copy.Value);

        copy.SetValueFromString("3F800000", ODFormatEnum.HEX_32);
        Assert.Equal(1f, copy.Value);
    }

    // The bit and mask controls copy an entry as Value = GetValueAsInt() and then
    // ValueAsString = GetValueAsString(); an UNSIGNED32 above int.MaxValue is no int text.
    [Fact]
    public void TextThatIsNoValueOfTheTypeKeepsTheValue()
    {
        var entry = new DataEntry<int> { Value = -1 };
        entry.ValueAsString = "4294967295";
        Assert.Equal(-1, entry.Value);

        entry.ValueAsString = "12";
        Assert.Equal(12, entry.Value);
    }
}
