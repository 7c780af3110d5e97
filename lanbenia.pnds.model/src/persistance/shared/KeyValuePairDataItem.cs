/*
 * Nullable string key and value; as a DataItem, each pair has its own Attributes and Properties
 * lists, so pairs can nest.
 */
using JetBrains.Annotations;

using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.shared;
/// <summary>
/// Each listed subclass is written with a $type tag equal to its class name when serialized through
/// a KeyValuePairDataItem reference, as in DataItem.Attributes. A subclass missing from this list
/// fails to serialize that way.
/// </summary>
[Serializable]
[JsonDerivedType(typeof(TextBoxPropertyKeyValuePairDataItem), nameof(TextBoxPropertyKeyValuePairDataItem))]
[JsonDerivedType(typeof(ComboBoxPropertyKeyValuePairDataItem), nameof(ComboBoxPropertyKeyValuePairDataItem))]
[JsonDerivedType(typeof(CheckBoxPropertyKeyValuePairDataItem), nameof(CheckBoxPropertyKeyValuePairDataItem))]
[JsonDerivedType(typeof(ButtonPropertyKeyValuePairDataItem), nameof(ButtonPropertyKeyValuePairDataItem))]
[JsonDerivedType(typeof(DateTimePropertyKeyValuePairDataItem), nameof(DateTimePropertyKeyValuePairDataItem))]
[JsonDerivedType(typeof(ColorRangePropertyDataItem), nameof(ColorRangePropertyDataItem))]
[JsonDerivedType(typeof(PropertyKeyValuePairDataItem), nameof(PropertyKeyValuePairDataItem))]
public class KeyValuePairDataItem : DataItem
{
    [XmlElement]
    [CanBeNull]
    public string Key { get; set; }

    [XmlElement]
    [CanBeNull]
    public string Value { get; set; }
}
