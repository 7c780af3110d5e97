/*
 * Empty marker messages that ask guided startup to cancel or reset.
 */
namespace lanbenia.pnds.viewmodel.application.startup.guided;

public class GuidedStartupCancelRequestedMessage
{
}

public class GuidedStartupResetMessage
{
}
