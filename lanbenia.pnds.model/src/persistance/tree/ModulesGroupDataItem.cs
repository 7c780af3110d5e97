/*
 * Named group holding a list of modules that starts empty.
 */
using System;
using System.Collections.Generic;

namespace lanbenia.pnds.model.persistance.tree;

[Serializable]
public class ModulesGroupDataItem : DataItem
{
    public List<ModuleDataItem> Modules { get; set; } = new();
}
