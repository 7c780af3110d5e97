using System;

using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.model.persistance.tree.data;


[Serializable]
public class ObjectDictionaryBitDataItem : ObjectDictionaryDataItem<int>
{
    // Constructors...
    /// <summary>
    /// Default constructor must be defined because the copy constructor is explicitly defined below.
    /// If only the copy constructor exists, the default constructor is no longer generated and the
    /// serializer will throw an error on deserialization.
    /// </summary>
    public ObjectDictionaryBitDataItem()
    {
    }


    /// <summary>
    /// Copies the dictionary fields as well as the base entry fields. LastReadUnit is not copied
    /// here, unlike in the generic copy constructor. The bit-specific properties stay null or 0.
    /// </summary>
    public ObjectDictionaryBitDataItem(ObjectDictionaryDataItem<int> item)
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
    public int BitIndex { get; set; }

    public string BitDescription { get; set; }

    /// <summary>
    /// Bit set, true label 
    /// </summary>
    public string TrueBitLabel { get; set; }

    /// <summary>
    /// Bit set, false label 
    /// </summary>
    public string FalseBitLabel { get; set; }

    public string LastReadBitValue { get; set; }
}
