/*
 * Holds one ObjectDictionary at a time and builds it lazily: while the field is null, the
 * Dictionary property parses the common dictionary file on first use. UpdateOdXml and LoadOdXml
 * replace it with a system's dictionary and fall back to the common file when there is none.
 * SaveCommonOd rewrites that file and clears the field, so the next access reads it again.
 * Searches, item look-ups and OD tree groups are answered from whichever dictionary is current.
 */
using lanbenia.pnds.core;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.files;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.od;

/// <summary>
/// Keeps the object dictionary in use: the current system's device dictionary, else one read from
/// the common dictionary file (<see cref="ApplicationPaths.CommonOdFilePath"/>), and answers
/// look-ups and searches on it.
/// </summary>
public class ObjectDictionaryService : IObjectDictionaryService
{
    private ObjectDictionary _dictionary;

    public event EventHandler CommonOdSaved;

    /// <summary>
    /// A missing common file gives empty bytes and so a dictionary with no objects, never null;
    /// that empty dictionary stays cached until the field is reset.
    /// </summary>
    private ObjectDictionary Dictionary => _dictionary ??= new ObjectDictionary(LoadCommonOdAsBytes(), null, false);

    /// <summary>
    /// Items whose address "IIII:SS" (hex) or name starts with the command, ignoring case.
    /// </summary>
    public List<ObjectDictionaryItem> SearchForOdElements(string command)
    {
        // Every "0x" is removed, so "0x60A8:0x01" matches the address 60A8:01; an empty command
        // matches every item, since any string starts with "".
        string text = (command ?? string.Empty).Trim().Replace("0x", string.Empty, StringComparison.OrdinalIgnoreCase);
        return Dictionary.Objects
            .SelectMany(entry => entry.SubEntries)
            .Select(subEntry => new ObjectDictionaryItem(subEntry))
            .Where(item => $"{item.IndexStr}:{item.SubIndexStr}".StartsWith(text, StringComparison.OrdinalIgnoreCase)
                           || item.SubEntryName.StartsWith(text, StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    public bool UpdateOdXml(PnDSystem currentSystem)
    {
        // A system without a device dictionary leaves the field null, so the common file is loaded
        // instead; false means the result holds no objects.
        _dictionary = currentSystem?.SystemDevice?.DeviceDictionary;
        return Dictionary.Objects.Count > 0;
    }

    public bool LoadOdXml(SystemDataItem systemDataItem)
    {
        byte[] bytes = systemDataItem?.ObjectDictionary;
        // Marked custom; null or empty bytes fall back to the common file.
        _dictionary = bytes is { Length: > 0 } ? new ObjectDictionary(bytes, null, true) : null;
        return Dictionary.Objects.Count > 0;
    }

    /// <summary>
    /// Parses the dictionary XML; text that is no dictionary throws.
    /// </summary>
    public ObjectDictionaryFile ReadRaw(string content, PnDSystem currentSystem)
    {
        using var reader = new StringReader(content);
        return (ObjectDictionaryFile)new XmlSerializer(typeof(ObjectDictionaryFile)).Deserialize(reader);
    }

    public ObjectDictionaryItem LoadItem(ushort index, byte subindex)
    {
        ObjectSubEntryBase subEntry = Dictionary.GetObject(index, subindex);
        return subEntry == null ? null : new ObjectDictionaryItem(subEntry);
    }

    /// <summary>
    /// The item's data type; an unknown item counts as U32.
    /// </summary>
    public ObjectEntryDataType FindDataType(ushort index, byte subindex) =>
        Dictionary.GetObject(index, subindex)?.DataType ?? ObjectEntryDataType.U32;

    /// <summary>
    /// One group per entry with its sub-entries; private entries only in admin mode.
    /// </summary>
    public IEnumerable<OdItem> GetSelectableOdGroups()
    {
        // The iterator runs lazily, so IsAdminMode is read while the groups are enumerated, not
        // when this method is called.
        foreach (ObjectEntry entry in Dictionary.Objects.Where(e => IsOdItemAllowed(e.Index, e.IsPrivate, AppConfig.IsAdminMode)))
        {
            var group = new OdGroup(entry);
            foreach (ObjectSubEntryBase subEntry in entry.SubEntries)
            {
                group.Elements.Add(new OdElement(entry, subEntry));
            }

            yield return group;
        }
    }

    public IEnumerable<OdItem> GetSelectableOdElements(OdGroup odGroup) => odGroup.Elements;

    public bool IsOdItemAllowed(ushort index, bool isPrivate, bool allowPrivate) => !isPrivate || allowPrivate;

    public bool IsOdItemPrivate(ushort index, byte subIndex) => Dictionary.GetObject(index, subIndex)?.IsPrivate ?? false;

    public bool IsOdItemPrivate(IObjectDictionaryElement objectDictionaryElement) =>
        IsOdItemPrivate(objectDictionaryElement.Index, objectDictionaryElement.SubIndex);

    public string LoadCommonOdAsString() =>
        File.Exists(AppConfig.Paths.CommonOdFilePath) ? File.ReadAllText(AppConfig.Paths.CommonOdFilePath) : string.Empty;

    public byte[] LoadCommonOdAsBytes() => Encoding.UTF8.GetBytes(LoadCommonOdAsString());

    public void SaveCommonOd(ObjectDictionaryFile od)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(AppConfig.Paths.CommonOdFilePath)!);
        // Passing false overwrites any existing file.
        using (var writer = new StreamWriter(AppConfig.Paths.CommonOdFilePath, false, Encoding.UTF8))
        {
            new XmlSerializer(typeof(ObjectDictionaryFile)).Serialize(writer, od);
        }

        // Cleared before the event so handlers that read the dictionary get the saved file; any
        // system dictionary set earlier is dropped as well.
        _dictionary = null;
        CommonOdSaved?.Invoke(this, EventArgs.Empty);
    }
}
