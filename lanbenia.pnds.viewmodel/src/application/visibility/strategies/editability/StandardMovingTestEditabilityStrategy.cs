using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.ui;

namespace lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

/// <summary>
/// The moving test is set up while no process runs on the system; it is started on a connected
/// device and stopped while it runs.
/// </summary>
public class StandardMovingTestEditabilityStrategy
{
    public bool CheckOnceRadioButtonEditability(ModuleEntry moduleEntry, UIControlService controlService, SystemState systemState) => CanSetUp(moduleEntry, controlService, systemState);

    public bool CheckEndlessRadioButtonEditability(ModuleEntry moduleEntry, UIControlService controlService, SystemState systemState) => CanSetUp(moduleEntry, controlService, systemState);

    public bool CheckCyclesRadioButtonEditability(ModuleEntry moduleEntry, UIControlService controlService, SystemState systemState) => CanSetUp(moduleEntry, controlService, systemState);

    public bool CheckCyclesTextBoxEditability(ModuleEntry moduleEntry, UIControlService controlService, SystemState systemState) => CanSetUp(moduleEntry, controlService, systemState);

    /// <summary>
    /// Checks the role only; the system state is passed in but not read.
    /// </summary>
    public bool CheckIfUserCanEdit(ModuleEntry moduleEntry, UIControlService controlService, SystemState systemState) => StandardEditability.CanEdit(controlService.CurrentUserLevel, moduleEntry);

    /// <summary>
    /// These four read the state from the system object, so a null system throws a
    /// NullReferenceException here.
    /// </summary>
    public bool CheckPositionAbsoluteRadioButtonEditability(ModuleEntry moduleEntry, UIControlService controlService, PnDSystem system) => CanSetUp(moduleEntry, controlService, system.State);

    public bool CheckPositionRelativeRadioButtonEditability(ModuleEntry moduleEntry, UIControlService controlService, PnDSystem system) => CanSetUp(moduleEntry, controlService, system.State);

    public bool CheckVelocityRadioButtonEditability(ModuleEntry moduleEntry, UIControlService controlService, PnDSystem system) => CanSetUp(moduleEntry, controlService, system.State);

    public bool CheckTorqRadioButtonEditability(ModuleEntry moduleEntry, UIControlService controlService, PnDSystem system) => CanSetUp(moduleEntry, controlService, system.State);

    /// <summary>
    /// Start, reference, set position and the data grid run buttons also need a connected device.
    /// The other set-up controls work without one.
    /// </summary>
    public bool CheckStartButtonEditability(ModuleEntry moduleEntry, UIControlService controlService, SystemState systemState) => CanSetUp(moduleEntry, controlService, systemState) && StandardEditability.IsConnected(systemState);

    /// <summary>
    /// Checks only the state, not the role, so any user can stop a running test.
    /// </summary>
    public bool CheckStopButtonEditability(ModuleEntry moduleEntry, UIControlService controlService, PnDSystem system) => StandardEditability.IsRunning(system.State);

    public bool CheckReferenceButtonEditability(ModuleEntry moduleEntry, UIControlService controlService, SystemState systemState) => CanSetUp(moduleEntry, controlService, systemState) && StandardEditability.IsConnected(systemState);

    public bool CheckSetPositionButtonEditability(ModuleEntry moduleEntry, UIControlService controlService, SystemState systemState) => CanSetUp(moduleEntry, controlService, systemState) && StandardEditability.IsConnected(systemState);

    public bool CheckSetPositionTextBoxEditability(ModuleEntry moduleEntry, UIControlService controlService, SystemState systemState) => CanSetUp(moduleEntry, controlService, systemState);

    public bool CheckDataGridEditability(ModuleEntry moduleEntry, UIControlService controlService, SystemState systemState) => CanSetUp(moduleEntry, controlService, systemState);

    public bool CheckDataGridRunButonsEditability(ModuleEntry moduleEntry, UIControlService controlService, SystemState systemState) => CanSetUp(moduleEntry, controlService, systemState) && StandardEditability.IsConnected(systemState);

    public bool CheckContextMenuEditability(ModuleEntry moduleEntry, UIControlService controlService, SystemState systemState) => CanSetUp(moduleEntry, controlService, systemState);

    /// <summary>
    /// A NanoJ program running on the entry's system holds the moving test back.
    /// </summary>
    public static bool IsModuleEntryNanoJProgramRunning(ModuleEntry moduleEntry) => moduleEntry?.GetPnDSystem()?.IsNanoJProgramRunning ?? false;

    /// <summary>
    /// The rule every set-up control shares: a permitted role and no process Running. Undefined and
    /// Disconnected both pass.
    /// </summary>
    private static bool CanSetUp(ModuleEntry moduleEntry, UIControlService controlService, SystemState systemState)
    {
        return StandardEditability.CanEdit(controlService.CurrentUserLevel, moduleEntry) && !StandardEditability.IsRunning(systemState);
    }
}
