using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.application.areas.navigation;

namespace lanbenia.pnds.viewmodel.parameters.complex.nanoj;

/// <summary>
/// Control of a NanoJ program entry in the project tree. Selecting it hands its NanoJ module entry to
/// the NanoJ variables panel (UCNanoJVariablesControlsViewModel), which shows that entry's settings.
/// </summary>
public class PrototypeNanoJControlViewModel : UCBaseViewModel
{
    public PrototypeNanoJControlViewModel(NanoJComplexParameterModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) : base(moduleEntry, parentViewModel)
    {
        NanoJModuleEntry = moduleEntry;
    }

    public NanoJComplexParameterModuleEntry NanoJModuleEntry { get; }
}
