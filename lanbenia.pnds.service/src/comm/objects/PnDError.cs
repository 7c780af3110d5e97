using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;

namespace lanbenia.pnds.service.comm.objects
{
    /// <summary>
    /// An error found in the project before values are sent: the data entry, its module entry and
    /// a description.
    /// </summary>
    public class PnDError
    {
        public DataEntryBase DataEntry { get; set; }

        public ModuleEntry ModuleEntry { get; set; }

        public string Description { get; set; } = string.Empty;
    }
}
