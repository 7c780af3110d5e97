using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;

namespace lanbenia.pnds.service.project;

/// <summary>
/// Moves the channel colours of an oscilloscope from an older project onto the oscilloscope
/// palette.
/// </summary>
public class OscilloscopeMigrator : Migrator
{
    public override void ProcessMigration(ItemViewModel itemViewModel)
    {
        if (itemViewModel is OscilloscopeSettingsDataEntry oscilloscope)
        {
            oscilloscope.FixupChannelsColors();
        }
    }
}
