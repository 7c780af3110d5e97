/*
 * Group of module entries split into parameter, complex and communication lists, all empty by
 * default.
 */
using System;
using System.Collections.Generic;

namespace lanbenia.pnds.model.persistance.tree;

[Serializable]
public class PropertiesGroupDataItem : DataItem
{
    /// <summary>
    /// Defaults to true, so a group loads expanded unless the stored value says otherwise.
    /// </summary>
    public bool IsExpanded { get; set; } = true;

    public List<ModuleEntryDataItem> ParameterControls { get; set; } = new();

    public List<ModuleEntryDataItem> ComplexControls { get; set; } = new();

    public List<ModuleEntryDataItem> CommunicationControls { get; set; } = new();
}
