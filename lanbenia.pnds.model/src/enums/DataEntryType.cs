namespace lanbenia.pnds.model.enums;

/// <summary>
/// Kind of a data entry: a plain value, an object dictionary entry or raw bytes.
/// </summary>
public enum DataEntryType
{
    DataEntry = 0,
    ObjectDictionary,
    Blob
}
