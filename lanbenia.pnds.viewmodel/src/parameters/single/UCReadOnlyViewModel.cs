/*
 * Read-only parameter view model that adds nothing to UCBaseOdViewModel; its constructor only
 * passes the module entry and parent through.
 */
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.viewmodel.application.areas.navigation;

namespace lanbenia.pnds.viewmodel.parameters.single
{
    public class UCReadOnlyViewModel : UCBaseOdViewModel
    {
        public UCReadOnlyViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) : base(moduleEntry,
            parentViewModel)
        {
        }
    }
}
