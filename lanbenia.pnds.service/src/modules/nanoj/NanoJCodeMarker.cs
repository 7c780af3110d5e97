/*
 * Holds one build diagnostic's file name, line, text and lowercase severity, which defaults to
 * "info".
 */
namespace lanbenia.pnds.service.modules.nanoj;

public class NanoJCodeMarker
{
    public string FilePath { get; set; }
    public int CodeLine { get; set; }
    public string Message { get; set; }
    public string Type { get; set; } = "Info".ToLower();
}
