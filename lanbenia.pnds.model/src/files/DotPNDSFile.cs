using System.Collections.Generic;

namespace lanbenia.pnds.model.files
{
    /// <summary>
    /// Content of the user's .pnds.json file: the recently opened projects, newest first, and the
    /// last folders used per purpose (e.g. "OdXmlPath"). Both start empty, so a file without them
    /// reads as empty lists.
    /// </summary>
    public class DotPNDSFile
    {
        public List<NprjFile> recentFiles { get; set; } = new();
        public Dictionary<string, string> RecentPaths { get; set; } = new();
    }
}
