/*
 * Moves a firmware update entry's file content into its FwFile entry. The byte-array entries are
 * collected before CreateDefaultDataEntries runs. The first one's value is then copied into FwFile
 * and that entry is removed. When none is found, only the default entries are created.
 */
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.moduleentries;
using System.Collections.Generic;
using System.Linq;

namespace lanbenia.pnds.service.project;

public class FirmwareUpdateMigratortoSecondVersion : Migrator
{
    public override void ProcessMigration(ItemViewModel itemViewModel)
    {
        if (itemViewModel is FirmwareUpdateModuleEntry firmwareUpdateModuleEntry)
        {
            List<tree.dataentries.DataEntry<byte[]>> entries = firmwareUpdateModuleEntry.DataEntries.OfType<tree.dataentries.DataEntry<byte[]>>().ToList();

            firmwareUpdateModuleEntry.CreateDefaultDataEntries();

            if (entries.Count > 0)
            {
                firmwareUpdateModuleEntry.FwFile.Value = entries[0].Value;
                firmwareUpdateModuleEntry.RemoveDataEntry(entries[0]);
            }
        }
    }
}
