/*
 * Object dictionary entry extended with a group name, a group index string and an expanded flag,
 * with a copy constructor from a plain ObjectDictionaryDataItem<T>.
 */
using JetBrains.Annotations;

using System;

namespace lanbenia.pnds.model.persistance.tree.data;

[Serializable]
public class GroupedODCollectionDataItem<T> : ObjectDictionaryDataItem<T>
{
    /// <summary>
    /// Needed for XmlSerializer once the copy constructor is declared.
    /// </summary>
    public GroupedODCollectionDataItem() { }

    /// <summary>
    /// Copies metadata, Value, IsSafeValue, Index, SubIndex and TemplateValue from item. For T =
    /// byte[], the array reference is shared, so changing its bytes affects both objects. GroupName
    /// and GroupIndex start null and Expanded starts false.
    /// </summary>
    public GroupedODCollectionDataItem(ObjectDictionaryDataItem<T> item)
    {
        Access = item.Access;
        Unit = item.Unit;
        ValueType = item.ValueType;
        DataEntryType = item.DataEntryType;
        ID = item.ID;
        OwnerID = item.OwnerID;
        Name = item.Name;
        PositionNo = item.PositionNo;
        IsEditable = item.IsEditable;
        IsVisible = item.IsVisible;
        Accessibility = item.Accessibility;
        Editability = item.Editability;
        ObjectVersion = item.ObjectVersion;
        Value = item.Value;
        IsSafeValue = item.IsSafeValue;
        Index = item.Index;
        SubIndex = item.SubIndex;
        TemplateValue = item.TemplateValue;
    }

    [CanBeNull]
    public string GroupName { get; set; }

    [CanBeNull]
    public string GroupIndex { get; set; }

    public bool Expanded { get; set; }
}
