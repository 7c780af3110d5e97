using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.usermanagement;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

namespace lanbenia.pnds.viewmodel.application.visibility;
/// <summary>
/// Checks for the nanoJ controls; every one depends only on the user level service, so neither the
/// system state nor the bus affects them.
/// </summary>
public class NanoJEditabilityContext
{
    #region Private Fields

    private readonly IUserLevelService userLevelService;
    private StandardNanoJEditabilityStrategy editabilityStrategy;

    #endregion

    #region Constructor
    public NanoJEditabilityContext(IUserLevelService userLevelService) 
    {
        this.userLevelService = userLevelService;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Must be set before any check, otherwise the calls below throw on null.
    /// </summary>
    public void SetEditabilityStrategy(StandardNanoJEditabilityStrategy strategy)
    {
        editabilityStrategy = strategy;
    }

    /// <summary>
    /// This method performs the check for the nanoJ "Remove all Settings" context menu editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckRemoveAllSettingsContextMenuEditability()
    {
        return editabilityStrategy.CheckRemoveAllSettingsContextMenuEditability(userLevelService);
    }

    /// <summary>
    /// This method performs the check for the nanoJ "Project Name" textbox editability.
    /// </summary>
    /// <returns></returns>
    public bool CheckIsProjectNameEnabled()
    {
        // Exposed under a different name from the strategy method it calls.
        return editabilityStrategy.IsProjectNameTextBoxEnabled(userLevelService);
    }

    /// <summary>
    /// This method performs the check for the nanoJ "Build" Button Visibility.
    /// </summary>
    /// <returns></returns>
    public bool CheckIsBuildButtonVisible()
    {
        // A visibility check, even though it sits in an editability context.
        return editabilityStrategy.IsBuildButtonVisible(userLevelService);
    }

    #endregion
}
