/*
 * Module subclass that adds a list of monitoring groups, empty by default.
 */
using System;
using System.Collections.Generic;

namespace lanbenia.pnds.model.persistance.tree;

[Serializable]
public class MonitoringDataItem : ModuleDataItem
{
    public List<MonitoringGroupDataItem> MonitoringGroupItems { get; set; } = new();
}
