namespace lanbenia.pnds.service.tree;

/// <summary>
/// The forms a tree is serialized in: XML through the DataStructureManager, JSON through the
/// project's data items.
/// </summary>
public enum SerializationTypes
{
    Xml,
    Json
}
