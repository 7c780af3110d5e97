namespace lanbenia.pnds.service.tree
{
    /// <summary>
    /// Removes every property and collection changed subscriber of an object that is no longer
    /// shown.
    /// </summary>
    public static class PublisherExtensions
    {
        public static void RemoveSubscribers(this object publisher)
        {
            PropertyChangedPublisher.RemoveSubscribers(publisher);
        }
    }
}
