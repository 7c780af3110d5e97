/*
 * Abstract base for module entries that own a flat list of data entries, providing the tree
 * operations shared by every such entry. Children are attached during loading through
 * BuildStructure. They are added during editing through AddDataEntry, which stamps the owner ID
 * and marks the entry modified. GetRelationships exports them back as parent-child relationships.
 * Subclasses supply their default entries and their own copy logic through the two abstract
 * methods, and Clone forwards to the copy method.
 */
using System.Collections.ObjectModel;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.tree.dataentries;

namespace lanbenia.pnds.service.tree.moduleentries;

using interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public abstract class ComplexModuleEntry : ModuleEntry, IDataStructure<ItemViewModel>, IErrorWarningReporter
{
    private List<DataEntryBase> _dataentries = new List<DataEntryBase>();

    [System.Xml.Serialization.XmlIgnore]
    public override List<DataEntryBase> DataEntries
    {
        get { return _dataentries; }
        set { _dataentries = value; }
    }

    public abstract void CreateDefaultDataEntries();
    public abstract ComplexModuleEntry CloneComplexUC(ComplexModuleEntry complexModuleEntry = null);

    /// <summary>
    /// Recreates the list if it was set to null, so clearing leaves an empty, usable list.
    /// </summary>
    protected void ClearDataEntries()
    {
        if (_dataentries == null)
            _dataentries = new List<DataEntryBase>();

        _dataentries.Clear();
    }

    /// <summary>
    /// Nesting nodes under a complex entry is refused; only data entries in the flat list are its
    /// children.
    /// </summary>
    public void AddNode(INode<ItemViewModel> node)
    {
        throw new NotSupportedException();
    }

    public void AddNode(INode<ItemViewModel> parent, INode<ItemViewModel> node)
    {
        throw new NotSupportedException();
    }

    public void AddRange(List<DataEntryBase> entries)
    {
        foreach (DataEntryBase entry in entries)
        {
            AddDataEntry(entry);
        }
    }

    public void BuildStructure(List<INode<ItemViewModel>> items, List<ParentChildRelationshipEntity> relations)
    {
        // Each relation whose parent is this entry is matched against every item by ID. Matches
        // are added directly, so no owner ID is stamped and IsModified stays unchanged.
        foreach (var relationChild in relations.Where(r => r.ParentID == ID))
        {
            foreach (var child in items)
            {
                if (child.ID == relationChild.ChildID)
                    DataEntries.Add(child as DataEntryBase);
            }
        }
    }

    public virtual ObservableCollection<INode<ItemViewModel>> GetAllNodes()
    {
        var nodes = new ObservableCollection<INode<ItemViewModel>>();
        // The entry itself comes first, followed by its data entries in list order.
        nodes.Add(this);
        DataEntries.ForEach(nodes.Add);

        return nodes;
    }

    public void RemoveNode(INode<ItemViewModel> node)
    {
        DataEntries.Remove(node as DataEntryBase);
        IsModified = true;
    }

    public void RemoveDataEntry(DataEntryBase dataEntry)
    {
        RemoveNode(dataEntry as INode<ItemViewModel>);
        IsModified = true;
    }

    public void RemoveNode(INode<ItemViewModel> parent, INode<ItemViewModel> node)
    {
        IsModified = true;
        DataEntries.Remove(node as DataEntryBase);
    }

    public override List<ParentChildRelationshipEntity> GetRelationships()
    {
        // Builds one relationship per data entry, each tagged with this entry's owner as the
        // structure; an empty list yields no relationships.
        List<ParentChildRelationshipEntity> entities = new List<ParentChildRelationshipEntity>();

        foreach (var entry in DataEntries)
        {
            entities.Add(new ParentChildRelationshipEntity
            {
            	StructureID = OwnerID,
            	ParentID = ID,
            	ChildID = entry.ID
            });
        }

        return entities;
    }

    public override void SetOwnerID(Guid ownerID)
    {
        base.SetOwnerID(ownerID);

        // Keeps every child's OwnerID in step with the parent's.
        foreach (DataEntryBase entry in DataEntries)
        {
            entry.OwnerID = ownerID;
        }
    }

    public override void AddDataEntry(DataEntryBase entry, ObjectDictionary DeviceDictionary = null)
    {
        DataEntries.Add(entry);
        entry.SetOwnerID(OwnerID);
        IsModified = true;
    }

    public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = false)
    {
        // A non-null argument of another type throws InvalidCastException; null is passed on, and
        // the subclass then builds a default copy.
        ComplexModuleEntry complexModuleEntry = (ComplexModuleEntry)itemViewModel;
        return CloneComplexUC(complexModuleEntry);
    }
}
