/*
 * Immutable message carrying one detachable view model, fixed at construction.
 */
using lanbenia.pnds.viewmodel.modules;

namespace lanbenia.pnds.viewmodel.messages;

public class RemoveUserControlMessage(BaseDetachableViewModel parameterViewModel)
{
    public BaseDetachableViewModel ParameterViewModel { get; } = parameterViewModel;
}
