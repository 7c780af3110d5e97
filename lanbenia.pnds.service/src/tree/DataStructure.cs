/*
 * Abstract base for tree nodes that own a whole structure. It adds attributes, filtered
 * properties, a version and a description on top of ItemViewModel, and leaves node storage,
 * relationship listing, rebuilding and saving to subclasses. WriteDataItem and ReadDataItem handle
 * the base item's fields first and then copy these extra fields to or from a DataItem.
 * CloneStructure ties the abstract members together: it gathers every item and relationship,
 * clones each item, rewrites relationship IDs when new IDs are asked for, and passes the result to
 * BuildStructure on the cloned root. BeginBuildStructure and EndBuildStructure recurse over child
 * structures so subclasses can hook in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.techbase.general;

namespace lanbenia.pnds.service.tree;

[Serializable]
public abstract class DataStructure : ItemViewModel, IDataStructure<ItemViewModel>
{
    [XmlArray]
    public List<PnDKeyValuePair> Attributes { get; set; } = [];

    private string _description;
    /// <summary>
    /// Starts at the resource default version; child structures added through AddTreeNode or
    /// InsertTreeNode take over whatever value this holds.
    /// </summary>
    private string _version = lanbenia.pnds.service.Properties.Resources.DataStructure_version__1_0;

    [XmlArray]
    public ObservableCollection<PnDKeyValuePair> Properties { get; set; } = [];

    public abstract void AddNode(INode<ItemViewModel> node);
    public abstract void AddNode(INode<ItemViewModel> parent, INode<ItemViewModel> node);
    public abstract void RemoveNode(INode<ItemViewModel> node);
    public abstract ObservableCollection<ItemViewModel> GetAllItems();
    public abstract List<ParentChildRelationshipEntity> GetRelationships();
    public abstract ObservableCollection<INode<ItemViewModel>> GetAllNodes();
    public abstract void BuildStructure(List<INode<ItemViewModel>> items, List<ParentChildRelationshipEntity> relations);
    public abstract bool SaveToFile(string fileName);

    [XmlIgnore]
    public virtual DataItem DataObject { get; set; }

    public void WriteDataItem(DataItem item)
    {
        // Inherited fields are written first. Each key/value pair is stored as its DataObject, and
        // Cast throws if any of those is not a KeyValuePairDataItem.
        base.WriteDataItem(item);
        (item as DataItem).Attributes = Attributes.Select(s => s.DataObject).Cast<KeyValuePairDataItem>().ToList();
        (item as DataItem).Description = Description;
        (item as DataItem).Properties = Properties.ToList().Select(s => s.DataObject).Cast<KeyValuePairDataItem>().ToList();
        (item as DataItem).Version = Version;
    }

    public void ReadDataItem(DataItem item)
    {
        base.ReadDataItem(item);
        // Attributes are rebuilt as new pairs through KeyValuePairConverter and are not filtered,
        // unlike Properties below.
        Attributes = (item as DataItem).Attributes.Select(KeyValuePairConverter.FromDataItem).ToList();
        Description = (item as DataItem).Description;
        // Properties whose key is not the description of a PropertiesType value are dropped on
        // load, so unknown keys do not survive a read.
        Properties = new ObservableCollection<PnDKeyValuePair>((item as DataItem).Properties.Select(KeyValuePairConverter.FromDataItem).ToList().FindAll(prop => Enum.GetValues(typeof(PropertiesType)).Cast<PropertiesType>().Select(y => y.GetDescription()).Contains(prop.Key)));
        Version = (item as DataItem).Version;
    }

    [XmlElement]
    public string Version 
    { 
        get => _version;
        set
        {
            // Unlike Description, a version change does not set IsModified, so inheriting or
            // reading a version does not mark the item modified.
            if (value == _version)
                return;

            _version = value;

            OnPropertyChanged(nameof(Version));
        }
    }

    [XmlElement]
    public string Description
    {
        get => _description;
        set
        {
            if(value != _description)
            {
                _description = value;

                // Only a real change marks the item modified; assigning the same text does nothing
                // and raises no notification.
                IsModified = true;

                OnPropertyChanged(nameof(Description));
            }
        }
    }

    [XmlIgnore]
    public DateTime? CreationDate { get; set; }

    public override void AddTreeNode(ITreeNode<ItemViewModel> node)
    {
        base.AddTreeNode(node);
        // A child structure added here is given this structure's version, which overwrites its
        // own.
        if (node is DataStructure)
        {
            (node as DataStructure).Version = _version;
        }
    }

    public override void InsertTreeNode(int index, ITreeNode<ItemViewModel> node)
    {
        base.InsertTreeNode(index, node);
        // Inserting at a position applies the same version inheritance as AddTreeNode.
        if (node is DataStructure)
        {
            (node as DataStructure).Version = _version;
        }
    }

    /// <summary>
    /// Does nothing unless a subclass overrides it.
    /// </summary>
    public virtual void RemoveNode(INode<ItemViewModel> parent, INode<ItemViewModel> node)
    {}

    public void ChangeAllIDs()
    {
        // Every item returned by GetAllItems gets a new ID through ResetID; this method does not
        // rewrite relationship entries.
        var items = GetAllItems();
        foreach (var item in items)
        {
            item.ResetID();
        }
    }

    protected virtual void BeginBuildStructure(List<INode<ItemViewModel>> items, List<ParentChildRelationshipEntity> relations)
    {
        var thisID = ID;
        // Relations whose parent is this structure decide which other DataStructure items are
        // visited. The base adds no work of its own at each level, so overrides supply it.
        var parenRelation = relations.Where(r => r.ParentID.Equals(thisID)).ToList();
        if (parenRelation.Any())
        {
            var dataStructures = items.OfType<DataStructure>().Where(i => i != this).ToList();
            foreach (var dataStructure in dataStructures)
            {
                var dataStructureID = dataStructure.ID;
                var child = parenRelation.Find(r => r.ChildID.Equals(dataStructureID));
                if (child != null)
                {
                    dataStructure.BeginBuildStructure(items, relations);
                }
            }
        }
    }

    protected virtual void EndBuildStructure()
    {
        var thisID = ID;
        // Recurses into each DataStructure whose parent's ID equals this ID, which is each direct
        // child structure.
        GetAllItems()
                .OfType<DataStructure>()
                .Where(item => item != this && item.Parent.ID.Equals(thisID))
                .ToList()
                .ForEach(item =>
                {
                    item.EndBuildStructure();
                });
    }

    public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = false)
    {
        // The base clone supplies the object, and it must be a DataStructure for this cast to
        // succeed.
        var structure = (DataStructure)base.Clone(itemViewModel, newID);
        structure.Name = Name;
        structure.Version = Version;
        structure.Description = Description;
        // Pairs are cloned one by one and appended to the clone's lists, so the clone does not
        // share pair objects with the source.
        Attributes.ForEach(x => structure.Attributes.Add((PnDKeyValuePair)x.Clone()));
        Properties.ToList().ForEach(x => structure.Properties.Add((PnDKeyValuePair)x.Clone()));
        return structure;
    }

    public DataStructure CloneStructure(bool newID = true)
    {
        DataStructure structure = null;
        var items = GetAllItems();
        var relations = GetRelationships();

        ItemViewModel clone = null;
        var cloneItems = new List<INode<ItemViewModel>>();
        var cloneRelations = new List<ParentChildRelationshipEntity>(relations);
        foreach (var item in items)
        {
            clone = item.Clone(null, newID);
            // The root clone is the one whose source item has this structure's ID. Its OwnerID
            // becomes its own ID, which may be new.
            if (structure == null && clone is DataStructure && item.ID == ID)
            {
                structure = clone as DataStructure;
                structure.OwnerID = structure.ID;
            }
            cloneItems.Add(clone);
            if (newID)
            {
                // Each relation has the old ID swapped for the clone's ID, one item at a time.
                // Example: A cloned to B turns (A, C) into (B, C), and cloning C to D later makes
                // it (B, D).
                foreach (var relation in cloneRelations)
                {
                    relation.ReplaceID(item.ID, clone.ID);
                }
            }
        }
        if (newID)
        {
            // With new IDs, every relation is stamped with the cloned root's ID as its
            // StructureID.
            cloneRelations.ForEach(r => r.StructureID = structure.ID);
        }
        // The cloned root rebuilds its tree from the cloned items and the rewritten relations.
        structure.BuildStructure(cloneItems, cloneRelations);

        // When the root ID changed, UniqueIDChanged receives the old ID.
        if (structure != null && !ID.Equals(structure.ID)) structure.UniqueIDChanged(ID);
        // The clone starts unmodified, which clears the IsModified flag the Description setter may
        // have set during cloning.
        structure.IsModified = false;
        return structure;
    }
}
