using System;

namespace lanbenia.pnds.model.files
{
    /// <summary>
    /// One project file (*.nprj) as the recent-files and template lists keep it: its path, the
    /// project name read from it, whether it is a template (and a built-in one), and when it was
    /// last used.
    /// </summary>
    public class NprjFile
    {
        public string FilePath { get; set; }
        public string ProjectName { get; set; }
        public bool IsTemplate { get; set; }
        public bool IsDefault { get; set; }
        public DateTime LastTimeUsed { get; set; }
    }
}
