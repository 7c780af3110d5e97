/*
 * Its new Properties hides the base list and starts null, unlike DataItem's empty one.
 */
using System;
using System.Collections.Generic;

using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.shared;

[Serializable]
public class DeviceDescriptorDataItem : DataItem
{
    [XmlArray]
    public new List<KeyValuePairDataItem> Properties { get; set; }
}
