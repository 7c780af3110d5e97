/*
 * Property group subclass that adds a ColumnIndex and a list of monitoring entries; like the
 * inherited lists, that list starts empty.
 */
using lanbenia.pnds.model.persistance.tree.module;

using System;
using System.Collections.Generic;

using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree;

[Serializable]
public class MonitoringGroupDataItem : PropertiesGroupDataItem
{
    [XmlElement]
    public short ColumnIndex { get; set; }

    public List<MonitoringModuleEntryDataItem> MonitoringItems { get; set; } = new();
}
