/*
 * Carries no data, so a receiver can react only to its type.
 */
namespace lanbenia.pnds.viewmodel.application.startup.guided;

public class MotorSelectionBackNavigationMessage {
}
