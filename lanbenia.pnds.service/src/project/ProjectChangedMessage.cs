/*
 * A message type with no data, where its arrival alone is the signal.
 */
namespace lanbenia.pnds.service.project
{
    public class ProjectChangedMessage
    {
        public ProjectChangedMessage() { }
    }
}
