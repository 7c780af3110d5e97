/*
 * Extends the base control contract with a read-only parent ModuleEntryTreeViewModel that may be
 * null.
 */
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.modules;

namespace lanbenia.pnds.viewmodel
{
    public interface IUserControlViewModel : IBaseControlViewModel, IDetachable
    {
        ModuleEntryTreeViewModel? ParentViewModel { get; }
    }
}
