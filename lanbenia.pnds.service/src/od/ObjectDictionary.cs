/*
 * Deserializes dictionary XML bytes into ObjectEntry objects with their sub-entries and indexes
 * every sub-entry by its (index, subindex) pair for look-ups. Numbers, data types, access and PDO
 * mapping arrive as loose text and are normalised by the static parsers. Entries or sub-entries
 * whose index does not parse are dropped. After parsing, the constructor hands an accessor over
 * this instance to the comm object, if one is given. Supported device names, product codes and
 * software versions are read back from the per-device default values of three identity objects.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.files;
using lanbenia.pnds.model.files.od;
using lanbenia.pnds.model.od;
using lanbenia.pnds.service.operations;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.od;

/// <summary>
/// An object dictionary read from the dictionary XML (<see cref="ObjectDictionaryFile"/>). It hands
/// its accessor to the device it was made for. A default value "device=value;device2=value2"
/// holds one value per device name; any other text is the default for every device.
/// </summary>
public class ObjectDictionary
{
    /// <summary>
    /// Keyed by (index, subindex); a repeated address replaces the earlier sub-entry here, while
    /// Objects keeps both entries.
    /// </summary>
    private readonly Dictionary<(ushort, byte), ObjectSubEntryBase> _subEntries = new();

    public ObjectDictionary(byte[] input, IObjectDictionaryComm dictionaryComm, bool isCustom)
    {
        IsCustomOD = isCustom;
        // Objects must exist before AddEntry runs, since each parsed entry is appended to it.
        Objects = new List<ObjectEntry>();
        // Null or empty input yields an empty dictionary; malformed XML throws from XmlSerializer.
        if (input != null && input.Length > 0)
        {
            using var stream = new MemoryStream(input);
            var file = (ObjectDictionaryFile)new XmlSerializer(typeof(ObjectDictionaryFile)).Deserialize(stream);
            foreach (ObjectDictionaryEntry entry in file?.Entry ?? Array.Empty<ObjectDictionaryEntry>())
            {
                AddEntry(entry);
            }
        }

        // Registered after parsing so the accessor sees every entry; a null comm, as the service
        // passes, registers nothing.
        dictionaryComm?.SetObjectDictionaryAccessor(new ObjectDictionaryAccessor(this));
    }

    public bool IsCustomOD { get; }

    public List<ObjectEntry> Objects { get; }

    /// <summary>
    /// The sub-entry at this address, or null.
    /// </summary>
    public ObjectSubEntryBase GetObject(ushort index, byte subIndex) =>
        _subEntries.TryGetValue((index, subIndex), out ObjectSubEntryBase subEntry) ? subEntry : null;

    public bool IsObjectExist(ushort index, byte subIndex) => _subEntries.ContainsKey((index, subIndex));

    /// <summary>
    /// An unknown address gives a fresh empty dictionary, so callers can enumerate without null
    /// checks.
    /// </summary>
    public Dictionary<string, string> GetDefaultValues(OdAddress address) =>
        GetObject(address.Index, address.SubIndex)?.DefaultValues ?? new Dictionary<string, string>();

    /// <summary>
    /// The device names the dictionary is for: the device-name object's defaults and the device
    /// names that defaults are given for.
    /// </summary>
    public List<string> GetSupportedDevices()
    {
        // From 0x1008 both the values (names as defaults) and the keys (device names that defaults
        // are given for) are taken; from the other two objects only the keys. The empty key of an
        // all-device default is filtered out, so "N5=N5;C5=C5" at 0x1008 yields N5 and C5 once
        // each.
        Dictionary<string, string> names = GetDefaultValues(OdAddress.ManufacturerDeviceName_x1008_x00);
        return names.Values
            .Concat(names.Keys)
            .Concat(GetDefaultValues(OdAddress.ManufacturerSoftwareVersion_x100A_x00).Keys)
            .Concat(GetDefaultValues(OdAddress.ProductCode__x1018_x02).Keys)
            .Where(name => !string.IsNullOrEmpty(name))
            .Distinct()
            .ToList();
    }

    public List<uint> GetSupportedProductCodeValues()
    {
        List<uint> result = new();
        foreach (string text in GetDefaultValues(OdAddress.ProductCode__x1018_x02).Values)
        {
            // Codes are decimal unless written "0x..." or "...h"; text that does not parse is
            // skipped, and the cast keeps the low 32 bits.
            if (TryParseNumber(text, false, out long value))
            {
                result.Add((uint)value);
            }
        }

        return result;
    }

    /// <summary>
    /// Distinct runs on the parsed numbers, so "0x2A" and "42" show as one code, 42.
    /// </summary>
    public string GetSupportedProductCodesAsString() =>
        string.Join(", ", GetSupportedProductCodeValues().Distinct());

    public string GetSupportedSoftwareVersionsAsString() =>
        string.Join(", ", GetDefaultValues(OdAddress.ManufacturerSoftwareVersion_x100A_x00).Values.Distinct());

    private void AddEntry(ObjectDictionaryEntry xmlEntry)
    {
        // An entry whose index does not parse is dropped together with all its sub-entries.
        if (!TryParseNumber(xmlEntry.Index, true, out long index))
        {
            return;
        }

        List<ObjectSubEntryBase> subEntries = new();
        // ObjectEntry copies the list it is given, so sub-entries are added to entry.SubEntries
        // below, not to this local list.
        var entry = new ObjectEntry(this, (ushort)index, xmlEntry.Name ?? string.Empty, xmlEntry.Private, xmlEntry.ObjectCode,
            xmlEntry.MaxSubIndex, xmlEntry.Description, xmlEntry.Saveable, subEntries);
        foreach (ObjectDictionaryEntrySubEntry xmlSub in xmlEntry.SubEntry ?? Array.Empty<ObjectDictionaryEntrySubEntry>())
        {
            if (!TryParseNumber(xmlSub.Subindex, true, out long subIndex))
            {
                continue;
            }

            // A sub-entry without its own data type takes the entry's.
            ObjectEntryDataType dataType = ParseDataType(xmlSub.DataType ?? xmlEntry.DataType);
            // A bit length of 0 in the XML means the type's own length, which is itself 0 for
            // strings and domains.
            var info = new ObjectSubEntryBaseInfo
            {
                Parent = entry,
                SubIndex = (byte)subIndex,
                DataType = dataType,
                BitLength = xmlSub.BitLength != 0 ? xmlSub.BitLength : ValueConverter.GetDataTypeLength(dataType),
                Access = ParseAccess(xmlSub.Access),
                PdoMapping = ParsePdoMapping(xmlSub.PdoMapping),
                Name = xmlSub.Name ?? string.Empty,
                Unit = xmlSub.Unit ?? string.Empty,
                DefaultValues = ParseDefaultValues(xmlSub.DefaultValue),
            };
            // The value starts as the first default the dictionary yields, or null when there is
            // none.
            var subEntry = new ObjectSubEntry<string>(info.DefaultValues.Values.FirstOrDefault(), info);
            entry.SubEntries.Add(subEntry);
            _subEntries[(entry.Index, subEntry.SubIndex)] = subEntry;
        }

        Objects.Add(entry);
    }

    /// <summary>
    /// Reads "0x1A00" and "1A00h" as hex, plain digits as hex where hex is the rule (indices,
    /// type codes), else as decimal.
    /// </summary>
    private static bool TryParseNumber(string text, bool hex, out long value)
    {
        // Null or blank text gives false, with value 0.
        value = 0;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        text = text.Trim();
        // "0x1A00" and "1A00h" both read as 6656 whatever the hex flag; "1000" reads as 4096 with
        // hex set and as 1000 without it.
        if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            return long.TryParse(text[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
        }

        if (text.EndsWith("h", StringComparison.OrdinalIgnoreCase))
        {
            return long.TryParse(text[..^1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
        }

        return long.TryParse(text, hex ? NumberStyles.HexNumber : NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    private static Dictionary<string, string> ParseDefaultValues(string text)
    {
        var result = new Dictionary<string, string>();
        // Null gives an empty dictionary, while empty text reaches the else branch and gives {"":
        // ""}.
        if (text == null)
        {
            return result;
        }

        // "N5=1;C5=2" gives {N5: 1, C5: 2}, and "100" gives {"": 100}. If any part lacks '=', as
        // in "N5=1;7", the whole trimmed text becomes the all-device default. Parts split at their
        // first '=', so a value may contain '='; a repeated device name keeps its last value.
        string[] parts = text.Split(';', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 0 && parts.All(p => p.Contains('=')))
        {
            foreach (string part in parts)
            {
                int split = part.IndexOf('=');
                result[part[..split].Trim()] = part[(split + 1)..].Trim();
            }
        }
        else
        {
            result[string.Empty] = text.Trim();
        }

        return result;
    }

    /// <summary>
    /// Takes the type's name (U32, UNSIGNED32, ...) or its number (0x0007).
    /// </summary>
    private static ObjectEntryDataType ParseDataType(string text)
    {
        text = text?.Trim().ToUpperInvariant() ?? string.Empty;
        // Enum.TryParse also accepts digits and reads them as a decimal number; only when that is
        // no defined member are they tried again below as hex.
        if (Enum.TryParse(text, true, out ObjectEntryDataType parsed) && Enum.IsDefined(parsed))
        {
            return parsed;
        }

        // Null, unknown names and undefined codes all fall back to U32.
        return text switch
        {
            "INTEGER8" => ObjectEntryDataType.I8,
            "INTEGER16" => ObjectEntryDataType.I16,
            "INTEGER32" => ObjectEntryDataType.I32,
            "UNSIGNED8" => ObjectEntryDataType.U8,
            "UNSIGNED16" => ObjectEntryDataType.U16,
            "UNSIGNED32" => ObjectEntryDataType.U32,
            "VISIBLE_STRING" => ObjectEntryDataType.VS,
            "OCTET_STRING" => ObjectEntryDataType.OS,
            _ when TryParseNumber(text, true, out long code) && Enum.IsDefined((ObjectEntryDataType)code) => (ObjectEntryDataType)code,
            _ => ObjectEntryDataType.U32,
        };
    }

    /// <summary>
    /// Null or unrecognised access text maps to Unknown; "const" counts as read-only.
    /// </summary>
    private static ObjectAccess ParseAccess(string text) => text?.Trim().ToLowerInvariant() switch
    {
        "ro" or "const" or "readonly" => ObjectAccess.ReadOnly,
        "wo" or "writeonly" => ObjectAccess.WriteOnly,
        "rw" or "readwrite" => ObjectAccess.ReadWrite,
        "rwr" or "readwriteinput" => ObjectAccess.ReadWriteInput,
        "rww" or "readwriteidentical" => ObjectAccess.ReadWriteIdentical,
        _ => ObjectAccess.Unknown,
    };

    /// <summary>
    /// Null or unrecognised text maps to NOTMAPPABLE.
    /// </summary>
    private static ObjectPdoMapping ParsePdoMapping(string text) => text?.Trim().ToLowerInvariant() switch
    {
        "rx" or "rpdo" => ObjectPdoMapping.Rx,
        "tx" or "tpdo" => ObjectPdoMapping.Tx,
        "both" or "yes" or "optional" => ObjectPdoMapping.Both,
        _ => ObjectPdoMapping.NOTMAPPABLE,
    };
}
