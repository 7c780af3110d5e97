/*
 * Sends module entries through their data items and JSON, then rebuilds them by setting DataObject
 * on a new entry. It covers a plain ModuleEntry holding a typed object dictionary entry, and a
 * PdoMappingModuleEntry with its receive and transmit PDO slots. Each test then compares the
 * rebuilt entry with the original.
 */
using System.Text.Json;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.model.persistance.tree.communication;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.moduleentries;

namespace lanbenia.pnds.tests.tree;

/// <summary>
/// Module entries as a project saves them: to their data item, through JSON, and back.
/// </summary>
public class ModuleEntryDataItemTests
{
    /// <summary>
    /// System.Text.Json writes the members of T's declared type, so callers cast DataObject to the
    /// concrete data item class before passing it here.
    /// </summary>
    private static T ThroughJson<T>(T item) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(item))!;

    [Fact]
    public void ModuleEntryComesBackFromItsDataItem()
    {
        var entry = new ModuleEntry
        {
            Name = "Controlword",
            Type = ModuleEntryType.TextBox,
            ODFormat = "HEX_16",
            DataEntry = new ObjectDictionaryDataEntry<ushort>
            {
                Name = "0x6040", Index = 0x6040, SubIndex = 0, Value = 0x0F,
                ValueType = ObjectEntryDataType.U16, Access = ObjectAccess.ReadWrite
            }
        };

        var item = ThroughJson((ModuleEntryDataItem)entry.DataObject);
        var back = new ModuleEntry { DataObject = item };

        // The ID travels in the data item, so the rebuilt entry does not get a new one.
        Assert.Equal(entry.ID, back.ID);
        Assert.Equal(("Controlword", ModuleEntryType.TextBox, "HEX_16"), (back.Name, back.Type, back.ODFormat));
        // The rebuilt data entry comes back as the same ushort generic type, not only as its raw
        // value.
        var data = Assert.IsType<ObjectDictionaryDataEntry<ushort>>(back.DataEntry);
        Assert.Equal((0x6040, (byte)0, (ushort)0x0F), (data.Index, data.SubIndex, data.Value));
        Assert.Equal((ObjectEntryDataType.U16, ObjectAccess.ReadWrite), (data.ValueType, data.Access));
    }

    [Fact]
    public void PdoMappingKeepsItsSlotsCobIdsAndMappedObjects()
    {
        var pdo = new PdoMappingModuleEntry();
        // Creates the PDO slots that are indexed below.
        pdo.CreateDefaultDataEntries();
        var rx0 = pdo.RxPdos[0];
        rx0.MappedObjects.Add(new CanAddress { Index = 0x6040, SubIndex = 0, ObjectLength = 16, Description = "Controlword" });
        rx0.IsActive = true;
        rx0.TransmissionType = 1;
        rx0.InhibitTimeAsString = "20";

        // Slot 0 of each direction has its default COB-ID (no node id without a system).
        Assert.Equal((0x200u, 0x180u), (rx0.CobID.CanID, pdo.TxPdos[0].CobID.CanID));
        // This passes because the slot is active, with CAN-ID 0x200, transmission type 1 and one
        // 16-bit mapped object.
        Assert.True(rx0.Validate());

        var item = ThroughJson((PdoMappingModuleEntryDataItem)pdo.DataObject);
        var back = new PdoMappingModuleEntry { DataObject = item };

        Assert.Equal(8, back.RxPdos.Count);
        Assert.Equal(8, back.TxPdos.Count);
        var rx = back.RxPdos[0];
        Assert.True(rx.IsRx);
        Assert.False(back.TxPdos[0].IsRx);
        Assert.True(rx.IsActive);
        Assert.Equal(((byte)1, (ushort)20, 0x200u), (rx.TransmissionType, rx.InhibitTime, rx.CobID.CanID));
        var mapped = Assert.Single(rx.MappedObjects);
        Assert.Equal((0x6040, 16, "Controlword"), (mapped.Index, mapped.ObjectLength, mapped.Description));
        // Slots that were left untouched come back inactive.
        Assert.False(back.RxPdos[1].IsActive);
    }
}
