/*
 * Adds a nullable PropertyType string; nothing here ties it to the subclass used.
 */
using JetBrains.Annotations;

using System;

namespace lanbenia.pnds.model.persistance.shared;

[Serializable]
public class PropertyKeyValuePairDataItem : KeyValuePairDataItem
{
    [CanBeNull]
    public string PropertyType { get; set; }
}
