using System;

using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.model.persistance.tree.data;


[Serializable]
public class ObjectDictionaryMaskedDataItem : ObjectDictionaryDataItem<int>
{
    // Constructors...
    /// <summary>
    /// Default constructor must be defined because the copy constructor is explicitly defined below.
    /// If only the copy constructor exists, the default constructor is no longer generated and the
    /// serializer will throw an error on deserialization.
    /// </summary>
    public ObjectDictionaryMaskedDataItem()
    {
    }

    /// <summary>
    /// Copies the dictionary fields but not LastReadUnit. BitShift and BitMask both start at 0, so
    /// the caller has to set them before the item is used.
    /// </summary>
    public ObjectDictionaryMaskedDataItem(ObjectDictionaryDataItem<int> item)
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

    /// <summary>
    /// Shift and mask are stored side by side here as plain ints. Note that the masked list item
    /// declares its mask as uint instead.
    /// </summary>
    public int BitShift { get; set; }

    public int BitMask { get; set; }

    public string BitMaskDescription { get; set; }
}
