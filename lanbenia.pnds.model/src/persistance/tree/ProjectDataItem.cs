/*
 * Top of the saved project tree, holding its systems, communication settings, project-level
 * settings, standard UI module versions as key-value pairs, and oscilloscope settings. All lists
 * start empty. CommunicationsSettings and ProjectSettings have no initializer, so they stay null
 * after loading a document that lacks them.
 */
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.model.persistance.tree.module;

using System;
using System.Collections.Generic;

using System.Xml.Serialization;
using JetBrains.Annotations;

namespace lanbenia.pnds.model.persistance.tree;

[Serializable]
public class ProjectDataItem : DataItem
{
    [CanBeNull]
    public string PnDVersion { get; set; }

    [XmlElement]
    public string FieldbusDefinition { get; set; }

    [XmlElement]
    public DeviceDescriptorDataItem CommunicationsSettings { get; set; }

    public bool ShowCurrentValues { get; set; }

    public byte SelectedOscilloscope { get; set; }

    [XmlElement]
    public ProjectSettings ProjectSettings { get; set; }

    public List<SystemDataItem> Systems { get; set; } = new();

    [XmlArray]
    public List<KeyValuePairDataItem> StandardUiModulesVersions { get; set; } = new();

    [XmlArray]
    public List<OscilloscopeSettingsDataItem> OscilloscopeSettings { get; set; } = new();
}
