/*
 * Base of every element in ModuleEntryDataItem.DataEntries, adding a Unit, an access mode, a value
 * type and a DataEntryType on top of DataItem. Subclasses store the actual value, for example
 * DataEntryItem<T>, GroupedODCollectionDataItem<T> and ObjectDictionaryDataItem<T>, each
 * registered for a fixed set of element types. When JSON is read through a DataEntryBaseItem
 * reference, the $type tag picks which subclass is constructed, so the list below decides what can
 * round-trip.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.communication;

using System;
using System.Text.Json.Serialization;

using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree.data;

// Each closed generic type is registered separately. DataEntryItem<int> has its own tag, but
// DataEntryItem<long> has none and fails to serialize through a base reference, so supporting a
// new element type takes one line per generic class. Tags are matched as exact strings when
// reading, so changing one means existing JSON that carries the old tag no longer maps to that
// subclass.
[Serializable]
[JsonDerivedType(typeof(BlobDataEntryDataItem), nameof(BlobDataEntryDataItem))]
[JsonDerivedType(typeof(DataEntryItem<byte[]>), "DataEntryItem<byte[]")]
[JsonDerivedType(typeof(DataEntryItem<byte>), "DataEntryItem<byte>")]
[JsonDerivedType(typeof(DataEntryItem<float>), "DataEntryItem<float>")]
[JsonDerivedType(typeof(DataEntryItem<sbyte>), "DataEntryItem<sbyte>")]
[JsonDerivedType(typeof(DataEntryItem<short>), "DataEntryItem<short>")]
[JsonDerivedType(typeof(DataEntryItem<string>), "DataEntryItem<string>")]
[JsonDerivedType(typeof(DataEntryItem<int>), "DataEntryItem<int>")]
[JsonDerivedType(typeof(DataEntryItem<uint>), "DataEntryItem<uint>")]
[JsonDerivedType(typeof(DataEntryItem<ushort>), "DataEntryItem<ushort>")]
[JsonDerivedType(typeof(GroupedODCollectionDataItem<byte[]>), "GroupedODCollectionDataItem<byte[]")]
[JsonDerivedType(typeof(GroupedODCollectionDataItem<byte>), "GroupedODCollectionDataItem<byte>")]
[JsonDerivedType(typeof(GroupedODCollectionDataItem<float>), "GroupedODCollectionDataItem<float>")]
[JsonDerivedType(typeof(GroupedODCollectionDataItem<sbyte>), "GroupedODCollectionDataItem<sbyte>")]
[JsonDerivedType(typeof(GroupedODCollectionDataItem<short>), "GroupedODCollectionDataItem<short>")]
[JsonDerivedType(typeof(GroupedODCollectionDataItem<string>), "GroupedODCollectionDataItem<string>")]
[JsonDerivedType(typeof(GroupedODCollectionDataItem<int>), "GroupedODCollectionDataItem<int>")]
[JsonDerivedType(typeof(GroupedODCollectionDataItem<uint>), "GroupedODCollectionDataItem<uint>")]
[JsonDerivedType(typeof(GroupedODCollectionDataItem<ushort>), "GroupedODCollectionDataItem<ushort>")]
[JsonDerivedType(typeof(ObjectDictionaryDataItem<byte[]>), "ObjectDictionaryDataItem<byte[]>")]
[JsonDerivedType(typeof(ObjectDictionaryDataItem<byte>), "ObjectDictionaryDataItem<byte>")]
[JsonDerivedType(typeof(ObjectDictionaryDataItem<float>), "ObjectDictionaryDataItem<float>")]
[JsonDerivedType(typeof(ObjectDictionaryDataItem<sbyte>), "ObjectDictionaryDataItem<sbyte>")]
[JsonDerivedType(typeof(ObjectDictionaryDataItem<short>), "ObjectDictionaryDataItem<short>")]
[JsonDerivedType(typeof(ObjectDictionaryDataItem<string>), "ObjectDictionaryDataItem<string>")]
[JsonDerivedType(typeof(ObjectDictionaryDataItem<int>), "ObjectDictionaryDataItem<int>")]
[JsonDerivedType(typeof(ObjectDictionaryDataItem<uint>), "ObjectDictionaryDataItem<uint>")]
[JsonDerivedType(typeof(ObjectDictionaryDataItem<ushort>), "ObjectDictionaryDataItem<ushort>")]
[JsonDerivedType(typeof(ObjectDictionaryListDataItem), nameof(ObjectDictionaryListDataItem))]
[JsonDerivedType(typeof(ObjectDictionaryMaskedDataItem), nameof(ObjectDictionaryMaskedDataItem))]
[JsonDerivedType(typeof(ObjectDictionaryMaskedBitDataItem), nameof(ObjectDictionaryMaskedBitDataItem))]
[JsonDerivedType(typeof(ObjectDictionaryColorRangeDataItem), nameof(ObjectDictionaryColorRangeDataItem))]
[JsonDerivedType(typeof(ObjectDictionaryBitDataItem), nameof(ObjectDictionaryBitDataItem))]
[JsonDerivedType(typeof(MovingTestPositioningModeDataItem), nameof(MovingTestPositioningModeDataItem))]
[JsonDerivedType(typeof(MovingTestVelocityModeDataItem), nameof(MovingTestVelocityModeDataItem))]
[JsonDerivedType(typeof(MovingTestTorqueModeDataItem), nameof(MovingTestTorqueModeDataItem))]
[JsonDerivedType(typeof(PdoSettingsDataItem), nameof(PdoSettingsDataItem))]
[JsonDerivedType(typeof(ObjectDictionaryMaskedListDataItem), nameof(ObjectDictionaryMaskedListDataItem))]
[JsonDerivedType(typeof(EthernetSettingsDataItem), nameof(EthernetSettingsDataItem))]
public class DataEntryBaseItem : DataItem
{
    // This and the other enum fields take their zero value when absent from the stored data.
    [XmlElement]
    public Unit Unit { get; set; }

    [XmlElement]
    public ObjectAccess Access { get; set; }

    // Describes the value's element type but is not derived from T in any subclass, so a
    // DataEntryItem<int> can carry any ObjectEntryDataType and it must be set explicitly.
    [XmlElement]
    public ObjectEntryDataType ValueType { get; set; }

    [XmlElement]
    public DataEntryType DataEntryType { get; set; }
}
