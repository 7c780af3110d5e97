using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.usermanagement;

namespace lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

/// <summary>
/// The jog panel drives the motor: it needs a connected device and no running NanoJ program.
/// A running system does not lock it, so a running jog can be stopped.
/// </summary>
public class StandardJogEditabilityStrategy
{
    public bool CheckEditability(ModuleEntry moduleEntry, IUserLevelService userLevelService, SystemState systemState)
    {
        return StandardEditability.CanEdit(userLevelService.CurrentUserRole, moduleEntry)
            && StandardEditability.IsConnected(systemState)
            && systemState != SystemState.NanoJProgram;
    }
}
