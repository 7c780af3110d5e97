/*
 * A release with a required version and a description defaulting to empty.
 */
namespace lanbenia.pnds.service.files.objects;

public class Release
{
    public required string Version { get; set; }
    public string Description { get; set; } = string.Empty;
}
