/*
 * Migrates a MovingTestModuleEntry by replacing each MovingTestDataEntry in its DataEntries with a
 * MovingTestPositioningModeDataEntry built from it. Other item types are left unchanged.
 */
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.moduleentries;
using System.Collections.Generic;

namespace lanbenia.pnds.service.project;

public class MovingTestModuleEntryMigratorToSecondVersion : Migrator
{
    public override void ProcessMigration(tree.ItemViewModel itemViewModel)
    {
        if (itemViewModel is MovingTestModuleEntry moduleEntry)
        {
            List<MovingTestPositioningModeDataEntry> positioningModeDataEntries = new List<MovingTestPositioningModeDataEntry>();
            for (int i = 0; i < moduleEntry.DataEntries.Count; i++)
            {
                if (moduleEntry.DataEntries[i] is MovingTestDataEntry movingTestDataEntry)
                {
                    positioningModeDataEntries.Add(new MovingTestPositioningModeDataEntry(movingTestDataEntry));
                    moduleEntry.DataEntries.Remove(movingTestDataEntry);
                    // Removal shifts the next entry into index i, so stepping back keeps it from
                    // being skipped.
                    i--;
                }
            }

            moduleEntry.PositioningModeDataEntries = positioningModeDataEntries;
            // Converted entries go to the end of DataEntries, after the kept entries, not to their
            // old positions.
            moduleEntry.DataEntries.AddRange(positioningModeDataEntries);
        }
    }
}
