using lanbenia.pnds.model.enums;
using System.Collections.Generic;
using System.Linq;

namespace lanbenia.pnds.service.od;

/// <summary>
/// One sub-entry of an object dictionary entry, as the dictionary XML describes it.
/// </summary>
public abstract class ObjectSubEntryBase
{
    protected ObjectSubEntryBase(ObjectSubEntryBaseInfo info)
    {
        ParentEntry = info.Parent;
        SubIndex = info.SubIndex;
        DataType = info.DataType;
        BitLength = info.BitLength;
        PdoMapping = info.PdoMapping;
        Access = info.Access;
        Name = info.Name;
        Unit = info.Unit;
        DefaultValues = info.DefaultValues ?? new Dictionary<string, string>();
    }

    public ObjectEntry ParentEntry { get; }

    public ushort Index => ParentEntry.Index;

    public byte SubIndex { get; }

    public ObjectEntryDataType DataType { get; }

    public byte BitLength { get; }

    public ObjectPdoMapping PdoMapping { get; }

    public ObjectAccess Access { get; }

    public string Name { get; }

    public string Unit { get; }

    public bool IsPrivate => ParentEntry.IsPrivate;

    /// <summary>
    /// Device name to default value; one entry with an empty name applies to every device.
    /// </summary>
    public Dictionary<string, string> DefaultValues { get; }

    /// <summary>
    /// The default value for every device, else the first device's, else empty.
    /// </summary>
    public string DefaultValue =>
        DefaultValues.TryGetValue(string.Empty, out string value) ? value : DefaultValues.Values.FirstOrDefault() ?? string.Empty;
}

/// <summary>
/// A sub-entry whose value has the .NET type T.
/// </summary>
public class ObjectSubEntry<T> : ObjectSubEntryBase
{
    public ObjectSubEntry(T value, ObjectSubEntryBaseInfo info)
        : base(info)
    {
        Value = value;
    }

    public T Value { get; set; }
}
