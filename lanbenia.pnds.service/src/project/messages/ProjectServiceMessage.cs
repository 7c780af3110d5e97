namespace lanbenia.pnds.service.project.messages
{
    /// <summary>
    /// Tells the recipients what the project service did, for example that the bus settings were
    /// reset.
    /// </summary>
    public class ProjectServiceMessage
    {
        public ProjectServiceMessage(ProjectServiceMessageType messageType)
        {
            MessageType = messageType;
        }

        public ProjectServiceMessageType MessageType { get; }
    }
}
