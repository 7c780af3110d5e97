/*
 * One release note: its component, type and description.
 */
namespace lanbenia.pnds.service.files.objects;

public class ReleaseNote
{
    public string Component { get; set; }
    public string Type { get; set; }
    public string Description { get; set; }
}
