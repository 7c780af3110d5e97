/*
 * A named group of NanoJVariable entries with a description, stored as Name, Descr and List, with
 * change notifications. It offers lookup by name within the group, an edit-state summary, a plain
 * text listing of its declarations and a deep copy.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace lanbenia.pnds.service.modules.nanoj.objects;

public class NanoJVariableArray : INotifyPropertyChanged
{
    /// <summary>
    /// A public auto property with no JsonIgnore, so Newtonsoft writes it. It defaults to true and
    /// raises no change notification.
    /// </summary>
    public bool IsExpanded { get; set; } = true;

    private string _name = string.Empty;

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

    private string _description = string.Empty;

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

    /// <summary>
    /// Null until set. GetVariableByName, ToCode and Clone iterate it without a null check.
    /// </summary>
    private ICollection<NanoJVariable> _variables;

    [JsonProperty("List")]
    public ICollection<NanoJVariable> Variables
    {
        get => _variables;
        set
        {
            if (_variables != value)
            {
                _variables = value;
                OnPropertyChanged(nameof(Variables));
            }
        }
    }

    public bool IsEditingAny
    {
        get
        {
            if(Variables != null)
                return Variables.Any(obj => obj.IsEditing);
            return false;
        }
    }

    /// <summary>
    /// Returns the first variable with exactly that name, or null if none matches. With duplicate
    /// names, only the first is reachable.
    /// </summary>
    public NanoJVariable GetVariableByName(string name)
    {
        return Variables.FirstOrDefault(variable => variable.Name == name);
    }

    /// <summary>
    /// Example: group "Motor" holding int speed //rpm gives ["//Motor", "int speed\t//rpm"].
    /// </summary>
    public ICollection<string> ToCode()
    {
        var listItems = new List<string>();
        listItems.Add("//"+Name);
        foreach (var item in Variables)
            listItems.Add(item.ToCodeLine());
        return listItems;
    }

    /// <summary>
    /// Variables are cloned into new objects. IsExpanded is not copied, so the copy starts
    /// expanded.
    /// </summary>
    public NanoJVariableArray Clone()
    {
        NanoJVariableArray clonedArray = new NanoJVariableArray();

        clonedArray.Name = this.Name;
        clonedArray.Description = this.Description;
        clonedArray.Variables = new List<NanoJVariable>();

        foreach (NanoJVariable val in this.Variables)
            clonedArray.Variables.Add(val.Clone(null) as NanoJVariable);

        return clonedArray;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string propertyName = "") 
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
