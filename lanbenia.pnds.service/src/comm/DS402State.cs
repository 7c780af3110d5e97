/*
 * DS402 drive states, numbered implicitly from zero and ending with Unknown.
 */
namespace lanbenia.pnds.service.comm;

public enum DS402State
{
    NotReadyToSwitchOn,
    SwitchOnDisabled,
    ReadyToSwitchOn,
    SwitchenOn,
    OperationEnabled,
    QuickStopActive,
    FaultReactionActive,
    Fault,
    Unknown,
}
