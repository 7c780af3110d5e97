using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.ui;
using lanbenia.pnds.service.usermanagement;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

namespace lanbenia.pnds.viewmodel.application.visibility;

/// <summary>
/// Answers editability questions for the bus settings controls; every check depends only on the
/// communication service, not on the user role.
/// </summary>
public class BusSettingsEditabilityContext
{

    #region Private Fields

    private readonly ICommService communicationService;
    private StandardBusSettingsEditabilityStrategy editabilityStrategy;

    #endregion

    #region Constructor
    public BusSettingsEditabilityContext(ICommService commService)
    {
        communicationService = commService;
    }




    #endregion

    #region Public methods

    /// <summary>
    /// Must be called before any check method, since the strategy field starts out null.
    /// </summary>
    public void SetEditabilityStrategy(StandardBusSettingsEditabilityStrategy strategy)
    {
        editabilityStrategy = strategy;
    }



    /// <summary>
    /// This method performs the check for the bus type combobox editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckBusTypeEditability()
    {
        // Every check hands the same communication service to the strategy, so the result follows
        // the current bus connection at the moment of the call.
        return editabilityStrategy.CheckBusTypeEditability(communicationService);
    }

    /// <summary>
    /// This method performs the check for the bus adapters combobox editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckAdaptersEditability()
    {
        return editabilityStrategy.CheckAdaptersEditability(communicationService);
    }

    /// <summary>
    /// This method performs the check for the bus adapters check button editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckScanAdaptersEditability()
    {
        return editabilityStrategy.CheckScanAdaptersEditability(communicationService);
    }

    /// <summary>
    /// This method performs the check for the bus baud rate combobox editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckBaudRateEditability()
    {
        return editabilityStrategy.CheckBaudRateEditability(communicationService);
    }

    /// <summary>
    /// This method performs the check for the scan devices button editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckScanDevicesEditability()
    {
        return editabilityStrategy.CheckScanDevicesEditability(communicationService);
    }

    /// <summary>
    /// This method performs the check for the system links editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckSystemLinksEditability()
    {
        // The system links check also rests on the communication service alone.
        return editabilityStrategy.CheckSystemLinksEditability(communicationService);
    }

    #endregion
}
