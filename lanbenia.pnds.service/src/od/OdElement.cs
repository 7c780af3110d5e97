/*
 * Wraps one object dictionary sub-entry as a selectable tree item and builds the data entry that
 * edits its value. The constructor copies index, sub-index, name, access and PDO mapping from the
 * entry and sub-entry. CreateDataEntry then makes a typed entry through the factory and fills in
 * its grouping, visibility and role settings. Equality and hashing use name, index and sub-index
 * only.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using static lanbenia.pnds.service.tree.ObjectDictionaryListViewModel;
using static lanbenia.pnds.service.tree.interfaces.ObjectDictionaryListViewModel;
using lanbenia.techbase.utils;

namespace lanbenia.pnds.service.od;

public class OdElement : OdItem, ICloneable
{
    private const string PrepaddedHexString = "0x{0}";

    public OdElement(ObjectEntry group, ObjectSubEntryBase subEntry)
    {
        Entry = group;
        SubEntry = subEntry;

        Index = group.Index;
        SubIndex = subEntry.SubIndex;
        Name = subEntry.Name;
        Access = subEntry.Access;
        PdoMapping = subEntry.PdoMapping;
        IsSelected = false;
        IsExpanded = false;

        CreateDataEntry();
    }

    /// <summary>
    /// Create a data entry for each element.
    /// </summary>
    private void CreateDataEntry()
    {
        // The factory picks the entry type from the sub-entry's data type; the casts below require
        // that entry to implement both IObjectDictionaryElement and IGroupedODCollection.
        DataEntry = (DataEntryBase)DataEntryFactory.GroupedODCollectionFactory(SubEntry.DataType);

        ((IObjectDictionaryElement)DataEntry).ParentDataEntryName = Entry.Name;
        DataEntry.Access = SubEntry.Access;
        DataEntry.Name = SubEntry.Name;
        DataEntry.IsVisible = true;
        DataEntry.IsEditable = true;
        DataEntry.Accessibility = UserRoles.Mechanic;
        DataEntry.Editability = UserRoles.Mechanic;
        DataEntry.ValueType = SubEntry.DataType;
        ((IObjectDictionaryElement)DataEntry).Index = Entry.Index;
        DataEntry.DataEntryType = DataEntryType.ObjectDictionary;
        ((IObjectDictionaryElement)DataEntry).SubIndex = SubEntry.SubIndex;

        ((IGroupedODCollection)DataEntry).MyCustomGroupName = new MyCustomGroupName
        {
            Name = Entry.Name,
            Index = string.Format(PrepaddedHexString, Entry.Index.ToString(StringFormat.String_Format_X).PadLeft(4, '0')),
            Expanded = false,
        };
    }

    public IObjectDictionaryElement Element { get; }

    public ObjectEntry Entry { get; }

    public ObjectSubEntryBase SubEntry { get; }

    public DataEntryBase DataEntry { get; internal set; }

    public string Name { get; set; }

    public ushort Index { get; set; }

    public string IndexString =>
        string.Format(PrepaddedHexString, Index.ToString(StringFormat.String_Format_X).PadLeft(4, '0'));

    public byte SubIndex { get; set; }

    public ObjectAccess Access { get; set; }

    public ObjectPdoMapping PdoMapping { get; set; }

    public object Clone()
    {
        // Builds a fresh element, and with it a fresh DataEntry, from the same entry and
        // sub-entry. Only IsSelected is carried over; property edits made after construction are
        // not.
        return new OdElement(Entry, SubEntry)
        {
            IsSelected = IsSelected
        };
    }

    public override bool Equals(object? obj)
    {
        // If parameter is null, return false.
        if (obj == null || obj.GetType() != typeof(OdElement))
        {
            return false;
        }

        // Return true if the fields match
        return ((OdElement)obj).Name.Equals(this.Name) && ((OdElement)obj).Index.Equals(this.Index) && ((OdElement)obj).SubIndex.Equals(this.SubIndex);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Name, Index, SubIndex);
    }
}
