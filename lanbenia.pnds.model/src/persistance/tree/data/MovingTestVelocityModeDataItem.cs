/*
 * Describes a moving-test entry run in velocity mode, adding velocity, acceleration and
 * deceleration as XML elements. The positioning-mode entry builds on this type. The copy
 * constructor converts a generic moving-test item by copying its base fields, IsChecked and Pause.
 */
using System;
using System.Xml.Serialization;

using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.model.persistance.tree.data;

[Serializable]
public class MovingTestVelocityModeDataItem : MovingTestDataItem
{
    // Constructors...
    /// <summary>
    /// Default constructor for serialization.
    /// </summary>
    public MovingTestVelocityModeDataItem()
    {
    }

    /// <summary>
    /// Velocity, Acceleration and Deceleration are not in the source type and start at 0 after
    /// conversion.
    /// </summary>
    public MovingTestVelocityModeDataItem(MovingTestDataItem item)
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
        IsChecked = item.IsChecked;
        Pause = item.Pause;
    }
    [XmlElement]
    public int Velocity { get; set; }

    [XmlElement]
    public int Acceleration { get; set; }

    [XmlElement]
    public int Deceleration { get; set; }
}
