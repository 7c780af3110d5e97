/*
 * Holds the settings shared by every moving-test entry in the persisted tree, a checked flag and a
 * pause, on top of the base data-entry fields. The copy constructor turns a plain base entry into
 * this type by copying its fields one by one.
 */
using System;
using System.Xml.Serialization;

using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.model.persistance.tree.data;

[Serializable]
public class MovingTestDataItem : DataEntryBaseItem
{
    // Constructors...
    /// <summary>
    /// Default constructor for serialization.
    /// </summary>
    public MovingTestDataItem()
    {
    }

    /// <summary>
    /// Only the base fields named here are carried over. IsChecked and Pause stay at false and 0. A
    /// null item throws on the first read.
    /// </summary>
    public MovingTestDataItem(DataEntryBaseItem item)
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

    [XmlElement]
    public bool IsChecked { get; set; }

    [XmlElement]
    public int Pause { get; set; }
}
