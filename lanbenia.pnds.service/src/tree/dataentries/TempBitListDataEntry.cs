/*
 * Merges bit fields from several bit-container entries into one 32-bit value at an
 * object-dictionary Index/SubIndex. ApplyValueFromBitContainer updates BinaryValue from each
 * source's masked value and bit mask, and records the source. Each call builds on the result of
 * the previous ones. Integer get and set go straight through BinaryValue, and the hex properties
 * format Index and SubIndex for display.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.model;
using lanbenia.techbase.numeric;
using lanbenia.techbase.utils;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using lanbenia.pnds.service.Properties;
using Serilog;

namespace lanbenia.pnds.service.tree.dataentries;

[Serializable]
public class TempBitListDataEntry : DataEntryBase, IObjectDictionaryElement
{
    /// <summary>
    /// Template that puts "0x" in front of the padded hex digits.
    /// </summary>
    private const string PrepaddedHexString = @"0x{0}";

    /// <summary>
    /// Filled only by ApplyValueFromBitContainer and exposed read-only through CombinedDataEntries.
    /// </summary>
    private readonly List<IObjectDictionaryElement> combinedDataEntries = [];

    public IReadOnlyList<IObjectDictionaryElement> CombinedDataEntries => combinedDataEntries.AsReadOnly();

    public ushort Index
    {
        get;
        set;
    }

    public byte SubIndex
    {
        get;
        set;
    }

    public uint BinaryValue
    {
        get;
        set;
    }   

    public uint MaskValue
    {
        get;
        set;
    }

    public bool IsSafeValue
    {
        get;
        set;
    }

    public string ParentDataEntryName
    {
        get;
        set;
    }

    [XmlIgnore]
    public string IndexAsHex => string.Format(PrepaddedHexString, Index.ToString(StringFormat.String_Format_X).PadLeft(4, '0'));

    [XmlIgnore]
    public string SubindexAsHex => string.Format(PrepaddedHexString, SubIndex.ToString(StringFormat.String_Format_X).PadLeft(2, '0'));



    public void ApplyValueFromBitContainer(IBitContainerDataEntry source)
    {
        // The source must also implement IObjectDictionaryElement, or the cast below throws
        // InvalidCastException after BinaryValue has already been changed.
        BinaryValue = BinaryConvertor.ModifyValueWithBitMask(BinaryValue, source.GetMaskedValue, source.GetBitMask, 0);

        combinedDataEntries.Add((IObjectDictionaryElement)source);
    }

    public void GetParameter() => throw new NotImplementedException();



    public override ItemViewModel Clone(ItemViewModel? itemViewModel = null, bool newID = true)
    {
        // This override copies Index, SubIndex, IsSafeValue and BinaryValue. It does not copy
        // MaskValue, ParentDataEntryName or the combined-source list.
        var bitListItem = (itemViewModel as TempBitListDataEntry) ?? new TempBitListDataEntry();
        bitListItem = (TempBitListDataEntry)base.Clone(bitListItem, newID);

        bitListItem.Index = Index;
        bitListItem.SubIndex = SubIndex;
        bitListItem.IsSafeValue = IsSafeValue;
        bitListItem.BinaryValue = BinaryValue;

        return bitListItem;
    }

    public void LastReadToValue() => throw new NotImplementedException();

    public int GetLastReadValueAsInt()
    {
        return 0;
    }

    public int GetTemplateValueAsInt()
    {
        return 0;
    }

    public List<string> GetObjectsErrors() => throw new NotImplementedException();

    public void DataEntryToOdCheck(ObjectDictionary objectDictionary) => throw new NotImplementedException();

    public IObjectDictionaryElement ToObjectDictionaryDataEntry() => throw new NotImplementedException();

    public string GetValueAsString() => string.Empty;

    public string GetValueAsString(ODFormatEnum dataFormat) => string.Empty;

    public void SetLastReadValue(long value) => throw new NotImplementedException();

    public void SetLastReadValueFromString(string value) => throw new NotImplementedException();

    /// <summary>
    /// In an unchecked context, values above int.MaxValue come out negative, for example 0xFFFFFFFF
    /// gives -1.
    /// </summary>
    public override int GetValueAsInt() => (int)BinaryValue;

    /// <summary>
    /// A negative int is reinterpreted bit for bit, so -1 stores 0xFFFFFFFF.
    /// </summary>
    public override void SetValueFromInt(int value) => BinaryValue = (uint)value;

    public override void SetValueFromString(string valueStr, ODFormatEnum dataFormat) => throw new NotImplementedException();
}
