/*
 * Yes/no radio group view model with no logic of its own; it derives from UCBaseViewModel and
 * forwards the module entry and parent.
 */
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.viewmodel.application.areas.navigation;

namespace lanbenia.pnds.viewmodel.parameters.single
{
    public class UCYesNoRadioGroupViewModel : UCBaseViewModel
    {
        public UCYesNoRadioGroupViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) :
            base(moduleEntry, parentViewModel)
        {
        }
    }
}
