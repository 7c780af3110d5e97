/*
 * Module node holding an auto-import flag and a list of property groups that starts empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree;

[Serializable]
public class ModuleDataItem : DataItem
{
    [XmlElement]
    public bool AutoImportActualValues { get; set; }

    public List<PropertiesGroupDataItem> PropertiesGroups { get; set; } = new();
}
