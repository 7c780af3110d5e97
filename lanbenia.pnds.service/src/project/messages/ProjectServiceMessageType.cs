/*
 * Message kinds for the project service: clearing a device or resetting communication settings.
 */
namespace lanbenia.pnds.service.project.messages
{
    public enum ProjectServiceMessageType
    {
        ClearDevice,
        ResetCommunicationSettings,
    }
}
