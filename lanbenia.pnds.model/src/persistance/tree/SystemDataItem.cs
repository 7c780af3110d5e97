/*
 * One system in the project: its device descriptor, compatibility filter strings, ObjectDictionary
 * bytes, a viewer target, snap-in data, and modules kept either in groups or directly. The filter
 * and target strings default to empty rather than null.
 */
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.model.persistance.tree.module;

using System;
using System.Collections.Generic;

using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree;

[Serializable]
public class SystemDataItem : DataItem
{
    [XmlElement]
    public DeviceDescriptorDataItem DeviceDescriptor { get; set; }

    [XmlElement]
    public string CompatibleDevicesFilter { get; set; } = "";

    [XmlElement]
    public string CompatibleFirmwaresFilter { get; set; } = "";

    /// <summary>
    /// XmlSerializer writes a byte array as a single base64 text element named ObjectDictionary.
    /// </summary>
    [XmlElement("ObjectDictionary")]
    public byte[] ObjectDictionary { get; set; }

    [XmlElement]
    public string DocumentViewerTarget { get; set; } = "";


    /// <summary>
    /// Initialized, so SnapIn is non-null even when its element is missing from the loaded XML.
    /// </summary>
    [XmlElement]
    public SnapInsDataItem SnapIn { get; set; } = new SnapInsDataItem();

    public List<ModulesGroupDataItem> ModuleGroups { get; set; } = new();

    public List<ModuleDataItem> Modules { get; set; } = new();
}
