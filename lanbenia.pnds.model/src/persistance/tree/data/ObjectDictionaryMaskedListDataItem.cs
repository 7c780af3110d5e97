using System;

using lanbenia.pnds.model.enums.sorting;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.model.persistance.tree.data;

[Serializable]
public class ObjectDictionaryMaskedListDataItem : ObjectDictionaryListDataItem
{
    // Constructors...
    /// <summary>
    /// Default constructor must be defined because the copy constructor is explicitly defined below.
    /// If only the copy constructor exists, the default constructor is no longer generated and the
    /// serializer will throw an error on deserialization.
    /// </summary>
    public ObjectDictionaryMaskedListDataItem()
    {
    }

    public ObjectDictionaryMaskedListDataItem(ObjectDictionaryListDataItem item)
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
        // The list reference is shared with the source item, not cloned. Editing entries through
        // either item affects the other.
        ListItems = item.ListItems;
        SelectedValueItem = item.SelectedValueItem;
        IsSafeValue = item.IsSafeValue;
        ArrangementMethod = item.ArrangementMethod;
        SortingMethod = item.SortingMethod;
    
    }

    /// <summary>
    /// Declared as uint, unlike the int BitMask in the masked item, so values with the top bit set
    /// fit here without going negative.
    /// </summary>
    public uint BitMask { get; set; }

    public string BitMaskDescription { get; set; }

    public int BitShift { get; set; }

    public string ValueToSet { get; set; }
}
