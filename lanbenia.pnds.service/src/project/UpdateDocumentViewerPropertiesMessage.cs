namespace lanbenia.pnds.service.project
{
    /// <summary>
    /// Sent when the document viewer's documents changed, so the tree shows them again.
    /// </summary>
    public class UpdateDocumentViewerPropertiesMessage
    {
    }
}
