/*
 * An example entry with id, title and description, its files held as one byte array.
 */
namespace lanbenia.pnds.service.files.objects;

public class NanoJExample
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public byte[] Files { get; set; }
}
