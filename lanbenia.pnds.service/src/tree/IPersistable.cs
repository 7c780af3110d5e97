using lanbenia.pnds.model.persistance;

namespace lanbenia.pnds.service.tree;

/// <summary>
/// A tree object that is saved through its data item (part 002's persistance classes): reading
/// DataObject writes the object into the item, setting it reads the object back from the item.
/// </summary>
public interface IPersistable
{
    DataItem DataObject { get; set; }
}
