/*
 * Tests ClipboardService: paste gives null until a module entry is copied, and each paste of a
 * copied entry yields a new copy with its own IDs. Availability is checked against the entry type
 * that is asked for.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.moduleentries;

namespace lanbenia.pnds.tests.viewmodel.application;

/// <summary>
/// Copy and paste of a control in the project navigation tree (PropertiesGroupTreeViewModel's
/// paste command) through the clipboard service.
/// </summary>
public class ProjectTreeClipboardTests
{
    [Fact]
    public void AControlIsPastedAsOftenAsWantedEachTimeWithNewIdsAndOnlyAsItsOwnKind()
    {
        var clipboard = new ClipboardService();
        var entry = new ModuleEntry
        {
            Name = "Controlword",
            DataEntry = new ObjectDictionaryDataEntry<ushort> { Index = 0x6040, Value = 0x0F, ValueType = ObjectEntryDataType.U16 }
        };

        Assert.Null(clipboard.PasteModuleEntry<ModuleEntry>());
        Assert.True(clipboard.CopyModuleEntry(entry));
        var first = clipboard.PasteModuleEntry<ModuleEntry>()!;
        var second = clipboard.PasteModuleEntry<ModuleEntry>()!;

        Assert.Equal("Controlword", first.Name);
        Assert.Equal((ushort)0x0F, Assert.IsType<ObjectDictionaryDataEntry<ushort>>(first.DataEntry).Value);
        // The original and both pastes each carry a different ID, so pasting twice shares no
        // identity; the inner data entry also gets a new ID.
        Assert.Equal(3, new[] { entry.ID, first.ID, second.ID }.Distinct().Count());
        Assert.NotEqual(entry.DataEntry.ID, first.DataEntry.ID);
        // A copied ModuleEntry does not count as available for ComplexModuleEntry.
        Assert.False(clipboard.IsAvailableModuleEntry<ComplexModuleEntry>());
    }
}
