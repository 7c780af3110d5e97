/*
 * Contract for control view models: a settable module entry, an optional data entry, and detaching
 * through IDetachable.
 */
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.viewmodel.modules;

namespace lanbenia.pnds.viewmodel
{
    public interface IBaseControlViewModel : IDetachable
    {
        ModuleEntry ModuleEntry { get; set; }

        DataEntryBase? DataEntry { get; }
    }
}
