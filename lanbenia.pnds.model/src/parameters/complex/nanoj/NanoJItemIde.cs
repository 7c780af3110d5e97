using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace lanbenia.pnds.model.parameters.complex.nanoj;

/// <summary>
/// A file or folder of a NanoJ project as the editor shows it; changes are announced, so the
/// project tree follows renames.
/// </summary>
public abstract class NanoJItemIde : INotifyPropertyChanged
{
    private string _name = string.Empty;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Name
    {
        get => _name;
        set
        {
            _name = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Path of the item inside the project workspace.
    /// </summary>
    public string Path { get; set; } = string.Empty;

    protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
