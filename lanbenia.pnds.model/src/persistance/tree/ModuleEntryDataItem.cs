/*
 * Entry within a property group, holding a ModuleEntryType, an optional format string and help
 * index, an auto-refresh flag and a list of data entries. DataEntries is declared with the base
 * DataEntryBaseItem, so its elements carry JSON type tags and are read back as the right
 * subclasses.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.communication;
using lanbenia.pnds.model.persistance.tree.complex;
using lanbenia.pnds.model.persistance.tree.data;

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using JetBrains.Annotations;

namespace lanbenia.pnds.model.persistance.tree;

/// <summary>
/// Listed subclasses get a $type tag in JSON. Two of them use fixed strings rather than nameof, so
/// renaming those classes leaves their tags unchanged. A class missing from this list fails to
/// serialize through a ModuleEntryDataItem reference, for example inside
/// PropertiesGroupDataItem.ParameterControls.
/// </summary>
[Serializable]
[JsonDerivedType(typeof(CanSettingsModuleEntryDataItem), "ObjectDictionaryMaskedListDataItem")]
[JsonDerivedType(typeof(EthernetSettingsControlEntryDataItem), nameof(EthernetSettingsControlEntryDataItem))]
[JsonDerivedType(typeof(ModbusRtuSettingsModuleEntryDataItem), nameof(ModbusRtuSettingsModuleEntryDataItem))]
[JsonDerivedType(typeof(PdoMappingModuleEntryDataItem), nameof(PdoMappingModuleEntryDataItem))]
[JsonDerivedType(typeof(AutosetupModuleEntryDataItem), nameof(AutosetupModuleEntryDataItem))]
[JsonDerivedType(typeof(FirmwareUpdateModuleEntryDataItem), nameof(FirmwareUpdateModuleEntryDataItem))]
[JsonDerivedType(typeof(JogModeModuleEntryDataItem), nameof(JogModeModuleEntryDataItem))]
[JsonDerivedType(typeof(MemoTextModuleEntryDataItem), nameof(MemoTextModuleEntryDataItem))]
[JsonDerivedType(typeof(MovingTestModuleEntryDataItem), nameof(MovingTestModuleEntryDataItem))]
[JsonDerivedType(typeof(LegacyNanoJModuleEntryDataItem), "NanoJModuleEntryDataItem")]
[JsonDerivedType(typeof(NanoJComplexParameterDataItem), nameof(NanoJComplexParameterDataItem))]
[JsonDerivedType(typeof(ScriptingDataItem), nameof(ScriptingDataItem))]
[JsonDerivedType(typeof(TuningModuleEntryDataItem), nameof(TuningModuleEntryDataItem))]
public class ModuleEntryDataItem : DataItem
{
    [XmlElement]
    public ModuleEntryType Type { get; set; }

    /// <summary>
    /// The XML element name stays ODFormat whatever the property is called.
    /// </summary>
    [XmlElement("ODFormat")]
    [CanBeNull]
    public string OdFormat { get; set; }

    [XmlElement]
    [CanBeNull]
    public string HelpTopicIndex { get; set; }

    [XmlElement]
    public bool AutoRefresh { get; set; }

    /// <summary>
    /// On a list, XmlElement writes each item as a repeated DataEntries element with no wrapping
    /// element.
    /// </summary>
    [XmlElement]
    public List<DataEntryBaseItem> DataEntries { get; set; } = new();
}
