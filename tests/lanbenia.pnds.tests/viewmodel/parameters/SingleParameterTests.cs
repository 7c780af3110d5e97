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
}
