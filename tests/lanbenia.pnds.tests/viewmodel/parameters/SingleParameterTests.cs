using System.Globalization;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.shared;
using lanbenia.techbase.general;

namespace lanbenia.pnds.tests.viewmodel.parameters;

// A single parameter control (UCTextBoxViewModel) binds its text to ModuleEntry.ConvertedValue and
// writes only while the entry carries no IllegalValue error (UCBaseOdViewModel.IsWriteCommandAllowed).
public class SingleParameterTests
{
    private static ModuleEntry Control<T>(ObjectDictionaryDataEntry<T> entry)
    {
        var moduleEntry = new ModuleEntry { DataEntry = entry };
        moduleEntry.Properties.Add(new PnDKeyValuePair(PropertiesType.ODFormat.GetDescription(), ODFormatEnum.DEC.GetDescription()));
        return moduleEntry;
    }

    [Fact]
    public void TextThatIsEmptyOrOutOfRangeMarksTheEntryAndAGoodValueReplacesIt()
    {
        var entry = new ObjectDictionaryDataEntry<ushort> { ValueType = ObjectEntryDataType.U16 };
        var moduleEntry = Control(entry);

        moduleEntry.ConvertedValue = string.Empty;
        Assert.True(entry.HasLocalError(PnDErrorType.IllegalValue));

        moduleEntry.ConvertedValue = "70000";
        Assert.True(entry.HasLocalError(PnDErrorType.ValueTooLargeOrSmall));

        moduleEntry.ConvertedValue = "1234";
        Assert.Equal(1234, entry.Value);
        Assert.False(entry.HasLocalErrors);
    }

    // In REAL32 format the text shows the entry's bits as a float in the user's number format and
    // reads back to the same bits; text that is no number is refused and the value is kept.
    [Fact]
    public void AFloatShownInTheUsersNumberFormatReadsBackAndBadTextKeepsTheValue()
    {
        var (culture, uiCulture) = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
        (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = (new CultureInfo("de-DE"), new CultureInfo("en-US"));
        try
        {
            string real32 = ODFormatEnum.REAL32.GetDescription();
            var entry = new ObjectDictionaryDataEntry<uint> { ValueType = ObjectEntryDataType.U32 };
            var moduleEntry = new ModuleEntry { DataEntry = entry, ODFormat = real32 };
            moduleEntry.Properties.Add(new PnDKeyValuePair(PropertiesType.ODFormat.GetDescription(), real32));
            uint bits = BitConverter.SingleToUInt32Bits(1.5f);
            entry.Value = bits;

            moduleEntry.ConvertedValue = moduleEntry.ConvertedValue;
            Assert.Equal(bits, entry.Value);

            moduleEntry.ConvertedValue = "abc";
            Assert.Equal(bits, entry.Value);
            Assert.True(entry.HasLocalError(PnDErrorType.SyntaxError));
        }
        finally
        {
            (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = (culture, uiCulture);
        }
    }
}
