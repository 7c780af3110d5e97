/*
 * Browser content given either as a URL, the default, or as HTML text.
 */
namespace lanbenia.pnds.service.files.objects;

public class BrowserContentInformation
{
    public bool IsUrl { get; set; } = true;
    public string Url { get; set; } = string.Empty;
    public string HtmlContent { get; set; } = string.Empty;
}
