/*
 * Toolkit request message whose reply is an OpenFileDialogMessageResponse. The handler answers
 * with Reply. It carries an optional initial directory, an optional filter and a restore flag, all
 * read-only fields.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using lanbenia.pnds.viewmodel.messages.responses;

namespace lanbenia.pnds.viewmodel.messages;

public class OpenFileDialogMessage(
    string? initialDirectory,
    string? filter = null,
    bool restoreDirectory = false)
    : RequestMessage<OpenFileDialogMessageResponse>
{
    public readonly string? InitialDirectory = initialDirectory;
    public readonly string? Filter = filter;
    public readonly bool RestoreDirectory = restoreDirectory;
}
