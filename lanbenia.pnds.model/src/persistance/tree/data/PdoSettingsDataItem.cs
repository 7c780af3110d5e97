/*
 * Persists the communication settings of one PDO entry as XML: whether it is the Rx kind, its
 * transmission type and timing values, its COB-ID, and the CAN addresses mapped into it. The copy
 * constructor turns a plain base entry into this type, after which the PDO-specific settings still
 * have to be filled in.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.model.persistance.tree.data;

[Serializable]
public class PdoSettingsDataItem : DataEntryBaseItem
{
    #region Properties

    [XmlElement]
    public bool IsRx { get; set; }

    [XmlElement]
    public byte TransmissionType { get; set; }

    [XmlElement]
    public ushort InhibitTime { get; set; }

    [XmlElement]
    public ushort EventTimer { get; set; }

    [XmlElement]
    public byte SyncStartValue { get; set; }

    /// <summary>
    /// Nullable. It stays null after the copy constructor until a COB-ID item is assigned.
    /// </summary>
    [XmlElement]
    public PdoCobIdDataItem? CobID { get; set; }

    /// <summary>
    /// Nullable, so a missing list is kept distinct from an empty one.
    /// </summary>
    [XmlArray]
    public List<CanAddressDataItem>? MappedObjects { get; set; }
    #endregion
    #region Constructors
    /// <summary>
    /// Default constructor for serialization.
    /// </summary>
    public PdoSettingsDataItem()
    {
    }

    /// <summary>
    /// Only the base fields are copied. The flags and numbers start at false and 0, and CobID and
    /// MappedObjects start at null.
    /// </summary>
    public PdoSettingsDataItem(DataEntryBaseItem item)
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
    #endregion
}
