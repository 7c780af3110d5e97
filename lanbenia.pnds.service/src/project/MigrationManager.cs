/*
 * Converts loaded items to the current structure. The first Migrate dispatches one item to the
 * migrator for its runtime type and reports whether one applied. The second migrates a list of
 * nodes, each through its own Migrate call with the full node list and relations. It then realigns
 * object dictionary elements with the global object dictionary and drops items that failed.
 */
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.wpfbase.ioc;
using Serilog;
using System.Collections.Generic;

namespace lanbenia.pnds.service.project;

public static class MigrationManager
{
    /// <summary>
    /// Resolved once when the class is first used, so the container must be ready by then.
    /// </summary>
    static readonly IProjectService projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
    public static bool Migrate(ItemViewModel itemViewModel, int oldVersion, int NewVersion, object @params = null)
    {
        // At most one migrator runs. The checks go in this order, and the first match wins.
        if (itemViewModel is MovingTestModuleEntry)
        {
            new MovingTestModuleEntryMigratorToSecondVersion().ProcessMigration(itemViewModel as MovingTestModuleEntry);
            return true;
        }
        if (itemViewModel is FirmwareUpdateModuleEntry)
        {
            new FirmwareUpdateMigratortoSecondVersion().ProcessMigration(itemViewModel as FirmwareUpdateModuleEntry);
            return true;
        }
        if (itemViewModel is OscilloscopeSettingsDataEntry)
        {
            new OscilloscopeMigrator().ProcessMigration(itemViewModel);
            return true;
        }
        // false means there is no migrator for this item type.
        return false;
    }
    /// <summary>
    /// Migrates a given node
    /// </summary>
    /// <param name="nodes">Nodes to be migrated</param>
    /// <param name="relations">Relations between nodes</param>
    /// <returns>Migratet Nodes, consisting of new data structure</returns>
    public static List<INode<ItemViewModel>> Migrate(List<INode<ItemViewModel>> nodes, List<ParentChildRelationshipEntity> relations)
    {
        List<INode<ItemViewModel>> migratetItems = [];
        foreach (INode<ItemViewModel> node in nodes)
        {
            var itemViewModel = node as ItemViewModel;
            // Each node gets the complete node list and all relations, not only its own.
            var migratedItem = itemViewModel.Migrate(relations, nodes);

            if (migratedItem is IObjectDictionaryElement dictionaryElement)
            {
                migratedItem = ChangeObjectTypeAndAccess(migratedItem);
            }

            if (migratedItem != null)
            {
                migratetItems.Add((INode<ItemViewModel>)migratedItem);
            }
            else
            {
                // Failed items are logged and left out, so the result can be shorter than the
                // input.
                Log.Warning(string.Format(Properties.Resources.MigrationManager_Migrate_Failed_to_migrate_item__0____1___to_new_one_, itemViewModel.Name, itemViewModel.ID));
            }
        }

        return migratetItems;
    }


    /// <summary>
    /// Looks up the global dictionary entry by Index and SubIndex. A plain int data entry whose
    /// dictionary entry is not DOMAIN is rebuilt by DataEntryFactory for that entry's data type.
    /// The listed specialised subclasses keep their class. The entry's Access is then copied onto
    /// the result.
    /// </summary>
    private static ItemViewModel ChangeObjectTypeAndAccess(ItemViewModel itemViewModel)
    {
        var result = itemViewModel;

        if (itemViewModel is IObjectDictionaryElement element)
        {
            // Any exception in the lookup, the conversion or the Access copy is swallowed, and
            // result is returned as it stands at that point.
            try
            {
                ObjectSubEntryBase objectEntry = projectService.GlobalObjectDictionary.GetObject(element.Index, element.SubIndex);

                if (objectEntry != null)
                {
                    if (objectEntry?.DataType != model.enums.ObjectEntryDataType.DOMAIN && itemViewModel is ObjectDictionaryDataEntry<int> && itemViewModel is not OscilloscopeChannelDataEntry && itemViewModel is not ObjectDictionaryListDataEntry && itemViewModel is not ObjectDictionaryBitDataEntry && itemViewModel is not ObjectDictionaryMaskedDataEntry && itemViewModel is not ObjectDictionaryColorRangeDataEntry && itemViewModel is not ObjectDictionaryMaskedBitDataEntry)
                        result = (ItemViewModel)(object)DataEntryFactory.CreateDataEntry(itemViewModel as ObjectDictionaryDataEntry<int>, objectEntry.DataType);

                    (result as IObjectDictionaryElement).Access = objectEntry.Access;
                }
            }
            catch { }
        }

        return result;
    }
}
