/*
 * Shared base for enumeration members and variables: Name, Description, Value (JSON key "val"),
 * and Visible and Enabled as integers, all notifying on change. It also runs an edit session.
 * EditModeCommand takes a snapshot with the subclass's Clone, UndoChangesCommand writes the
 * snapshot back through CopyProperties, and SaveChangesCommand drops it. IsEditing tracks which
 * state applies.
 */
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace lanbenia.pnds.service.modules.nanoj.objects;

public abstract class NanoJValueBase : INotifyPropertyChanged
{
    private string _value = string.Empty;

    [JsonProperty("Name")]
    public string Name
    {
        get => _name;
        set
        {
            if (_name != value)
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
    }
    private string _name = string.Empty;

    [JsonProperty("Descr")]
    public string Description
    {
        get => _description;
        set
        {
            if (_description != value)
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
    }
    private string _description = string.Empty;

    [JsonProperty("val")]
    public string Value
    {
        get => _value;
        set
        {
            if (_value != value)
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
    }


    private int _visible;

    [JsonProperty("vis")]
    public int Visible
    {
        get => _visible;
        set
        {
            if (_visible != value)
            {
                _visible = value;
                OnPropertyChanged(nameof(Visible));
            }
        }
    }


    private int _enabled;

    [JsonProperty("en")]
    public int Enabled
    {
        get => _enabled;
        set
        {
            if (_enabled != value)
            {
                _enabled = value;
                OnPropertyChanged(nameof(Enabled));
            }
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    private bool _isEditing;
    /// <summary>
    /// Unlike the other setters, this one notifies on every assignment, even when the value is
    /// unchanged.
    /// </summary>
    public bool IsEditing
    {
        get => _isEditing; set
        {
            _isEditing = value;
            OnPropertyChanged(nameof(IsEditing));
        }
    }

    /// <summary>
    /// Each read creates a new RelayCommand; a binding keeps whichever instance it read.
    /// </summary>
    public ICommand EditModeCommand => new RelayCommand(OnEditModeCommand);
    private void OnEditModeCommand()
    {
        _clonedObject = Clone();
        IsEditing = true;
    }
    public ICommand UndoChangesCommand => new RelayCommand(OnUndoChangesCommand);
    /// <summary>
    /// If no snapshot exists, CopyProperties returns false and nothing is restored, but IsEditing
    /// still becomes false.
    /// </summary>
    private void OnUndoChangesCommand()
    {
        CopyProperties(_clonedObject);
        IsEditing = false;
    }
    public ICommand SaveChangesCommand => new RelayCommand(OnSaveChangesCommand);
    private void OnSaveChangesCommand()
    {
        _clonedObject = null;
        IsEditing = false;
    }

    /// <summary>
    /// With a matching target instance, the fields are written into it; otherwise a new instance is
    /// created.
    /// </summary>
    public abstract NanoJValueBase Clone(NanoJValueBase nanoJValueBase = null);
    
    /// <summary>
    /// Returns false and changes nothing for null. Overrides add their own fields and report true
    /// only when those were copied too.
    /// </summary>
    protected virtual bool CopyProperties (NanoJValueBase nanoJValueBase)
    {
        if (nanoJValueBase != null)
        {
            Name = nanoJValueBase.Name;
            Description = nanoJValueBase.Description;
            Value = nanoJValueBase.Value;
            Visible = nanoJValueBase.Visible;
            Enabled = nanoJValueBase.Enabled;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Holds the snapshot between edit and save. Undo leaves it in place, so a second undo restores
    /// the same state.
    /// </summary>
    private NanoJValueBase _clonedObject;

}
