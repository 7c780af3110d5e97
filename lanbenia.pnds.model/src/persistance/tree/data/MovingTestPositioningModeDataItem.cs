/*
 * Extends the velocity-mode moving-test entry with a target Position, so a positioning entry
 * carries the base fields, the moving-test flags, the velocity profile and the position. The copy
 * constructor upgrades a velocity-mode item to this type by copying every field that the source
 * type has.
 */
using System;
using System.Xml.Serialization;

using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.model.persistance.tree.data;

[Serializable]
public class MovingTestPositioningModeDataItem : MovingTestVelocityModeDataItem
{
    // Constructors...
    /// <summary>
    /// Default constructor for serialization.
    /// </summary>
    public MovingTestPositioningModeDataItem()
    {
    }

    /// <summary>
    /// Copies base, moving-test and velocity fields. Position has no counterpart in the source, so
    /// it stays 0 until it is set after conversion.
    /// </summary>
    public MovingTestPositioningModeDataItem(MovingTestVelocityModeDataItem item)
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
        Velocity = item.Velocity;
        Acceleration = item.Acceleration;
        Deceleration = item.Deceleration;
    }


    [XmlElement]
    public int Position { get; set; }

}
