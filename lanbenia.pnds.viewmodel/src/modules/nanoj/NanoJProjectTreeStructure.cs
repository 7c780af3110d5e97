using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.model.parameters.complex.nanoj;
using lanbenia.pnds.viewmodel.modules.nanoj.codeeditor;

namespace lanbenia.pnds.viewmodel.modules.nanoj;

/// <summary>
/// Defines the structure of the NanoJ project file tree view.
/// </summary>
public partial class NanoJProjectTreeStructure : ObservableRecipient, IRecipient<NanoJFileContentChangedMessage>
{
    [ObservableProperty] private NanoJFile _file = null!;

    [ObservableProperty] private int _indentationLevel;

    [ObservableProperty] private bool _isDirectory;

    [ObservableProperty] private bool _isFileModified;

    [ObservableProperty] private string _updatedFileContent = string.Empty;

    [ObservableProperty] private bool _isEnabled = true;

    /// <summary>
    /// Defines the structure of the NanoJ file tree view.
    /// </summary>
    /// <param name="fileOrFolder">File or folder shown by this entry.</param>
    /// <param name="indentationLevel">Indentation level of this entry in the tree.</param>
    public NanoJProjectTreeStructure(NanoJItemIde fileOrFolder, int indentationLevel)
    {
        // Activating registers this entry for messenger broadcasts; without it Receive is never
        // called.
        IsActive = true;

        if (fileOrFolder is NanoJFile file)
        {
            // File must be set before the content, because the content change hook reads
            // File.Content.
            File = file;
            UpdatedFileContent = file.Content;
        }
        else
        {
            IsDirectory = true;
        }

        IndentationLevel = indentationLevel;
    }

    /// <summary>
    /// Sets the <see cref="IsFileModified"/> to <see langword="true"/>, if the content of the file is different from
    /// the updated one.
    /// </summary>
    private void UpdateIsFileModified()
    {
        IsFileModified = File.Content != UpdatedFileContent;
    }

    /// <summary>
    /// Updates the file content, in case of a change.
    /// </summary>
    /// <param name="message">Message with the new file content.</param>
    public void Receive(NanoJFileContentChangedMessage message)
    {
        // Every entry receives every change message, so edits to other files are ignored.
        if (message.File != File)
        {
            return;
        }

        UpdatedFileContent = message.Content;
        File.UpdatedContent = message.Content;
    }

    public void Save()
    {
        File.Content = UpdatedFileContent;
        // Needed here, since UpdatedFileContent did not change and its hook will not fire; leaves
        // IsFileModified false.
        UpdateIsFileModified();
    }

    partial void OnFileChanged(NanoJFile? oldValue, NanoJFile newValue)
    {
        // Any entry holding a file is not a directory.
        IsDirectory = false;
    }

    partial void OnUpdatedFileContentChanged(string? oldValue, string newValue)
    {
        UpdateIsFileModified();
    }
}
