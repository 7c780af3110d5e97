/*
 * Typed data entry holding a nullable Value of T, with a copy constructor that builds it from a
 * base entry.
 */
using System;
using JetBrains.Annotations;

namespace lanbenia.pnds.model.persistance.tree.data;


[Serializable]
public class DataEntryItem<T> : DataEntryBaseItem
{
    /// <summary>
    /// Kept for XmlSerializer, which cannot use the copy constructor.
    /// </summary>
    public DataEntryItem() { }

    /// <summary>
    /// Copies metadata only, since the base entry has no value, so Value starts as default(T): 0
    /// for int, null for string.
    /// </summary>
    public DataEntryItem(DataEntryBaseItem item)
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
        LastReadUnit = item.LastReadUnit;
    }

    [CanBeNull]
    [System.Xml.Serialization.XmlElement]
    public T Value { get; set; }
}
