/*
 * Requires a non-null NprjFile, throwing ArgumentNullException otherwise. Construction itself
 * stamps the file's LastTimeUsed with the current local time.
 */
using lanbenia.pnds.model.files;
using System;

namespace lanbenia.wpfbase.messages
{
    public class UpdateRecentFilesMessage
    {
        public UpdateRecentFilesMessage(NprjFile file)
        {
            File = file ?? throw new ArgumentNullException(nameof(file));
            File.LastTimeUsed = DateTime.Now;
        }

        public NprjFile File;
    }
}
