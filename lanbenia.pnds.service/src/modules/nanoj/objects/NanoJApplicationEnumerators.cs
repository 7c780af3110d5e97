/*
 * Represents one named enumeration: a description and a collection of NanoJEnumValue members,
 * stored as Name, Descr and List, with change notifications. IsEditingAny reports whether any
 * member is in edit mode. IsDuplicatedEnumValue checks member names within this enumeration only,
 * and Clone copies the enumeration with new member objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace lanbenia.pnds.service.modules.nanoj.objects;

public class NanoJApplicationEnumerators : INotifyPropertyChanged
{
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
    /// Null until set. IsEditingAny and IsDuplicatedEnumValue return false on null, but Clone
    /// iterates it directly.
    /// </summary>
    private ICollection<NanoJEnumValue> _variables;

    [JsonProperty("List")]
    public ICollection<NanoJEnumValue> Variables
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

    /// <summary>
    /// Computed on each read from the members' IsEditing; no PropertyChanged is raised for this
    /// property.
    /// </summary>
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
    /// Uses string.Equals(string), an exact, case-sensitive ordinal comparison. A null name or
    /// missing list gives false.
    /// </summary>
    public bool IsDuplicatedEnumValue(string enumValueName)
    {
        if(Variables != null)
        {
            if (enumValueName != null)
                return Variables.Any(obj => obj.Name.Equals(enumValueName));
        }
        return false;
    }
    
    /// <summary>
    /// Each member goes through NanoJEnumValue.Clone(null), so the copy owns new members. Edit
    /// state and event subscribers are not carried over.
    /// </summary>
    public NanoJApplicationEnumerators Clone()
    {
        NanoJApplicationEnumerators clonedEnumerator = new NanoJApplicationEnumerators();

        clonedEnumerator.Name = this.Name;
        clonedEnumerator.Description = this.Description;
        clonedEnumerator.Variables = new List<NanoJEnumValue>();

        foreach (NanoJEnumValue val in this.Variables)
            clonedEnumerator.Variables.Add(val.Clone(null) as NanoJEnumValue);

        return clonedEnumerator;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

}
