namespace lanbenia.pnds.model.enums;

/// <summary>
/// Access of an object dictionary entry; Unknown where the entry is not in the dictionary.
/// </summary>
public enum ObjectAccess
{
    Unknown = 0,
    ReadOnly,
    WriteOnly,
    ReadWrite,
    ReadWriteInput,
    ReadWriteIdentical
}
