using System.Text.Json;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.model.persistance.tree.module;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;

namespace lanbenia.pnds.tests.viewmodel.modules;

// The actual values module file (.avm): ActualValuesViewModel's import command opens it through
// IProjectService.OpenMonitoringModuleFromFile, ActualModulesViewModel's export command writes it
// through IProjectService.SaveMonitoringModuleToFile; both end in JsonFilePersistenceService. The
// view models activate messaging and the project service opens a file only into a project, whose
// tree loads WPF here, so the module goes through the persistence service itself.
public class ActualValuesModuleTests
{
    private static MonitoringModuleEntryDataItem Entry(string name, int index, ActualValuesControlTypeEnum control) =>
        new() { ID = Guid.NewGuid(), Name = name, Index = index, Subindex = 0, ControlType = control };

    private static IEnumerable<string> Shape(MonitoringDataItem module) =>
        module.MonitoringGroupItems.SelectMany(group => group.MonitoringItems.Select(entry =>
            $"{module.Name}/{group.Name}@{group.ColumnIndex}/{entry.Name} {entry.Index:X4}:{entry.Subindex} {entry.ControlType}"));

    [Fact]
    public void AModuleImportedFromItsFileIsExportedWithTheSameGroupsAndControls()
    {
        var written = new MonitoringDataItem
        {
            ID = Guid.NewGuid(), Name = "Drive",
            MonitoringGroupItems =
            {
                new MonitoringGroupDataItem { ID = Guid.NewGuid(), Name = "Status", ColumnIndex = 0,
                    MonitoringItems = { Entry("Statusword", 0x6041, ActualValuesControlTypeEnum.Led8), Entry("Fault", 0x1001, ActualValuesControlTypeEnum.Led1) } },
                new MonitoringGroupDataItem { ID = Guid.NewGuid(), Name = "Motion", ColumnIndex = 2,
                    MonitoringItems = { Entry("Position", 0x6064, ActualValuesControlTypeEnum.Text), Entry("Mode", 0x6061, ActualValuesControlTypeEnum.MonitorText) } }
            }
        };
        string file = Path.GetTempFileName();
        string exported = Path.GetTempFileName();
        try
        {
            File.WriteAllText(file, JsonSerializer.Serialize(written));
            var persistence = new JsonFilePersistenceService();

            PnDMonitoringModule module = persistence.ImportFromFile<PnDMonitoringModule>(file);
            Assert.Equal(new[] { "Status", "Motion" }, module.Siblings.Cast<PnDActualValuesGroup>().Select(group => group.Name));
            persistence.ExportToFile(module, exported, true);

            // Its groups are written once, as actual values groups, not again as properties groups.
            var read = JsonSerializer.Deserialize<MonitoringDataItem>(File.ReadAllText(exported))!;
            Assert.Equal(Shape(written), Shape(read));
            Assert.Empty(read.PropertiesGroups);
        }
        finally
        {
            File.Delete(file);
            File.Delete(exported);
        }
    }
}
