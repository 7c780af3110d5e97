/*
 * Models an object dictionary list entry that covers only some bits of its index and sub-index
 * value. The mask, shift, description and value to set live in a backing data item, and this entry
 * exposes them as change-notifying properties that also mark it modified. The DataObject getter
 * first copies the current properties and base fields into that item. The DataObject setter swaps
 * in a new item and reads its fields back. Overlap checks and the masked value use the mask
 * shifted left by BitShift, and GetParameter turns a whole parameter value back into the field's
 * text.
 */
using lanbenia.pnds.model.persistance;
using System.Xml.Serialization;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.Properties;
using lanbenia.pnds.service.tree.interfaces;
using System;
using lanbenia.pnds.service.operations;
using lanbenia.techbase.numeric;

namespace lanbenia.pnds.service.tree.dataentries;

/// <summary>
///     class ObjectDictionaryMaskedListDataEntry
/// </summary>
[Serializable]
public class ObjectDictionaryMaskedListDataEntry :
    ObjectDictionaryListDataEntry,
    IBitContainerDataEntry
{
    private const string HexStringPrefix0X = "0x";
    /// <summary>
    /// Backing store for the four mask properties, which read and write it directly; replaced as a
    /// whole by the DataObject setter.
    /// </summary>
    private ObjectDictionaryMaskedListDataItem _dataObject = new ObjectDictionaryMaskedListDataItem();

    public ObjectDictionaryMaskedListDataEntry()
    {
    }

    /// <inheritdoc />
    [XmlIgnore]
    public override DataItem DataObject
    {
        get
        {
            // Syncs the base fields and mask fields into the item before handing it out, so
            // callers see the current state.
            WriteDataItem(_dataObject);
            return _dataObject;
        }

        set
        {
            // The cast throws InvalidCastException for any other DataItem type; ReadDataItem then
            // reapplies the fields through the setters, raising change notifications.
            _dataObject = (ObjectDictionaryMaskedListDataItem)value;
            ReadDataItem(_dataObject);
        }
    }

    /// <summary>
    /// Mask fields are copied first, then base copies the list fields; the item must be an
    /// ObjectDictionaryMaskedListDataItem or the cast throws.
    /// </summary>
    public void WriteDataItem(DataItem item)
    {
        ((ObjectDictionaryMaskedListDataItem)item).BitMask = BitMask;
        ((ObjectDictionaryMaskedListDataItem)item).BitMaskDescription = BitMaskDescription;
        ((ObjectDictionaryMaskedListDataItem)item).BitShift = BitShift;
        ((ObjectDictionaryMaskedListDataItem)item).ValueToSet = ValueToSet;

        base.WriteDataItem(item);
    }

    public void ReadDataItem(DataItem item)
    {
        // Each assignment goes through a property setter, so reading an item sets IsModified and
        // raises PropertyChanged for every field.
        BitMask = ((ObjectDictionaryMaskedListDataItem)item).BitMask;
        BitMaskDescription = ((ObjectDictionaryMaskedListDataItem)item).BitMaskDescription;
        BitShift = ((ObjectDictionaryMaskedListDataItem)item).BitShift;
        ValueToSet = ((ObjectDictionaryMaskedListDataItem)item).ValueToSet;

        base.ReadDataItem(item);
    }

    /// <inheritdoc cref="IBitContainerDataEntry.BitMask" />
    [XmlElement]
    public uint BitMask
    {
        get => _dataObject.BitMask;

        set
        {
            _dataObject.BitMask = value;
            IsModified = true;

            OnPropertyChanged(nameof(BitMask));
        }
    }

    /// <inheritdoc cref="IBitContainerDataEntry.BitMaskDescription" />
    [XmlElement]
    public string BitMaskDescription
    {
        get => _dataObject.BitMaskDescription;

        set
        {
            _dataObject.BitMaskDescription = value;
            IsModified = true;

            OnPropertyChanged(nameof(BitMaskDescription));
        }
    }

    /// <inheritdoc cref="IBitContainerDataEntry.BitShift" />
    [XmlElement]
    public int BitShift
    {
        get => _dataObject.BitShift;

        set
        {
            _dataObject.BitShift = value;
            IsModified = true;

            OnPropertyChanged(nameof(BitShift));
        }
    }

    /// <inheritdoc cref="IBitContainerDataEntry.ValueToSet" />
    [XmlElement]
    public string ValueToSet
    {
        get => _dataObject.ValueToSet;

        set
        {
            _dataObject.ValueToSet = value;
            IsModified = true;

            OnPropertyChanged(nameof(ValueToSet));
        }
    }

    /// <inheritdoc cref="IUniqueData.Clone(ItemViewModel, bool)" />
    public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = true)
    {
        // Reuses a supplied target or creates one; base.Clone copies the list fields before the
        // mask fields are copied over.
        var result = (ObjectDictionaryMaskedListDataEntry)itemViewModel ?? new ObjectDictionaryMaskedListDataEntry();
        result = (ObjectDictionaryMaskedListDataEntry)base.Clone(result, newID);
        result.BitMask = BitMask;
        result.BitMaskDescription = BitMaskDescription;
        result.BitShift = BitShift;
        result.ValueToSet = ValueToSet;
        return result;
    }

    /// <inheritdoc cref="IBitContainerDataEntry.GetBitMask" />
    public uint GetBitMask =>
        BitMask << BitShift;

    /// <inheritdoc cref="IBitContainerDataEntry.IsOverlap(IBitContainerDataEntry)" />
    public bool IsOverlap(IBitContainerDataEntry dataEntry) =>
        dataEntry.Index == Index &&
        dataEntry.SubIndex == SubIndex &&
        ((GetBitMask & dataEntry.GetBitMask) != 0 ||
         GetBitMask == 0 && dataEntry.GetBitMask == 0);

    /// <inheritdoc cref="IBitContainerDataEntry.GetMaskedValue" />
    public int GetMaskedValue
    {
        get
        {
            // For non-numeric value types no parsing happens and the result is 0.
            if (ValueConverter.IsNumericDataType(ValueType))
            {
                try
                {
                    // A null value gives 0; text containing "0x" is parsed as hexadecimal,
                    // anything else as decimal, and the parsed number is placed into a zero value
                    // using the mask and shift.
                    return ValueToSet == null
                        ? 0
                        : ValueToSet.Contains(HexStringPrefix0X)
                            ? (int)BinaryConvertor.ModifyValueWithBitMask(0, Convert.ToInt32(ValueToSet, 16), BitMask,
                                BitShift)
                            : (int)BinaryConvertor.ModifyValueWithBitMask(0, Convert.ToInt32(ValueToSet), BitMask,
                                BitShift);
                }
                catch
                {
                    // Any parse or conversion failure is reported as an ArgumentException naming
                    // the entry and the offending text; the original exception is not kept.
                    throw new ArgumentException(string.Format(Resources.ObjectDictionaryMaskedListDataEntry_GetMaskedValue_Trying_to_set_an_invalid_value_in__0____1_, Name, ValueToSet));
                }
            }

            return 0;
        }
    }

    /// <summary>
    /// Always true for this type, marking it as a bit-masked container.
    /// </summary>
    public bool IsMasked => true;

    /// <inheritdoc />
    public override string ToString()
    {
        const string format = "Index: {0}, Sub-index: {1}, Bit shift: {2}, Mask size = {3}";
        // BitMask is printed as an unshifted decimal number.
        return string.Format(format, IndexAsHex, SubindexAsHex, BitShift, BitMask);
    }

    public override void GetParameter()
    {
        base.GetParameter();

        // Extracts the field from the full value read by base: for Value 90 (0x5A), shift 4 and
        // mask 15, 90 >> 4 = 5 and 5 & 15 = 5, so ValueToSet becomes "5".
        var w = (Value >> BitShift) & (int)BitMask;
        ValueToSet = w.ToString();
    }

    /// <inheritdoc />
    public override DataEntryBaseItem ToDataItem()
    {
        // Builds the masked item from the list item that base produces, then fills in the four
        // mask fields.
        var item = new ObjectDictionaryMaskedListDataItem(base.ToDataItem() as ObjectDictionaryListDataItem);
        WriteDataItem(item);
        return item;
    }
}
