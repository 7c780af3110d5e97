/*
 * Models a node in an in-memory item tree: its parent, its ordered children, an owner ID shared
 * across its subtree, a dirty flag, and sets of local error and warning types. Changes flow
 * upward: marking a node modified marks its ancestors, and adding or clearing an error or warning
 * re-raises HasErrors or HasWarnings on each ancestor so views can show the state of a whole
 * subtree. Changes of parent or ID flow downward through ParentIDChange, OnPathToRootChanged and
 * OnGrandParentChanged. Properties are copied to and from DataItem records for persistence, and
 * GetChildrenRelationships flattens the tree into parent-child rows.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.techbase.interfaces;
using lanbenia.wpfbase.interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Serilog;

namespace lanbenia.pnds.service.tree;

/// <summary>
/// XmlIgnore keeps tree links, errors, selection and ClassVersion out of XML output, which holds
/// only the IDs, name, position, visibility and access flags and the object version.
/// </summary>
[XmlRoot("Item")]
[Serializable]
public abstract class ItemViewModel : HardwareConnectivityPropertyChangedPublisher, INamedUniqueData, ITreeNode<ItemViewModel>
{
    private Guid uniqueID;
    private Guid ownerID;

    private bool isEditable = true;
    private bool isSelected;
    private bool isVisible = true;
    private int positionNo;

    private string name;
    private UserRoles accessibility;
    private UserRoles editability;
    
    protected bool isModified;

    protected ItemViewModel parent;
    protected bool _showCurrentValues;
    /// <summary>
    /// Holds this node's children in display order, despite its name. The Siblings property, the
    /// indexer and every add, insert, move and remove operation work on this list.
    /// </summary>
    protected readonly List<ItemViewModel> siblings = [];
    /// <summary>
    /// Local error types of this node only; the HashSet keeps each type once, and the Set, Clear
    /// and Get methods lock on the set itself.
    /// </summary>
    protected readonly HashSet<PnDErrorType> pnDErrors = [];
    protected readonly HashSet<PnDWarningType> pnDWarnings = [];

    protected ItemViewModel()
    {
        uniqueID = Guid.NewGuid();
        // Assigning through the setter makes a new item its own owner; because ownerID starts as
        // Guid.Empty, this also sets IsModified, so with the base setter a fresh item starts out
        // modified.
        OwnerID = ID;
        ClassVersion = 1;
    }

    public StringElement LoadTree()
    {
        // Builds a caption tree of runtime type names, recursing through LoadChildren into every
        // child; a root with two leaf children yields one element holding two child elements.
        return new StringElement()
        {
            Caption = this.GetType().FullName,
            Children = this.LoadChildren()
        };
    }

    public List<StringElement> LoadChildren()
    {
        List<StringElement> st = new List<StringElement>();
        foreach (ItemViewModel child in this.Siblings)
        {
            st.Add(child.LoadTree());
        }
        return st;
    }

    #region persistance

    /// <summary>
    /// Get or set the object data item
    /// </summary>
    [XmlIgnore]
    public virtual DataItem DataObject { get; set; }

    /// <summary>
    /// Copy item properties to the data item object
    /// </summary>
    /// <param name="item">the item to copy to</param>
    public virtual void WriteDataItem(DataItem item)
    {
        // ClassVersion, IsSelected and DataObject are not written.
        item.Accessibility = Accessibility;
        item.Editability = Editability;
        item.ID = ID;
        item.IsVisible = IsVisible;
        item.IsEditable = IsEditable;
        item.ObjectVersion = ObjectVersion;
        item.OwnerID = OwnerID;
        item.PositionNo = PositionNo;
        item.Name = Name;
    }

    /// <summary>
    /// Read the properties from the data item
    /// </summary>
    /// <param name="item">The item to be read into the object</param>
    public virtual void ReadDataItem(DataItem item)
    {
        // Assignments go through the property setters, so setting ID notifies children through
        // SetID and UniqueIDChanged, and a changed owner, position, visibility, editability or
        // name raises IsModified.
        Accessibility = item.Accessibility;
        Editability = item.Editability;
        ID = item.ID;
        IsVisible = item.IsVisible;
        IsEditable = item.IsEditable;
        ObjectVersion = item.ObjectVersion;
        OwnerID = item.OwnerID;
        PositionNo = item.PositionNo;
        Name = item.Name;
    }

    #endregion

    #region Design Properties and Defaults

    [XmlElement]
    public Guid ID
    {
        get => uniqueID;
        // Routed through SetID so that children are told of the change through UniqueIDChanged.
        set => SetID(value);
    }

    [XmlElement]
    public Guid OwnerID
    {
        get => ownerID;
        set
        {
            // Marks the item modified only on an actual change; SetOwnerID uses this setter for
            // every node of a subtree.
            if (ownerID != value)
            {
                ownerID = value;
                IsModified = true;
            }
        }
    }

    [XmlElement]
    public string Name
    {
        get => name;
        // Set compares the values, raises PropertyChanged and marks the item modified when the
        // name differs.
        set => Set(ref this.name, value);
    }

    [XmlElement]
    public int PositionNo
    {
        get => positionNo;
        set
        {
            if (positionNo != value)
            {
                positionNo = value;
                IsModified = true;
            }
        }
    }

    #endregion

    #region memory structure

    [XmlElement]
    public bool IsVisible
    {
        get => isVisible;
        set
        {
            if (isVisible != value)
            {
                isVisible = value;
                IsModified = true;
            }
        }
    }

    [XmlElement]
    public bool IsEditable
    {
        get => isEditable;
        set
        {
            // Raises PropertyChanged on every assignment, even when the value is unchanged, and
            // unlike the neighbouring setters does not touch IsModified.
            isEditable = value;
            OnPropertyChanged(nameof(IsEditable));
        }
    }

    [XmlElement]
    public UserRoles Accessibility
    {
        get => accessibility;
        set
        {
            if (accessibility != value)
            {
                accessibility = value;
            }
        }
    }

    [XmlElement]
    public UserRoles Editability
    {
        get => editability;
        set
        {
            if (editability != value)
            {
                editability = value;
                IsModified = true;
            }
        }
    }

    [XmlElement]
    public int ObjectVersion { get; set; }

    [XmlIgnore]
    public virtual bool IsModified
    {
        get => isModified;
        set
        {
            // Only a change to true bubbles up, so clearing the flag leaves the ancestors as they
            // are. The walk upward ends at the root, or at an ancestor for which SetProperty
            // reports no change because it is already modified.
            if (SetProperty(ref isModified, value) && value && Parent as ItemViewModel is { } parent)
            {
                parent.IsModified = true;
            }
        }
    }

    [XmlIgnore]
    public virtual bool HasErrors => HasLocalErrors || CheckChildrenForErrors();

    [XmlIgnore]
    public virtual bool HasLocalErrors => pnDErrors.Count > 0;

    [XmlIgnore]
    public virtual bool HasWarnings => HasLocalWarnings || CheckChildrenForWarnings();

    [XmlIgnore]
    public virtual bool HasLocalWarnings => pnDWarnings.Count > 0;

    [XmlIgnore]
    public int ClassVersion { get; set; }

    [XmlIgnore]
    public bool IsSelected
    {
        get => isSelected;
        set => SetProperty(ref isSelected, value);
    }


    [XmlIgnore]
    public ITreeNode<ItemViewModel> this[int index] => siblings[index];

    [XmlIgnore]
    public ITreeNode<ItemViewModel> Parent
    {
        get => parent;
        set
        {
            if (value != parent)
            {
                // A missing parent counts as Guid.Empty, so detaching from parent P calls
                // ParentIDChange(P.ID, Guid.Empty).
                var oldParentGuid = this.parent == null ? Guid.Empty : this.parent.ID;
                var newParentGuid = value == null ? Guid.Empty : value.ID;
                if (!oldParentGuid.Equals(newParentGuid))
                {
                    ParentIDChange(oldParentGuid, newParentGuid);
                }
                // The field keeps the value only as an ItemViewModel; any other node type is
                // stored as null.
                parent = value as ItemViewModel;

                OnChildHasErrorsChanged();  // needs to be changed before issuing the OnParentChanged-Event!!!
                OnChildHasWarningsChanged(); // needs to be changed before issuing the OnParentChanged-Event!!!
                OnParentChanged();
                OnPropertyChanged(nameof(Parent));
            }
        }
    }

    [XmlIgnore]
    public List<ITreeNode<ItemViewModel>> Path
    {
        get
        {
            List<ITreeNode<ItemViewModel>> result = new List<ITreeNode<ItemViewModel>>();
            // Lists this node first and the root last; a disposed node yields an empty list.
            if (Disposed == false)
            {
                ITreeNode<ItemViewModel> p = this;
                while (p != null)
                {
                    result.Add(p);
                    p = p.Parent;
                }
            }
            return result;
        }
    }

    [XmlIgnore]
    public IReadOnlyList<ITreeNode<ItemViewModel>> Siblings => siblings;

#endregion

#region PropertyChanged Publishing & Instance Pooling

    public override void RemoveSubscribers(bool outsideContextOnly)
    {
        // Only children that still point back to this node are cleaned up, and ToList takes a
        // snapshot before iterating.
        foreach (var child in siblings.Where(s => s.Parent == this).ToList()) 
            child.RemoveSubscribers(outsideContextOnly);
        base.RemoveSubscribers(outsideContextOnly);
    }

    public override IList<object> CreateListOfContextObjects()
    {
        var contextObjects = base.CreateListOfContextObjects();
        var itemViewModel = this;
        // Climbs the parent field to the root, then adds the root and every attached descendant,
        // so the context covers the whole tree this node belongs to, not just its own subtree.
        while (itemViewModel.parent != null)
        {
            itemViewModel = itemViewModel.parent;
        }
        BuildTreeNodeContextObjectsList(contextObjects, itemViewModel);
        return contextObjects;
    }

    #endregion

    #region container & ID management of graphical items

    [XmlIgnore]
    public object Container => Parent;


    public virtual void SetID(Guid newID)
    {
        // Does nothing when the ID is unchanged; otherwise it keeps the old ID so that
        // UniqueIDChanged can pass it on to the children.
        if (!uniqueID.Equals(newID))
        {
            var previousID = uniqueID;
            uniqueID = newID;
            UniqueIDChanged(previousID);
        }
    }

    /// <summary>
    /// Resets the item ID as if it was the first call.
    /// </summary>
    public void ResetID()
    {
        SetID(Guid.NewGuid());
    }

    /// <summary>
    /// React on ID change
    /// </summary>
    /// <param name="previousID">the previous ID</param>
    public virtual void UniqueIDChanged(Guid previousID)
    {
        // Each direct child whose Parent is this node gets ParentIDChange(previousID, uniqueID);
        // the base version of that hook does nothing.
        Siblings.Where(s => s.Parent == this).ToList().ForEach(c => c.ParentIDChange(previousID, uniqueID));
    }

    public virtual void PlaceObjectInContainer(IContainedObject containedObject)
    {
        // Anything that is not a tree node is rejected with ArgumentException; a tree node is
        // appended as the last child.
        if (containedObject is not ITreeNode<ItemViewModel> node)
            throw new ArgumentException(Properties.Resources.Item_PlaceObjectInContainer_The_object_is_not_a_tree_node_);
        AddTreeNode(node);
    }

    #endregion

    #region tree node handling

    public virtual void AddTreeNode(ITreeNode<ItemViewModel> node)
    {
        // Duplicates are checked only among direct children, not across the whole tree, and the
        // error is logged before the throw.
        if (siblings.Any(x => x.ID == node.ID))
        {
            var message = $"A node with the same ID already exists. NodeID: {node.ID}";
            Log.Error(message);

            throw new ArgumentException(message);
        }

        // The child is already in the list when its Parent setter runs, so the parent-change hooks
        // and the HasErrors notifications see it; the owner ID is then pushed down its subtree.
        siblings.Add(node as ItemViewModel);
        node.Parent = this;
        node.SetOwnerID(OwnerID);
        OnPropertyChanged(nameof(Siblings));
    }

    public virtual void InsertTreeNode(int index, ITreeNode<ItemViewModel> node)
    {
        // An index equal to Count, or outside the range, falls through to AddTreeNode, which
        // appends the node; only that path checks for duplicate IDs.
        if (index >= 0 && index < siblings.Count)
        {
            siblings.Insert(index, node as ItemViewModel);
        }
        else
        {
            AddTreeNode(node);
        }
        // On the AddTreeNode path this repeats work already done there: the Parent setter sees the
        // same parent and does nothing, and the owner ID is set again.
        node.Parent = this;
        node.SetOwnerID(OwnerID);
        OnPropertyChanged(nameof(Siblings));
    }

    public void RemoveTreeNode(ITreeNode<ItemViewModel> node)
    {
        // Notifications run while the node is still attached, so ancestors recompute HasErrors and
        // HasWarnings without it. The node is then detached, which calls ParentIDChange(thisID,
        // Guid.Empty) on it, and finally its outside-context subscribers are dropped.
        siblings.Remove(node as ItemViewModel);
        OnPropertyChanged(nameof(Siblings));
        OnChildHasErrorsChanged();
        OnChildHasWarningsChanged();
        node.Parent = null;
        node.RemoveSubscribers(outsideContextOnly: true);
    }

    public void RemoveTreeNode(Guid id)
    {
        var node = siblings.Find(n => n.ID == id);
        RemoveTreeNode(node);
    }

    public void RemoveTreeNode(int index)
    {
        // Only drops the list entry: the child keeps its Parent reference and its subscribers, and
        // no ParentIDChange runs. In MoveTreeNode this means reinsertion finds the same parent, so
        // no parent-change hooks fire. A negative index passes this check and makes RemoveAt
        // throw.
        if (index < siblings.Count)
        {
            siblings.RemoveAt(index);
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(Siblings));
        }
    }

    public void MoveTreeNode(int sourceIndex, int destIndex)
    {
        if (sourceIndex != destIndex)
        {
            // destIndex applies to the shortened list and is clamped to its end. Moving index 0 to
            // 2 in [A,B,C] removes A to leave [B,C], keeps 2, and InsertTreeNode(2, A) appends
            // through AddTreeNode to give [B,C,A].
            var node = this[sourceIndex];
            RemoveTreeNode(sourceIndex);
            if (destIndex > Siblings.Count)
                destIndex = Siblings.Count;
            InsertTreeNode(destIndex, node);
        }
    }

    public void MoveTreeNode(ITreeNode<ItemViewModel> node, int destIndex)
    {
        // A node that is not a direct child gives index -1, which the indexer in MoveTreeNode
        // rejects with ArgumentOutOfRangeException, unless destIndex is also -1, in which case
        // nothing happens.
        MoveTreeNode(siblings.IndexOf(node as ItemViewModel), destIndex);
    }

    public virtual void MoveItem(int sourceIndex, int destIndex)
    {
        // The base versions of these virtual entry points simply delegate to MoveTreeNode.
        MoveTreeNode(sourceIndex, destIndex);
    }

    public virtual void MoveItem(ITreeNode<ItemViewModel> node, int destIndex)
    {
        MoveTreeNode(siblings.IndexOf(node as ItemViewModel), destIndex);
    }

    public ITreeNode<ItemViewModel> GetSiblingByID(Guid id)
    {
        // Searches direct children only; GetByID searches the whole subtree.
        return siblings.Find(n => n.ID == id);
    }

    public ITreeNode<ItemViewModel> GetByID(Guid id)
    {
        // Depth-first, visiting this node before its children; the first match wins, and null is
        // returned when no node in the subtree has the ID.
        if (ID == id)
            return this;

        foreach (var child in Siblings)
        {
            var found = child.GetByID(id);
            if (found != null)
                return found;
        }
        return null;
    }

    public List<ParentChildRelationshipEntity> GetChildrenRelationships(Guid structureID, Guid parentID)
    {
        // Children's rows come first, each built with this node's ID as their parent, and this
        // node's own row with the given parentID is added last. For root R with child C,
        // R.GetChildrenRelationships(s, P) returns (s, R, C) and then (s, P, R).
        var list = new List<ParentChildRelationshipEntity>();

        foreach (var child in Siblings)
        {
            list.AddRange(child.GetChildrenRelationships(structureID, ID));
        }

        list.Add(new ParentChildRelationshipEntity()
        {
            StructureID = structureID,
            ParentID = parentID,
            ChildID = ID
        });

        return list;
    }

    #endregion

    #region cloning, copying and migration

    /// <summary>
    /// Empty hook, called when a node's parent changes or when its parent's ID changes; overrides
    /// receive the old and new parent IDs, with Guid.Empty standing for no parent.
    /// </summary>
    public virtual void ParentIDChange(Guid oldParentID, Guid newParentID)
    { }

    public virtual ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = false)
    {
        // itemViewModel is dereferenced at once, so callers must pass the target instance, which
        // is configured in place and returned. Here it receives only the ID and the access,
        // visibility and edit flags; Name and PositionNo are not copied.
        if (newID)
            itemViewModel.ResetID();
        else
            itemViewModel.SetID(ID);

        itemViewModel.OwnerID = Guid.Empty;
        // Clearing Parent runs the usual detachment hooks on the target if it had a parent.
        itemViewModel.Parent = null;
        itemViewModel.Accessibility = Accessibility;
        itemViewModel.Editability = Editability;
        itemViewModel.IsVisible = IsVisible;
        itemViewModel.IsEditable = IsEditable;

        return itemViewModel;
    }

    public virtual ItemViewModel Migrate(List<ParentChildRelationshipEntity> relations, IReadOnlyList<INode<ItemViewModel>> nodes)
    {
        return this;
    }

    public virtual void SetOwnerID(Guid ownerID)
    {
        // Pushes the owner down the whole subtree; each node whose owner actually changes marks
        // itself and its ancestors modified.
        OwnerID = ownerID;
        foreach (var child in Siblings)
        {
            child.SetOwnerID(ownerID);
        }
    }

    public void SetVisibility(UserRoles userRole, bool hide = false)
    {
        // Visible only when not forced hidden and the role's enum value does not exceed
        // Accessibility, so a role ranked above Accessibility hides the item.
        IsVisible = !hide && userRole <= Accessibility;
    }

    public void SetEditability(UserRoles userRole, bool readOnly = false)
    {
        IsEditable = !readOnly && userRole <= Editability;
    }

    #endregion

    #region misc. utilities

    public string GetFullPath()
    {
        string path = Name;
        ItemViewModel parent = (ItemViewModel)Parent;

        while (parent != null)
        {
            // Wraps the path so far in the resource format string, with the ancestor's name as
            // argument 0 and the path as argument 1, repeating up to the root.
            path = string.Format(Properties.Resources.Item_GetFullPath__0___1_, parent.Name, path);
            parent = (ItemViewModel)parent.Parent;
        }

        return path;
    }

    public bool Select(Guid id)
    {
        // Compares this node only and visits no children, so a selection must be applied to each
        // node separately.
        IsSelected = ID == id;
        return IsSelected;
    }


    public void SetError(PnDErrorType errorType) => SetErrors([errorType]);

    public void SetWarning(PnDWarningType warningType) => SetWarnings([warningType]);

    public void SetErrors(IEnumerable<PnDErrorType> errorTypes)
    {
        bool changed = false;
        lock (pnDErrors)
        {
            // changed is true only when at least one type is new; adding {A,B} while A is already
            // present still notifies, because B is new. Notifications are raised after the lock is
            // released, and OnChildHasErrorsChanged raises HasErrors on this node and every
            // ancestor.
            foreach (PnDErrorType errorType in errorTypes) changed |= pnDErrors.Add(errorType);
        }
        if (changed)
        {
            OnPropertyChanged(nameof(HasLocalErrors));
            OnChildHasErrorsChanged();
        }
    }

    public void SetWarnings(IEnumerable<PnDWarningType> warningTypes)
    {
        bool changed = false;
        lock (pnDWarnings)
        {
            foreach (PnDWarningType warningType in warningTypes) changed |= pnDWarnings.Add(warningType);
        }
        if (changed)
        {
            OnPropertyChanged(nameof(HasLocalWarnings));
            OnChildHasWarningsChanged();
        }
    }

    public IReadOnlyList<PnDErrorType> GetErrors()
    {
        lock (pnDErrors)
        {
            // Returns a snapshot copy taken under the lock, not the live set.
            return pnDErrors.ToList();
        }
    }

    public bool HasLocalError(PnDErrorType errorType)
    {
        lock (pnDErrors)
        {
            return pnDErrors.Contains(errorType);
        }
    }

    public bool HasLocalWarning(PnDWarningType warningType)
    {
        lock (pnDWarnings)
        {
            return pnDWarnings.Contains(warningType);
        }
    }

    public IReadOnlyList<PnDWarningType> GetWarnings()
    {
        lock (pnDWarnings)
        {
            return pnDWarnings.ToList();
        }
    }

    public void ClearError(PnDErrorType errorType) => ClearErrors([errorType]);

    public void ClearWarning(PnDWarningType warningType) => ClearWarnings([warningType]);

    public void ClearErrors(IEnumerable<PnDErrorType> errorTypes)
    {
        bool changed;
        lock (pnDErrors)
        {
            // Overlaps skips all notifications when none of the given types is present. errorTypes
            // is read by both Overlaps and ExceptWith, so it must be a sequence that can be
            // enumerated twice.
            changed = pnDErrors.Overlaps(errorTypes);
            if (changed) pnDErrors.ExceptWith(errorTypes);
        }
        if (changed)
        {
            OnPropertyChanged(nameof(HasLocalErrors));
            OnChildHasErrorsChanged();
        }
    }

    public void ClearAllErrors()
    {
        bool changed;
        lock (pnDErrors)
        {
            // Notifies only when something was actually cleared.
            changed = pnDErrors.Count > 0;
            pnDErrors.Clear();
        }
        if (changed)
        {
            OnPropertyChanged(nameof(HasLocalErrors));
            OnChildHasErrorsChanged();
        }
    }

    public void ClearWarnings(IEnumerable<PnDWarningType> warningTypes)
    {
        bool changed;
        lock (pnDWarnings)
        {
            changed = pnDWarnings.Overlaps(warningTypes);
            if (changed) pnDWarnings.ExceptWith(warningTypes);
        }
        if (changed)
        {
            OnPropertyChanged(nameof(HasLocalWarnings));
            OnChildHasWarningsChanged();
        }
    }

    public void ClearAllWarnings()
    {
        bool changed;
        lock (pnDWarnings)
        {
            changed = pnDWarnings.Count > 0;
            pnDWarnings.Clear();
        }
        if (changed)
        {
            OnPropertyChanged(nameof(HasLocalWarnings));
            OnChildHasWarningsChanged();
        }
    }

    public bool CheckChildrenForErrors()
    {
        // Exists recurses through each child's HasErrors, so this covers all descendants, not just
        // the direct children.
        return siblings.Exists(x => x.HasErrors);
    }

    public bool CheckChildrenForWarnings()
    {
        return siblings.Exists(x => x.HasWarnings);
    }

    public List<PnDErrorType> CollectTreeErrors()
    {
        // The HashSet merges duplicate types across the subtree: two children reporting the same
        // error type yield one entry. The order of the returned list is not defined.
        var collectedErrors = new HashSet<PnDErrorType>();
        CollectErrors(collectedErrors);
        return collectedErrors.ToList();
    }

    public List<PnDWarningType> CollectTreeWarnings()
    {
        var collectedWarnings = new HashSet<PnDWarningType>();
        CollectWarnings(collectedWarnings);
        return collectedWarnings.ToList();
    }

    public override bool Dispose(bool disposing)
    {
        // Returns false at once for an already disposed node; otherwise the children are detached
        // and disposed before the base disposal runs.
        if (Disposed) return false;

        if (disposing)
        {
            DisposeChilds(this, disposing);
        }
        return base.Dispose(disposing);
    }

    protected static void DisposeChilds(ITreeNode<ItemViewModel> treeNode, bool disposing)
    {
        // Takes a snapshot of the children that still point back to this node. All of them are
        // removed first, so each one is detached with notifications before any is disposed.
        var list = treeNode.Siblings.Where(s => s.Parent == treeNode && s != null).ToList();
        if (list.Count > 0)
        {
            list.ForEach(c => treeNode.RemoveTreeNode(c));
            list.ForEach(c => c.Dispose());
        }
    }

    /// <summary>
    /// builds a list to subscribe to in the context of a module changed event
    /// </summary>
    /// <param name="contextObjects">result list</param>
    /// <param name="treeNode">actual tree node</param>
    protected static void BuildTreeNodeContextObjectsList(IList<object> contextObjects, ITreeNode<ItemViewModel> treeNode)
    {
        // IndexOf keeps each node in the list once even if it is reached twice. Only children
        // whose Parent is this node are followed, and each is added before its own children.
        if (contextObjects.IndexOf(treeNode) < 0) contextObjects.Add(treeNode);
        foreach (var child in treeNode.Siblings.Where(s => s.Parent == treeNode))
        {
            if (child != null && contextObjects.IndexOf(child) < 0)
            {
                contextObjects.Add(child);
                BuildTreeNodeContextObjectsList(contextObjects, child);
            }
        }
    }

    protected bool SetModifyingProperty<T>(ref T field, T newValue = default, SetPropertyFlag setPropertyFlag = SetPropertyFlag.OnPropertyChanged, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        var changed = SetProperty(ref field, newValue, setPropertyFlag, propertyName);
        // Skips the IsModified setter when the item is already modified, avoiding a redundant walk
        // up the ancestors.
        if (changed && !isModified)
        {
            IsModified = true;
        }
        return changed;
    }

    protected bool Set<T>(ref T field, T newValue = default, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        // Shorthand using the default notification flag; the caller's member name becomes the
        // property name.
        return SetModifyingProperty(ref field, newValue, propertyName: propertyName);
    }

    protected override IHardwareConnectivityHolder LookupHardwareConnectivityHolder()
    {
        // The base lookup wins; only when it finds nothing is the nearest ancestor implementing
        // IHardwareConnectivityHolder used, and the result is null if there is none.
        IHardwareConnectivityHolder hardwareConnectivityHolder = base.LookupHardwareConnectivityHolder();
        if (hardwareConnectivityHolder == null)
        {
            // iterate over the parent tree and search for the first intance of IHardwareConnectivityHolder
            ITreeNode<ItemViewModel> parentItem = Parent;
            while (parentItem != null)
            {
                hardwareConnectivityHolder = parentItem as IHardwareConnectivityHolder;
                if (hardwareConnectivityHolder != null)
                {
                    break;
                }
                parentItem = parentItem.Parent;
            }
        }
        return hardwareConnectivityHolder;
    }

    protected virtual void CollectErrors(HashSet<PnDErrorType> errorSet)
    {
        // Pre-order union: this node's types first, then each child subtree, all merged into the
        // one shared set.
        errorSet.UnionWith(pnDErrors);
        siblings.ForEach(x => x.CollectErrors(errorSet));
    }

    protected virtual void CollectWarnings(HashSet<PnDWarningType> warningSet)
    {
        warningSet.UnionWith(pnDWarnings);
        siblings.ForEach(x => x.CollectWarnings(warningSet));
    }

    protected virtual void OnParentChanged()
    {
        // Path-to-root notifications reach the whole subtree first; HandleParentsChanged then
        // re-checks connectivity here and, through OnGrandParentChanged, in each attached
        // descendant.
        OnPathToRootChanged();
        HandleParentsChanged();
    }

    protected virtual void OnGrandParentChanged()
    {
        HandleParentsChanged();
    }

    protected virtual void HandleParentsChanged()
    {
        // react on changes of the rootNode so that we can determine if this drive
        // is accessible
        CheckForHardwareConnectivityChanged();

        // Issue OnGrandParentChanged on children only after everything is set up
        siblings.Where(s => s.Parent == this).ToList().ForEach(c => c.OnGrandParentChanged());
    }

    /// <summary>
    /// The path to the root has been changed in the root node.
    /// We must propagate this change to our child items.
    /// </summary>
    protected virtual void OnPathToRootChanged()
    {
        // Walks every entry of the children list, including any whose Parent is not this node,
        // unlike HandleParentsChanged.
        siblings.ForEach(x => x.OnPathToRootChanged());
    }

    protected virtual void OnChildHasErrorsChanged()
    {
        // Raises HasErrors here and then on each ancestor up to the root without computing
        // anything itself; listeners that read HasErrors trigger the recursive check.
        OnPropertyChanged(nameof(HasErrors));
        parent?.OnChildHasErrorsChanged();
    }

    protected virtual void OnChildHasWarningsChanged()
    {
        // Same upward chain as OnChildHasErrorsChanged, but for HasWarnings.
        OnPropertyChanged(nameof(HasWarnings));
        parent?.OnChildHasWarningsChanged();
    }
#endregion
}
