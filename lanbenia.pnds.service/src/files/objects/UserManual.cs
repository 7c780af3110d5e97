/*
 * A user manual link with its culture and document type.
 */
namespace lanbenia.pnds.service.files.objects;

public class UserManual
{
    public string Culture { get; set; }
    public string DocumentUrl { get; set; }
    public string Type { get; set; }
}
