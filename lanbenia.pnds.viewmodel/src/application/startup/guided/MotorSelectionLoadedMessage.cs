/*
 * Has no members, so the type itself is the whole signal.
 */
namespace lanbenia.pnds.viewmodel.application.startup.guided;

public class MotorSelectionLoadedMessage {
}
