/*
 * Lists the guided startup stages from Initial to ProjectCreation, and the three motor selection
 * kinds.
 */
namespace lanbenia.pnds.viewmodel.application.startup.guided;

public enum GuidedStartupScreenStage
{
    Initial,
    Autoscan,
    DeviceSelection,
    MotorSelection,
    TemplateSelection,
    ProjectCreation,
}

public enum MotorSelectionKind
{
    LanbeniaMotor,
    ThirdPartyMotor,
    NoMotor,
}
