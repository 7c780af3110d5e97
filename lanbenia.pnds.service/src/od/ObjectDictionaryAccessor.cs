namespace lanbenia.pnds.service.od;

/// <summary>
/// Gives the device and the NanoJ generators the objects of a dictionary; the registry is the
/// set of objects the dictionary holds.
/// </summary>
public class ObjectDictionaryAccessor
{
    private readonly ObjectDictionary _dictionary;

    public ObjectDictionaryAccessor(ObjectDictionary dictionary)
    {
        _dictionary = dictionary;
    }

    public ObjectSubEntryBase GetObject(ushort index, byte subIndex) => _dictionary.GetObject(index, subIndex);

    public bool IsObjectInRegistry(ushort index, byte subIndex) => _dictionary.IsObjectExist(index, subIndex);
}
