/*
 * Plain data holder for a name, a list of relative file names and an entry point string; each
 * starts empty rather than null.
 */
using System.Collections.Generic;

namespace lanbenia.pnds.service.modules.nanoj.legacy;
public class DataModelNanoJLegacy
{
    public string Name { get; set; } = string.Empty;
    public List<string> FilesRelativeNames { get; set; } = new();
    public string EntryPoint { get; set; } = string.Empty;
}
