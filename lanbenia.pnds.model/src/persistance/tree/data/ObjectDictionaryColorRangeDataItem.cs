using System;
using System.Collections.Generic;

using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.enums.sorting;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.model.persistance.tree.data;


[Serializable]
public class ObjectDictionaryColorRangeDataItem : ObjectDictionaryDataItem<int>
{
    // Constructors...
    /// <summary>
    /// Default constructor must be defined because the copy constructor is explicitly defined below.
    /// If only the copy constructor exists, the default constructor is no longer generated and the
    /// serializer will throw an error on deserialization.
    /// </summary>
    public ObjectDictionaryColorRangeDataItem()
    {
    }


    /// <summary>
    /// Copies the dictionary fields, but the range list, default text and colour, and the
    /// arrangement and sorting settings are not copied and start null or default. LastReadUnit is
    /// not copied either.
    /// </summary>
    public ObjectDictionaryColorRangeDataItem(ObjectDictionaryDataItem<int> item)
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


    // Properties...
    public List<ColorRangePropertyDataItem>? ListItems { get; set; }

    public string DefaultText { get; set; }

    public string DefaultColor { get; set; }

    public bool IsListRange { get; set; }

    public ArrangementMethods ArrangementMethod { get; set; }  

    public SortingMethods SortingMethod { get; set; }
    

}
