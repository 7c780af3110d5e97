using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.ui;
using lanbenia.pnds.service.usermanagement;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

namespace lanbenia.pnds.viewmodel.application.visibility;

/// <summary>
/// Checks for the moving test controls; unlike the other contexts it uses the UI control service
/// instead of the user level service.
/// </summary>
public class MovingTestEditabilityContext
{

    #region Private Fields

    private readonly ModuleEntry moduleEntry;
    private readonly UIControlService controlService;
    private readonly PnDSystem system;

    private StandardMovingTestEditabilityStrategy editabilityStrategy;

    #endregion

    #region Constructor
    public MovingTestEditabilityContext(ModuleEntry moduleEntry, UIControlService controlService)
    {
        this.moduleEntry = moduleEntry;
        this.controlService = controlService;

        // Captured once per context; every check below reads from this same system.
        system = moduleEntry.GetPnDSystem();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Must be called before any check; no default strategy exists.
    /// </summary>
    public void SetEditabilityStrategy(StandardMovingTestEditabilityStrategy strategy)
    {
        editabilityStrategy = strategy;
    }

    /// <summary>
    /// This method performs the check for the "Once" Radio Button editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckOnceRadioButtonEditability()
    {
        // Most checks pass only the system State; the position, velocity, torque and stop checks
        // pass the whole system, because their strategy methods take more than the state.
        return editabilityStrategy.CheckOnceRadioButtonEditability(moduleEntry, controlService, system.State);
    }

    /// <summary>
    /// This method performs the check for the "Endless" Radio Button editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckEndlessRadioButtonEditability()
    {
        return editabilityStrategy.CheckEndlessRadioButtonEditability(moduleEntry, controlService, system.State);
    }

    /// <summary>
    /// This method performs the check for the "Cycles" Radio Button editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckCyclesRadioButtonEditability()
    {
        return editabilityStrategy.CheckCyclesRadioButtonEditability(moduleEntry, controlService, system.State);
    }

    /// <summary>
    /// This method performs the check for the "Cycles" TextBox editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckCyclesTextBoxEditability()
    {
        return editabilityStrategy.CheckCyclesTextBoxEditability(moduleEntry, controlService, system.State);
    }

    /// <summary>
    /// This method performs the check whether the user can edit.
    /// </summary>
    /// <returns></returns>
    public bool CheckIfUserCanEdit()
    {
        return editabilityStrategy.CheckIfUserCanEdit(moduleEntry, controlService, system.State);
    }

    /// <summary>
    /// This method performs the check for the "Absolute" Radio Button editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckPositionAbsoluteRadioButtonEditability()
    {
        // Gets the full system object, not just its state.
        return editabilityStrategy.CheckPositionAbsoluteRadioButtonEditability(moduleEntry, controlService, system);
    }

    /// <summary>
    /// This method performs the check for the "Relative" Radio Button editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckPositionRelativeRadioButtonEditability()
    {
        return editabilityStrategy.CheckPositionRelativeRadioButtonEditability(moduleEntry, controlService, system);
    }

    /// <summary>
    /// This method performs the check for the "Velocity" Radio Button editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckVelocityRadioButtonEditability()
    {
        return editabilityStrategy.CheckVelocityRadioButtonEditability(moduleEntry, controlService, system);
    }

    /// <summary>
    /// This method performs the check for the "Torque" Radio Button editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckTorqRadioButtonEditability()
    {
        return editabilityStrategy.CheckTorqRadioButtonEditability(moduleEntry, controlService, system);
    }

    /// <summary>
    /// This method performs the check for the "Start" Button editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckStartButtonEditability()
    {
        return editabilityStrategy.CheckStartButtonEditability(moduleEntry, controlService, system.State);
    }

    /// <summary>
    /// This method performs the check for the "Stop" Button editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckStopButtonEditability()
    {
        // The stop check gets the full system, while the start check only gets its state, so the
        // two checks are not mirror images.
        return editabilityStrategy.CheckStopButtonEditability(moduleEntry, controlService, system);
    }

    /// <summary>
    /// This method performs the check for the "Reference" Button editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckReferenceButtonEditability()
    {
        return editabilityStrategy.CheckReferenceButtonEditability(moduleEntry, controlService, system.State);
    }

    /// <summary>
    /// This method performs the check for the "SetPosition" Button editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckSetPositionButtonEditability()
    {
        return editabilityStrategy.CheckSetPositionButtonEditability(moduleEntry, controlService, system.State);
    }

    /// <summary>
    /// This method performs the check for the "SetPosition" TextBox editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckSetPositionTextBoxEditability()
    {
        return editabilityStrategy.CheckSetPositionTextBoxEditability(moduleEntry, controlService, system.State);
    }

    /// <summary>
    /// This method performs the check for the DataGrid editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckDataGridEditability()
    {
        return editabilityStrategy.CheckDataGridEditability(moduleEntry, controlService, system.State);
    }

    /// <summary>
    /// This method performs the check for the "Run" Buttons in the DataGrid editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckDataGridRunButonsEditability()
    {
        return editabilityStrategy.CheckDataGridRunButonsEditability(moduleEntry, controlService, system.State);
    }

    /// <summary>
    /// The context menu check uses the same inputs as the state-based checks above.
    /// </summary>
    public bool CheckContextMenuEditability()
    {
        return editabilityStrategy.CheckContextMenuEditability(moduleEntry, controlService, system.State);
    }

    #endregion
}
