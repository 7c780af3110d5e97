/*
 * Module entry that adds an int Index and Subindex plus a control type, all zero-valued until set.
 */
using lanbenia.pnds.model.enums;

using System;
using JetBrains.Annotations;

namespace lanbenia.pnds.model.persistance.tree.module;


[Serializable]
public class MonitoringModuleEntryDataItem : ModuleEntryDataItem
{
    public int Index { get; set; }

    public int Subindex { get; set; }

    public ActualValuesControlTypeEnum ControlType { get; set; }

}
