/*
 * Describes a moving-test entry run in torque mode. It adds target torque, maximum torque and
 * torque slope to the shared moving-test fields, each written as an XML element. The copy
 * constructor converts a generic moving-test item into a torque-mode one by copying its base
 * fields, IsChecked and Pause.
 */
using System;
using System.Xml.Serialization;

using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.model.persistance.tree.data;

[Serializable]
public class MovingTestTorqueModeDataItem : MovingTestDataItem
{
    // Constructors...
    /// <summary>
    /// Default constructor for serialization.
    /// </summary>
    public MovingTestTorqueModeDataItem()
    {
    }

    /// <summary>
    /// The three torque values have no source counterpart and start at 0 after conversion.
    /// </summary>
    public MovingTestTorqueModeDataItem(MovingTestDataItem item)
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
    public int TargetTorque { get; set; }

    [XmlElement]
    public int MaxTorque { get; set; }

    [XmlElement]
    public int TorqueSlope { get; set; }
}
