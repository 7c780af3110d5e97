using System;

namespace lanbenia.pnds.model.files
{
    /// <summary>
    /// A project file (.nprj) as the recent files and template lists show it.
    /// </summary>
    public class NprjFile
    {
        public string FilePath { get; set; }
        public string ProjectName { get; set; }
        public bool IsTemplate { get; set; }

        /// <summary>
        /// True for the templates that come with the program, false for the user's own.
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// When the project was last opened or saved.
        /// </summary>
        public DateTime LastTimeUsed { get; set; }
    }
}
