/*
 * Immutable message carrying a text and a title, both fixed at construction.
 */
namespace lanbenia.pnds.viewmodel.messages;

public class GuidedStartupNoticeMessage(string message, string title)
{
    public string Message { get; } = message;
    public string Title { get; } = title;
}
