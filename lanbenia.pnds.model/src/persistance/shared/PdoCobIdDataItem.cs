/*
 * Stores a raw uint Value and CanID beside IsValid and IsReserved flags and a Frame value; nothing
 * here derives one from another.
 */
using lanbenia.pnds.model.enums;

using System;

using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.shared;

[Serializable]
public class PdoCobIdDataItem : DataItem
{
    [XmlElement]
    public uint Value { get; set; }

    [XmlElement]
    public uint CanID { get; set; }

    public bool IsValid { get; set; }

    public bool IsReserved { get; set; }

    public PdoFrame Frame { get; set; }
}
