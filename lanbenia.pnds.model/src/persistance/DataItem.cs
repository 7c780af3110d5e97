/*
 * Base class of the persisted project tree types shown here, holding identity and owner GUIDs,
 * ordering, visibility and edit flags with role masks, a version counter and two key-value lists.
 * XmlSerializer builds it through the parameterless constructor and sets only the elements
 * present, so the initializers supply the defaults: empty Attributes, Properties and LastReadUnit,
 * and Guid.Empty IDs.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.shared;

using System;
using System.Collections.Generic;

using System.Xml.Serialization;
using JetBrains.Annotations;

namespace lanbenia.pnds.model.persistance;

[Serializable]
public class DataItem
{
    [XmlElement]
    public Guid ID { get; set; }

    [XmlElement]
    public Guid OwnerID { get; set; }

    /// <summary>
    /// CanBeNull is a static-analysis hint only; Name, Version and Description have no initializer
    /// and stay null until set.
    /// </summary>
    [XmlElement]
    [CanBeNull]
    public string Name { get; set; }

    [XmlElement]
    public int PositionNo { get; set; }

    [XmlElement]
    public bool IsVisible { get; set; }

    [XmlElement]
    public bool IsEditable { get; set; }

    [XmlElement]
    public UserRoles Accessibility { get; set; }

    [XmlElement]
    public UserRoles Editability { get; set; }

    [XmlElement]
    public int ObjectVersion { get; set; }

    [XmlElement]
    [CanBeNull]
    public string Version { get; set; }

    [XmlElement]
    [CanBeNull]
    public string Description { get; set; }

    [XmlArray]
    public List<KeyValuePairDataItem> Attributes { get; set; } = new();

    [XmlArray]
    public List<KeyValuePairDataItem> Properties { get; set; } = new();

    [XmlElement]
    public string LastReadUnit { get; set; } = string.Empty;
}
