/*
 * A subtype of the collection-changed message, so receivers can tell recent-file changes apart by
 * type.
 */
using lanbenia.pnds.model.files;
using System.Collections.ObjectModel;

namespace lanbenia.wpfbase.messages
{
    public class RecentFilesChangedMessage : NprjFileCollectionChangedMessage
    {
        public RecentFilesChangedMessage(ObservableCollection<NprjFile> recentFiles)
            : base(recentFiles)
        {
        }

    }
}
