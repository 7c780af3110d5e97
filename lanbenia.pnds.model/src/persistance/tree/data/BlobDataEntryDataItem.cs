/*
 * Data entry whose value is a nullable byte array, with a copy constructor that builds it from a
 * base entry.
 */
using System;
using JetBrains.Annotations;

namespace lanbenia.pnds.model.persistance.tree.data;


[Serializable]
public class BlobDataEntryDataItem : DataEntryBaseItem
{
    /// <summary>
    /// XmlSerializer needs a public parameterless constructor, and declaring the copy constructor
    /// removes the implicit one.
    /// </summary>
    public BlobDataEntryDataItem() { }

    /// <summary>
    /// Copies the base entry's metadata field by field; Value and every field not assigned here
    /// keep their defaults.
    /// </summary>
    public BlobDataEntryDataItem(DataEntryBaseItem item)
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
    }

    [CanBeNull]
    [System.Xml.Serialization.XmlElement]
    public byte[] Value { get; set; }
}
