using System;
using System.Collections.Generic;

using lanbenia.pnds.model.enums.sorting;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.model.persistance.tree.data;

[Serializable]
public class ObjectDictionaryListDataItem : ObjectDictionaryDataItem<int>
{
    /// <summary>
    /// Default constructor must be defined because the copy constructor is explicitly defined below.
    /// If only the copy constructor exists, the default constructor is no longer generated and the
    /// serializer will throw an error on deserialization.
    /// </summary>

    public ObjectDictionaryListDataItem()
    {
    }
    /// <summary>
    /// Copies the dictionary fields but not LastReadUnit. ListItems and SelectedValueItem start
    /// null, and the arrangement and sorting settings start at their enum defaults.
    /// </summary>
    public ObjectDictionaryListDataItem(ObjectDictionaryDataItem<int> item)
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

    public List<KeyValuePairDataItem>? ListItems { get; set; }

    public ArrangementMethods ArrangementMethod { get; set; }  

    public SortingMethods SortingMethod { get; set; }
    
    /// <summary>
    /// May be null, meaning no list entry is selected yet. It is a separate reference from the
    /// entries in ListItems.
    /// </summary>
    public KeyValuePairDataItem? SelectedValueItem { get; set; }

}
