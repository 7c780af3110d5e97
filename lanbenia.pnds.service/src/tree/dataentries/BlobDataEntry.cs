/*
 * Holds a data entry whose value is a raw byte array. The copy constructor takes over the shared
 * metadata of any other entry, and Clone duplicates the bytes into a new array. ToDataItem wraps
 * the base persistence item and attaches the bytes. Integer conversions are refused with
 * NotSupportedException.
 */
using System;
using System.Xml.Serialization;
using lanbenia.pnds.service.Properties;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.model;

namespace lanbenia.pnds.service.tree.dataentries;

[Serializable()]
public class BlobDataEntry : DataEntryBase
{
    private byte[] _value;

    public BlobDataEntry()
    {
    }

    /// <summary>
    /// Copies only the metadata fields, so Value stays null and HaveValidValue is false until bytes
    /// are assigned.
    /// </summary>
    public BlobDataEntry(DataEntryBase item)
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

    [XmlIgnore]
    public byte[] Value
    {
        get => _value;
        set => _value = value;
    }

    /// <summary>
    /// False for both a null and a zero-length array.
    /// </summary>
    [XmlIgnore]
    public bool HaveValidValue => Value != null && Value.Length > 0;

    public override ItemViewModel Clone(ItemViewModel ?itemViewModel = null, bool newID = true)
    {
        // Reuses the caller's instance when it is a BlobDataEntry; otherwise a fresh entry
        // receives the copied fields.
        var blobItem = (itemViewModel as BlobDataEntry) ?? new BlobDataEntry();
        blobItem = (BlobDataEntry)base.Clone(blobItem, newID);

        if (Value != null)
        {
            // A new array keeps the clone's bytes independent of this entry's. When Value is null,
            // the clone's Value is left as it was.
            blobItem.Value = new byte[Value.Length];
            Array.Copy(Value, blobItem.Value, Value.Length);
        }

        return blobItem;
    }

    public override DataEntryBaseItem ToDataItem()
    {
        var dataItem = new BlobDataEntryDataItem(base.ToDataItem());
        dataItem.Value = this.Value;

        return dataItem;
    }

    /// <summary>
    /// A blob has no integer form, so both directions throw.
    /// </summary>
    public override int GetValueAsInt() => throw new NotSupportedException(Resources.BlobDataEntry_GetValueAsInt_BLOB_objects_cannot_be_represented_as_string);

    public override void SetValueFromInt(int value) => throw new NotSupportedException(Resources.BlobDataEntry_GetValueAsInt_BLOB_objects_cannot_be_represented_as_string);

    public override void SetValueFromString(string valueStr, ODFormatEnum dataFormat) => throw new NotImplementedException();

}
