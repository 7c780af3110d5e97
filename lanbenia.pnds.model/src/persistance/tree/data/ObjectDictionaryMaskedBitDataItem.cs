using System;

using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.model.persistance.tree.data;


[Serializable]
public class ObjectDictionaryMaskedBitDataItem : ObjectDictionaryDataItem<int>
{
    // Constructors...
    /// <summary>
    /// Default constructor must be defined because the copy constructor is explicitly defined below.
    /// If only the copy constructor exists, the default constructor is no longer generated and the
    /// serializer will throw an error on deserialization.
    /// </summary>
    public ObjectDictionaryMaskedBitDataItem()
    {
    }

    /// <summary>
    /// Copies the dictionary fields but not LastReadUnit. BitNumber starts at 0 and
    /// BitMaskDescription starts null until the caller sets them.
    /// </summary>
    public ObjectDictionaryMaskedBitDataItem(ObjectDictionaryDataItem<int> item)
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
        Index = item.Index;
        SubIndex = item.SubIndex;
        TemplateValue = item.TemplateValue;
        IsSafeValue = item.IsSafeValue;
    }

    public int BitNumber { get; set; }

    public string BitMaskDescription { get; set; }
}
