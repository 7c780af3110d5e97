/*
 * Property pair that adds only an IsSwitch flag, false by default.
 */
using System;

namespace lanbenia.pnds.model.persistance.shared;

[Serializable]
public class CheckBoxPropertyKeyValuePairDataItem : PropertyKeyValuePairDataItem
{
    public bool IsSwitch { get; set; }
}
