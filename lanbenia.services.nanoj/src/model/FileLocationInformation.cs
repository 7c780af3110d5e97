/*
 * Immutable source position for a build message; when omitted, the line defaults to 1 and the
 * column to 0.
 */
namespace lanbenia.services.nanoj.model;

public class FileLocationInformation
{
    public FileLocationInformation(string filePath, int line = 1, int column = 0)
    {
        FilePath = filePath;
        Line = line;
        Column = column;
    }

    public string FilePath { get; }
    public int Line { get; }
    public int Column { get; }
}
