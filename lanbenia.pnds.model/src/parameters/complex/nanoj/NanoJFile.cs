using Newtonsoft.Json;

namespace lanbenia.pnds.model.parameters.complex.nanoj;

/// <summary>
/// A source file of a NanoJ project. Name, path, content and the main file flag are stored with
/// the project; the editor state (unsaved content, rename in progress) is not.
/// </summary>
public class NanoJFile : NanoJItemIde
{
    private bool _isMainFile;
    private bool _onRenaming;
    private string _temporaryName = string.Empty;

    /// <summary>
    /// The saved text of the file.
    /// </summary>
    public string Content { get; set; } = string.Empty;

    /// <summary>
    /// The file the build starts from; a project has one.
    /// </summary>
    public bool IsMainFile
    {
        get => _isMainFile;
        set
        {
            _isMainFile = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// The text as edited and not saved yet.
    /// </summary>
    [JsonIgnore]
    public string UpdatedContent { get; set; } = string.Empty;

    /// <summary>
    /// True while the user edits the name; the new name is kept in TemporaryName until then.
    /// </summary>
    [JsonIgnore]
    public bool OnRenaming
    {
        get => _onRenaming;
        set
        {
            _onRenaming = value;
            NotifyPropertyChanged();
        }
    }

    [JsonIgnore]
    public string TemporaryName
    {
        get => _temporaryName;
        set
        {
            _temporaryName = value;
            NotifyPropertyChanged();
        }
    }
}
