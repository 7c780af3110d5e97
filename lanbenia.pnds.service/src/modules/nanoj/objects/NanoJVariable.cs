/*
 * A global variable entry that adds a data type string for the generated C++, a control type
 * stored by its enum member name, and the name of an enumeration it refers to. HasValueRefference
 * is true for the combo-box control type. AllowedValues is filled from outside with the referenced
 * enumeration's members and is not stored in JSON.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace lanbenia.pnds.service.modules.nanoj.objects;

public sealed class NanoJVariable : NanoJValueBase
{

    private string _dataType = string.Empty;

    [JsonProperty("DType")]
    public string DataType
    {
        get => _dataType;
        set
        {
            if (_dataType != value)
            {
                _dataType = value;
                OnPropertyChanged(nameof(DataType));
            }
        }
    }

    private enums.NanoJVisualComponents _controlType;

    /// <summary>
    /// StringEnumConverter stores the enum member's name, so renaming a member changes what the
    /// JSON reads and writes.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [JsonProperty("CType")]
    public enums.NanoJVisualComponents ControlType
    {
        get => _controlType;
        // Notifies on every assignment. It also notifies HasValueRefference, because that property
        // is derived from this one.
        set
        {
            _controlType = value;
            OnPropertyChanged(nameof(ControlType));
            OnPropertyChanged(nameof(HasValueRefference));
        }
    }

    private string _valueRefference = string.Empty;

    [JsonProperty("VRef")]
    public string ValueRefference
    {
        get => _valueRefference;
        set
        {
            if (_valueRefference != value)
            {
                _valueRefference = value;
                OnPropertyChanged(nameof(ValueRefference));
            }
        }
    }

    /// <summary>
    /// Starts as an empty list. InitVariables replaces it with the enumeration's own collection, so
    /// the two share one object.
    /// </summary>
    [JsonIgnore]
    public ICollection<NanoJEnumValue> AllowedValues { get; set; } = new List<NanoJEnumValue>();

    public bool HasValueRefference
        => ControlType == enums.NanoJVisualComponents.NG_CombBox;


    /// <summary>
    /// Example: DataType "int", Name "speed", Description "rpm" gives "int speed\t//rpm", with no
    /// semicolon.
    /// </summary>
    public string ToCodeLine()
        => $"{DataType} {Name}\t//{Description}";

    /// <summary>
    /// If the source is some other NanoJValueBase, the base fields are still copied but the result
    /// is false.
    /// </summary>
    protected override bool CopyProperties(NanoJValueBase nanoJValueBase)
    {
        if (base.CopyProperties(nanoJValueBase))
        {
            if (nanoJValueBase is NanoJVariable nanoJVariable)
            {
                DataType = nanoJVariable.DataType;
                ControlType = nanoJVariable.ControlType;
                ValueRefference = nanoJVariable.ValueRefference;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// AllowedValues and IsEditing are not copied, so a new copy starts with an empty AllowedValues
    /// list.
    /// </summary>
    public override NanoJValueBase Clone(NanoJValueBase nanoJValueBase = null)
    {
        NanoJVariable output = nanoJValueBase as NanoJVariable ?? new NanoJVariable();

        output.Name = this.Name;
        output.Description = this.Description;
        output.Value = this.Value;
        output.Visible = this.Visible;
        output.Enabled = this.Enabled;

        output.DataType = this.DataType;
        output.ControlType = this.ControlType;
        output.ValueRefference = this.ValueRefference;

        return output;
    }
}
