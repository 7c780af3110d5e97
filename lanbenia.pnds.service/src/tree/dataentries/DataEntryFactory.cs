/*
 * Builds object dictionary data entries, mostly by turning an existing entry into one with a
 * different value type. Each CreateDataEntry overload first picks the target kind. List, masked
 * list, bit and color range entries keep their kind and configuration. Any other source becomes an
 * ObjectDictionaryDataEntry<T>, where T comes from ValueConverter and the generic type is closed
 * by reflection in GetObjectDictionaryElemenFromType. The overloads then copy identity, ownership,
 * visibility and access state from the source, and they differ in where the name, index and value
 * come from.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.techbase.interfaces;
using System;
using System.Text.RegularExpressions;



namespace lanbenia.pnds.service.tree.dataentries;

public static class DataEntryFactory {

  /// <summary>
  /// Closes ObjectDictionaryListViewModel.GroupedODCollection&lt;&gt; over the CLR type mapped from
  /// dataType, the same way plain entries are made.
  /// </summary>
  public static IObjectDictionaryElement GroupedODCollectionFactory(ObjectEntryDataType dataType) {
    return GetObjectDictionaryElemenFromType(dataType, typeof(ObjectDictionaryListViewModel.GroupedODCollection<>));
  }

  /// <summary>
  /// Takes the name, value type and SubIndex from the sub-entry descriptor, and takes Index from
  /// the descriptor's parent entry, instead of from the source. Source and target must both be
  /// ItemViewModel and DataEntryBase, because the casts below are dereferenced without checks.
  /// </summary>
  public static IObjectDictionaryElement CreateDataEntry(IObjectDictionaryElement source, lanbenia.pnds.service.od.ObjectSubEntryBase outputDataType) {
    IObjectDictionaryElement target = null;
    if (source is ObjectDictionaryMaskedListDataEntry sourceMask) {
      target = new ObjectDictionaryMaskedListDataEntry
      {
        ListItems = sourceMask.ListItems,
        BitMask = sourceMask.BitMask,
        BitShift = sourceMask.BitShift,
        BitMaskDescription = sourceMask.BitMaskDescription,
        ValueToSet = sourceMask.ValueToSet
      };
    }
    else if (source is ObjectDictionaryListDataEntry sourceList) {
      target = new ObjectDictionaryListDataEntry
      {
        ListItems = sourceList.ListItems,
        SelectedValueItem = sourceList.SelectedValueItem
      };
    }
    else if (source is ObjectDictionaryBitDataEntry sourceBit) {
      target = new ObjectDictionaryBitDataEntry
      {
        BitIndex = sourceBit.BitIndex,
        BitDescription = sourceBit.BitDescription,
        TrueBitLabel = sourceBit.TrueBitLabel,
        FalseBitLabel = sourceBit.FalseBitLabel,
        LastReadBitValue = sourceBit.LastReadBitValue
      };
    }
    else if (source is ObjectDictionaryColorRangeDataEntry sourceColorRange) {
      target = new ObjectDictionaryColorRangeDataEntry()
      {
        ListItems = sourceColorRange.ListItems,
        DefaultColor = sourceColorRange.DefaultColor,
        DefaultText = sourceColorRange.DefaultText
      };
    }
    else {
      // Any other source, including a plain typed entry, becomes a fresh generic entry, and this
      // overload copies nothing of the source's value into it.
      target = GetObjectDictionaryElemenFromType(outputDataType.DataType, typeof(ObjectDictionaryDataEntry<>));
    }
    // Only the reflection branch can give null, when the created instance is not an
    // IObjectDictionaryElement.
    if (target == null) {
      return null;
    }
    target.ValueType = outputDataType.DataType;
    // Reuses the source's ID rather than generating a new one.
    target.SetID(source.ID);
    (target as ItemViewModel).OwnerID = (source as ItemViewModel).OwnerID;
    (target as ItemViewModel).Name = outputDataType.Name;
    (target as ItemViewModel).PositionNo = (source as ItemViewModel).PositionNo;
    (target as ItemViewModel).IsVisible = (source as ItemViewModel).IsVisible;
    (target as ItemViewModel).IsEditable = (source as ItemViewModel).IsEditable;
    (target as ItemViewModel).Accessibility = (source as ItemViewModel).Accessibility;
    (target as ItemViewModel).Editability = (source as ItemViewModel).Editability;
    (target as ItemViewModel).ObjectVersion = (source as ItemViewModel).ObjectVersion;
    (target as DataEntryBase).Access = source.Access;
    target.IsSafeValue = source.IsSafeValue;
    target.Index = outputDataType.ParentEntry.Index;
    target.SubIndex = outputDataType.SubIndex;

    return target;
  }

  /// <summary>
  /// Keeps the source's name, Index and SubIndex and changes only the value type; the current value
  /// is carried across afterwards as a decimal integer string.
  /// </summary>
  public static IObjectDictionaryElement CreateDataEntry(IObjectDictionaryElement source, ObjectEntryDataType outputDataType) {
    IObjectDictionaryElement target = null;
    string sourceValueStr;
    if (source is ObjectDictionaryMaskedListDataEntry sourceMask) {
      target = new ObjectDictionaryMaskedListDataEntry();
      ((ObjectDictionaryMaskedListDataEntry)target).ListItems = sourceMask.ListItems;
      ((ObjectDictionaryMaskedListDataEntry)target).BitMask = sourceMask.BitMask;
      ((ObjectDictionaryMaskedListDataEntry)target).BitShift = sourceMask.BitShift;
      ((ObjectDictionaryMaskedListDataEntry)target).BitMaskDescription = sourceMask.BitMaskDescription;
      ((ObjectDictionaryMaskedListDataEntry)target).ValueToSet = sourceMask.ValueToSet;
    }
    else if (source is ObjectDictionaryColorRangeDataEntry sourceColorRange) {
      target = new ObjectDictionaryColorRangeDataEntry();
      ((ObjectDictionaryColorRangeDataEntry)target).ListItems = sourceColorRange.ListItems;
      ((ObjectDictionaryColorRangeDataEntry)target).DefaultText = sourceColorRange.DefaultText;
      ((ObjectDictionaryColorRangeDataEntry)target).DefaultColor = sourceColorRange.DefaultColor;
    }
    else if (source is ObjectDictionaryListDataEntry sourceList) {
      target = new ObjectDictionaryListDataEntry();
      ((ObjectDictionaryListDataEntry)target).ListItems = sourceList.ListItems;
      ((ObjectDictionaryListDataEntry)target).SelectedValueItem = sourceList.SelectedValueItem;
    }
    else if (source is ObjectDictionaryBitDataEntry sourceBit) {
      target = new ObjectDictionaryBitDataEntry();
      ((ObjectDictionaryBitDataEntry)target).BitIndex = sourceBit.BitIndex;
      ((ObjectDictionaryBitDataEntry)target).BitDescription = sourceBit.BitDescription;
      ((ObjectDictionaryBitDataEntry)target).TrueBitLabel = sourceBit.TrueBitLabel;
      ((ObjectDictionaryBitDataEntry)target).FalseBitLabel = sourceBit.FalseBitLabel;
      ((ObjectDictionaryBitDataEntry)target).LastReadBitValue = sourceBit.LastReadBitValue;
    }
    else {
      target = GetObjectDictionaryElemenFromType(outputDataType, typeof(ObjectDictionaryDataEntry<>));
    }
    if (target == null) {
      return null;
    }
    target.ValueType = outputDataType;
    target.SetID(source.ID);
    (target as ItemViewModel).OwnerID = (source as ItemViewModel).OwnerID;
    (target as ItemViewModel).Name = source.Name;
    (target as ItemViewModel).PositionNo = (source as ItemViewModel).PositionNo;
    (target as ItemViewModel).IsVisible = (source as ItemViewModel).IsVisible;
    (target as ItemViewModel).IsEditable = (source as ItemViewModel).IsEditable;
    (target as ItemViewModel).Accessibility = (source as ItemViewModel).Accessibility;
    (target as ItemViewModel).Editability = (source as ItemViewModel).Editability;
    (target as ItemViewModel).ObjectVersion = (source as ItemViewModel).ObjectVersion;
    (target as DataEntryBase).Access = source.Access;
    target.IsSafeValue = source.IsSafeValue;
    target.Index = source.Index;
    target.SubIndex = source.SubIndex;

    // The value passes through an int. For example, a source holding 300 gives "300", which the
    // target parses as DEC. If GetValueAsInt throws, as the settings and moving test entries
    // always do, or the parse fails, the error is logged and the target is still returned without
    // the value. In that case the logged value is null when the read itself failed.
    sourceValueStr = null;
    try {
      sourceValueStr = source.GetValueAsInt().ToString();
      target.SetValueFromString(sourceValueStr, ODFormatEnum.DEC);
    }
    catch (Exception e) {
      Serilog.Log.Error(e, "Cannot cast \"{Value}\" to the type of the data entry. Exception {Exception}", sourceValueStr, e);
    }

    return target;
  }

  /// <summary>
  /// Closes the open generic targetType over the CLR type that ValueConverter maps outputDataType
  /// to, then creates it through its parameterless constructor. For example, if the mapping gives
  /// int, ObjectDictionaryDataEntry&lt;&gt; becomes ObjectDictionaryDataEntry&lt;int&gt;. The as
  /// cast yields null for an instance that is not an IObjectDictionaryElement.
  /// </summary>
  private static IObjectDictionaryElement GetObjectDictionaryElemenFromType(ObjectEntryDataType outputDataType, System.Type targetType) {
    System.Type type = ValueConverter.GetCorrespondingDataType(outputDataType);
    return Activator.CreateInstance(targetType.MakeGenericType(type)) as IObjectDictionaryElement;
  }

  /// <summary>
  /// Converts an int entry to another value type by passing both TemplateValue and Value through
  /// Convert.ChangeType. A value outside the target range, such as 300 into byte, throws
  /// OverflowException, and nothing here catches it. Unlike the other overloads, this one also
  /// copies Unit and DataEntryType.
  /// </summary>
  public static IObjectDictionaryElement CreateDataEntry(ObjectDictionaryDataEntry<int> source, ObjectEntryDataType outputDataType) {
    System.Type type = ValueConverter.GetCorrespondingDataType(outputDataType);
    // dynamic is needed to reach the typed properties because the closed type is known only at run
    // time; both values are set before the null check below.
    var target = Activator.CreateInstance(typeof(ObjectDictionaryDataEntry<>).MakeGenericType(type));
    ((dynamic)target).TemplateValue = Convert.ChangeType(source.TemplateValue, type);
    ((dynamic)target).Value = Convert.ChangeType(source.Value, type);
    if (target is not IObjectDictionaryElement result) {
      return null;
    }
    result.SetID(source.ID);
    (result as ItemViewModel).OwnerID = source.OwnerID;
    (result as ItemViewModel).Name = source.Name;
    (result as ItemViewModel).PositionNo = source.PositionNo;
    (result as ItemViewModel).IsVisible = source.IsVisible;
    (result as ItemViewModel).IsEditable = source.IsEditable;
    (result as ItemViewModel).Accessibility = source.Accessibility;
    (result as ItemViewModel).Editability = source.Editability;
    (result as ItemViewModel).ObjectVersion = source.ObjectVersion;
    (result as DataEntryBase).Unit = source.Unit;
    (result as DataEntryBase).Access = source.Access;
    result.ValueType = outputDataType;
    (result as DataEntryBase).DataEntryType = source.DataEntryType;
    result.IsSafeValue = source.IsSafeValue;
    result.Index = source.Index;
    result.SubIndex = source.SubIndex;

    return result;
  }

  /// <summary>
  /// Requires a literal 0x prefix followed by any number of hex digits, and IgnoreCase also accepts
  /// 0X. So "0x1A" and "0x" match, while "1A" and "0x1G" do not. A null text makes IsMatch throw
  /// ArgumentNullException.
  /// </summary>
  public static bool IsStringHex(string text) {
    Regex regex = new("^0x[0-9A-Fa-f]*$", RegexOptions.IgnoreCase);
    return regex.IsMatch(text);
  }
}
