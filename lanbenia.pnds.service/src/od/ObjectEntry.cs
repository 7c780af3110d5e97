/*
 * Holds one dictionary index with the metadata the parser gives it and a reference back to the
 * owning ObjectDictionary. Every property is fixed after construction except the contents of
 * SubEntries.
 */
using System.Collections.Generic;
using System.Linq;

namespace lanbenia.pnds.service.od;

/// <summary>
/// One entry (index) of an object dictionary with its sub-entries.
/// </summary>
public class ObjectEntry
{
    public ObjectEntry(ObjectDictionary dictionary, ushort index, string name, bool isPrivate, string objectCode,
        byte maxSubIndex, string description, string saveable, IEnumerable<ObjectSubEntryBase> subEntries)
    {
        Dictionary = dictionary;
        Index = index;
        Name = name;
        IsPrivate = isPrivate;
        ObjectCode = objectCode;
        MaxSubIndex = maxSubIndex;
        Description = description;
        Saveable = saveable;
        // Copies the sequence into a new list, and null gives an empty one, so the parser adds
        // sub-entries through SubEntries afterwards.
        SubEntries = subEntries?.ToList() ?? new List<ObjectSubEntryBase>();
    }

    public ObjectDictionary Dictionary { get; }

    public ushort Index { get; }

    public string Name { get; }

    public bool IsPrivate { get; }

    public string ObjectCode { get; }

    public byte MaxSubIndex { get; }

    public string Description { get; }

    public string Saveable { get; }

    public List<ObjectSubEntryBase> SubEntries { get; }
}
