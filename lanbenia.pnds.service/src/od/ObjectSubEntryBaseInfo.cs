using lanbenia.pnds.model.enums;
using System.Collections.Generic;

namespace lanbenia.pnds.service.od;

/// <summary>
/// What a sub-entry is made from: its entry, address, type, length, access, PDO mapping, name,
/// unit and default values (device name to value; an empty name applies to every device).
/// </summary>
public class ObjectSubEntryBaseInfo
{
    public ObjectEntry Parent { get; set; }

    public byte SubIndex { get; set; }

    public ObjectEntryDataType DataType { get; set; }

    public byte BitLength { get; set; }

    public ObjectPdoMapping PdoMapping { get; set; }

    public ObjectAccess Access { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Unit { get; set; } = string.Empty;

    public Dictionary<string, string> DefaultValues { get; set; } = new();
}
