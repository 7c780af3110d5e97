using System.Collections.Generic;

namespace lanbenia.pnds.model.parameters.complex.nanoj;

/// <summary>
/// The folder of a NanoJ project and its files.
/// </summary>
public class NanoJDirectory : NanoJItemIde
{
    /// <summary>
    /// The parameter name matches the stored Path, so a stored folder is read back through this
    /// constructor.
    /// </summary>
    public NanoJDirectory(string path)
    {
        Path = path;
    }

    public List<NanoJFile> Files { get; set; } = new();

    public void AddFile(NanoJFile file)
    {
        Files.Add(file);
    }
}
