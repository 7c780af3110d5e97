using lanbenia.pnds.model.enums;
using System.Globalization;

namespace lanbenia.pnds.service.od;

/// <summary>
/// A sub-entry as the object dictionary service lists it: address, names, type and access.
/// </summary>
public class ObjectDictionaryItem
{
    public ObjectDictionaryItem(ObjectSubEntryBase subEntry)
    {
        SubEntry = subEntry;
    }

    public ObjectSubEntryBase SubEntry { get; }

    public ushort Index => SubEntry.Index;

    public byte SubIndex => SubEntry.SubIndex;

    /// <summary>
    /// Four upper-case hex digits, e.g. 60A8.
    /// </summary>
    public string IndexStr => Index.ToString("X4", CultureInfo.InvariantCulture);

    /// <summary>
    /// Two upper-case hex digits, e.g. 01.
    /// </summary>
    public string SubIndexStr => SubIndex.ToString("X2", CultureInfo.InvariantCulture);

    public string EntryName => SubEntry.ParentEntry.Name;

    public string SubEntryName => SubEntry.Name;

    public ObjectEntryDataType DataType => SubEntry.DataType;

    public byte BitLength => SubEntry.BitLength;

    public string Unit => SubEntry.Unit;

    public ObjectAccess Access => SubEntry.Access;

    /// <summary>
    /// The address as the console command reads it, e.g. 60A8:01.
    /// </summary>
    public string GetIndexSubIndex() => $"{IndexStr}:{SubIndexStr}";

    public override string ToString() => $"{IndexStr}:{SubIndexStr} {SubEntryName}";
}
