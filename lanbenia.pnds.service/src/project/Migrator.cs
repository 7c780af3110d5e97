/*
 * Base for per-type migration steps: MigrationManager picks a subclass by the item's runtime type
 * and calls ProcessMigration, which changes the item in place.
 */
using lanbenia.pnds.service.tree;

namespace lanbenia.pnds.service.project;

public abstract class Migrator
{
    public abstract void ProcessMigration(ItemViewModel itemViewModel);
}
