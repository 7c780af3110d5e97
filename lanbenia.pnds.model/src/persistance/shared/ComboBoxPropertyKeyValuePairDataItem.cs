/*
 * Property pair whose list of choices, PropertyValue, is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace lanbenia.pnds.model.persistance.shared;

[Serializable]
public class ComboBoxPropertyKeyValuePairDataItem : PropertyKeyValuePairDataItem
{
    public List<string> PropertyValue { get; set; }
}
