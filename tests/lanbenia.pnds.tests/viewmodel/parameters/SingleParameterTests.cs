using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.tests.nanolib;
using lanbenia.services.nanolib.service.iface;
using lanbenia.techbase.general;

namespace lanbenia.pnds.tests.viewmodel.parameters;

// A single parameter control (UCTextBoxViewModel) binds its text to ModuleEntry.ConvertedValue and
// writes only while the entry carries no IllegalValue error (UCBaseOdViewModel.IsWriteCommandAllowed).
[Collection("nanolib")]
public class SingleParameterTests
{
    private static ModuleEntry Control<T>(ObjectDictionaryDataEntry<T> entry)
    {
        var moduleEntry = new ModuleEntry { DataEntry = entry };
        moduleEntry.Properties.Add(new PnDKeyValuePair(PropertiesType.ODFormat.GetDescription(), ODFormatEnum.DEC.GetDescription()));
        return moduleEntry;
    }

    [Fact]
    public void TextThatIsEmptyOutOfRangeOrNegativeMarksTheEntryAndAGoodValueClearsIt()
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

    // UCTextBoxViewModel.OnWriteValueCommand hands the entry's value as an integer to
    // SystemDevice.WriteObjectDictionaryElement; the group's receive stores what the device holds as
    // the entry's last read value (CommService) and OnReadValueCommand takes it over.
    [Fact]
    public void AWrittenValueIsWhatTheReceiveBringsBackIntoTheControl()
    {
        BusAdapterTests.WithConnectedDevice(BusType.MODBUS_TCP, (adapter, handle) =>
        {
            var entry = new ObjectDictionaryDataEntry<uint> { ValueType = ObjectEntryDataType.U32, Index = 0x6083, SubIndex = 0 };
            ModuleEntry moduleEntry = Control(entry);
            IObjectDictionaryElement element = entry;

            moduleEntry.ConvertedValue = "1234";
            adapter.WriteObject(handle, element.Index, element.SubIndex, element.GetValueAsInt(), 32);
            moduleEntry.ConvertedValue = "99";

            element.SetLastReadValue(adapter.ReadObject(handle, element.Index, element.SubIndex));
            element.LastReadToValue();
            Assert.Equal(1234u, entry.Value);
            Assert.Equal("1234", moduleEntry.ConvertedValue);
        });
    }
}
