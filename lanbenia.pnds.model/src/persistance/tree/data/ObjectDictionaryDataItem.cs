/*
 * A generic data entry tied to an object dictionary address through Index and SubIndex. It adds a
 * template value of the same type as Value and a safe-value flag, each serialized as an XML
 * element. The int-typed bit, list, masked and color-range items in this namespace derive from it.
 */
using System;
using System.Xml.Serialization;

using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.model.persistance.tree.data;

[Serializable]
public class ObjectDictionaryDataItem<T> : DataEntryItem<T>
{
    #region Properties
    [XmlElement]
    public bool IsSafeValue { get; set; }

    /// <summary>
    /// A ushort keeps the index within 0–65535. SubIndex below is a byte, within 0–255.
    /// </summary>
    [XmlElement]
    public ushort Index { get; set; }

    [XmlElement]
    public byte SubIndex { get; set; }

    [XmlElement]
    public T TemplateValue { get; set; }

    #endregion
    #region Constructors
    /// <summary>
    /// Default constructor for serialization.
    /// </summary>
    public ObjectDictionaryDataItem()
    {
    }

    /// <summary>
    /// Copies the base fields, Value and LastReadUnit from a plain entry. Index, SubIndex,
    /// TemplateValue and IsSafeValue have no source and keep their defaults.
    /// </summary>
    public ObjectDictionaryDataItem(DataEntryItem<T> item)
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
        LastReadUnit = item.LastReadUnit; 
    }
    #endregion
}
