namespace lanbenia.pnds.viewmodel.application;

/// <summary>
/// Message class for triggering guided startup from project tree context menu
/// </summary>
public class GuidedStartupFromProjectTreeMessage
{
    /// <summary>
    /// Carries no data; receiving this message type is the whole signal to start guided setup from
    /// the project tree.
    /// </summary>
    public GuidedStartupFromProjectTreeMessage(){}
}
