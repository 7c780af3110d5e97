/*
 * Extends the tree structure with module entries that hold their own data entries, so that item
 * lists, relationships and object dictionary checks also reach data entries nested under modules.
 * AddNode hands data entries to their module and stamps this structure as their owner, and
 * GetAllItems appends those nested entries after the base items. Both entry properties are empty
 * here, so GetRelationships adds module relationships only when a derived class overrides
 * ModuleEntries.
 */
namespace lanbenia.pnds.service.tree;
using Microsoft.Extensions.DependencyInjection;
using service.od;
using service.project;
using wpfbase.ioc;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

[Serializable]
public class PnDProjectDataStructure : TreeDataStructute
{
    /// <summary>
    /// Each read returns a new empty collection, so items added to it are lost; derived classes
    /// override this to supply real entries.
    /// </summary>
    /// <summary>
    /// Exports this structure to the file through the persistence service.
    /// </summary>
    public override bool SaveToFile(string fileName)
    {
        // The persistence service is resolved from the application's service provider on each
        // call, and GetRequiredService throws if none is registered; true is returned whenever the
        // export itself does not throw.
        IocHandler.Instance.ServiceProvider.GetRequiredService<IPersistenceService>().ExportToFile(this, fileName);
        return true;
    }

    [XmlIgnore]
    public virtual ObservableCollection<ModuleEntry> ModuleEntries => new ObservableCollection<ModuleEntry>();

    [XmlIgnore]
    public virtual ObservableCollection<dataentries.DataEntryBase> DataEntries =>
        new ObservableCollection<dataentries.DataEntryBase>();

    public override void AddNode(interfaces.INode<ItemViewModel> parent, interfaces.INode<ItemViewModel> node)
    {
        // A data entry dropped onto a module is handed to that module instead of the base tree.
        if (node is dataentries.DataEntryBase dataEntry && parent is ModuleEntry moduleEntry)
        {
            moduleEntry.AddDataEntry(dataEntry);
        }
        else
        {
            base.AddNode(parent, node);
        }

        // Ownership is stamped on every data entry, whichever branch stored it.
        if (node is dataentries.DataEntryBase dEntry)
        {
            dEntry.Owner = this;
            dEntry.OwnerID = ID;
        }
    }

    public override ObservableCollection<ItemViewModel> GetAllItems()
    {
        var resultObservableCollection = base.GetAllItems();
        // Build module's children
        var moduleObservableCollection =
            new ObservableCollection<ModuleEntry>(resultObservableCollection.OfType<ModuleEntry>().ToList());

        var dataEntryObservableCollection = new ObservableCollection<dataentries.DataEntryBase>();
        foreach (var moduleEntry in moduleObservableCollection)
        {
            moduleEntry.DataEntries.Where(de => de != null).ToList()
                .ForEach(dataEntryObservableCollection.Add);
        }

        // Nested data entries come after all base items, module by module, with null entries
        // skipped.
        dataEntryObservableCollection.ToList().ForEach(resultObservableCollection.Add);

        return resultObservableCollection;
    }

    public ObservableCollection<ItemViewModel> GetAllItemsWithoutDataEntries()
    {
        return base.GetAllItems();
    }

    public override List<ParentChildRelationshipEntity> GetRelationships()
    {
        var parentChildRelationships = base.GetRelationships();
        foreach (var moduleEntry in ModuleEntries)
        {
            parentChildRelationships.AddRange(moduleEntry.GetRelationships());
        }

        return parentChildRelationships;
    }

    public virtual void DataEntriesToODCheck(ObjectDictionary objectDictionary)
    {
        // Every item implementing the element interface is checked, including data entries nested
        // under modules.
        foreach (var dataEntry in GetAllItems().OfType<interfaces.IObjectDictionaryElement>().ToList())
        {
            dataEntry.DataEntryToOdCheck(objectDictionary);
        }
    }
}
