/*
 * Plain holder pairing a name with its raw byte content.
 */
namespace lanbenia.pnds.service.tree.helpers;

public class NameContentModel
{
    public string Name { get; set; }
    public byte[] Content { get; set; }
}
