using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.od;
using System;
using System.Globalization;

namespace lanbenia.pnds.service.od;

/// <summary>
/// A sub-entry of the device's dictionary with the value (as text) read from or to be written to
/// the controller, and its default value from the dictionary.
/// </summary>
public class ControllerObject
{
    public ControllerObject(ObjectSubEntryBase subEntry)
    {
        SubEntry = subEntry;
        DefaultValue = subEntry.DefaultValue;
    }

    public ObjectSubEntryBase SubEntry { get; }

    public ushort Index => SubEntry.Index;

    public byte SubIndex => SubEntry.SubIndex;

    /// <summary>
    /// "0x" and four upper-case hex digits, e.g. 0x1A00.
    /// </summary>
    public string IndexAsHex => "0x" + Index.ToString("X4", CultureInfo.InvariantCulture);

    /// <summary>
    /// "0x" and two upper-case hex digits, e.g. 0x0A.
    /// </summary>
    public string SubIndexAsHex => "0x" + SubIndex.ToString("X2", CultureInfo.InvariantCulture);

    public ObjectAccess Access => SubEntry.Access;

    public ObjectEntryDataType DataType => SubEntry.DataType;

    public bool IsPrivate => SubEntry.IsPrivate;

    public string Description =>
        string.IsNullOrEmpty(SubEntry.ParentEntry?.Name) || SubEntry.ParentEntry.Name == SubEntry.Name
            ? SubEntry.Name
            : $"{SubEntry.ParentEntry.Name} {SubEntry.Name}";

    public string Value { get; set; } = string.Empty;

    public string DefaultValue { get; }

    /// <summary>
    /// The raw value last read, as the device returned it.
    /// </summary>
    public long? LastReadValue { get; private set; }

    /// <summary>
    /// Takes a number read from the device: REAL32 as the float its bits hold, signed types with
    /// their sign, others as unsigned decimal.
    /// </summary>
    public void SetValueFromLong(long value)
    {
        SetLastReadValue(value);
        Value = DataType switch
        {
            ObjectEntryDataType.REAL32 => BitConverter.Int32BitsToSingle((int)value).ToString(CultureInfo.InvariantCulture),
            ObjectEntryDataType.I8 => ((sbyte)value).ToString(CultureInfo.InvariantCulture),
            ObjectEntryDataType.I16 => ((short)value).ToString(CultureInfo.InvariantCulture),
            ObjectEntryDataType.I32 => ((int)value).ToString(CultureInfo.InvariantCulture),
            ObjectEntryDataType.U8 or ObjectEntryDataType.BOOLEAN => ((byte)value).ToString(CultureInfo.InvariantCulture),
            ObjectEntryDataType.U16 or ObjectEntryDataType.N2 or ObjectEntryDataType.V2 or ObjectEntryDataType.X2 => ((ushort)value).ToString(CultureInfo.InvariantCulture),
            ObjectEntryDataType.U32 or ObjectEntryDataType.N4 or ObjectEntryDataType.X4 => ((uint)value).ToString(CultureInfo.InvariantCulture),
            _ => value.ToString(CultureInfo.InvariantCulture),
        };
    }

    public void SetLastReadValue(long value)
    {
        LastReadValue = value;
    }

    public OdAddress ToOdAddress() => new(Index, SubIndex);

    /// <summary>
    /// One line of the dump file: "0x1008:0x00=value // description".
    /// </summary>
    public string ToDumpFormattedString() => $"{IndexAsHex}:{SubIndexAsHex}={Value} // {Description}";

    public override string ToString() => $"{IndexAsHex}:{SubIndexAsHex} {Description}";
}
