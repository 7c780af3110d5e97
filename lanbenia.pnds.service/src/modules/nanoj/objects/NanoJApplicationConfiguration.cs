/*
 * Holds an application configuration made of named enumerations and grouped global variables, read
 * and written with Newtonsoft.Json under short key names, and raises change notifications for data
 * binding. The duplicate-name checks look across both collections, so enumeration names and global
 * variable names share one name space. The flattened EnumValues and Variables views feed the
 * duplicate reports, InitVariables, the code generators and Merge. InitVariables links each
 * variable to the enumeration its ValueRefference names, so it should run after both collections
 * are filled. GenerateAppH and GenerateAppCpp emit a matching C++ header and source from the same
 * data; Clone deep-copies, while Merge pulls in another configuration's items by name.
 */
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace lanbenia.pnds.service.modules.nanoj.objects;

public class NanoJApplicationConfiguration : INotifyPropertyChanged
{
    public NanoJApplicationConfiguration()
    {
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Each instance gets a new value. It is a private field with no JsonProperty, so it is not
    /// serialised. ToString returns it, so two configurations with equal content still print
    /// differently.
    /// </summary>
    private readonly Guid id = Guid.NewGuid();

    [JsonProperty("Name")]
    public string Name
    {
        get => _name;
        set
        {
            // Notifies only on a real change, so assigning an equal string raises no
            // PropertyChanged. The other setters in this class follow the same pattern.
            if (_name != value)
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
    }
    private string _name = string.Empty;

    [JsonProperty("Version")]
    public string Version
    {
        get => _version;
        set
        {
            if (_version != value)
            {
                _version = value;
                OnPropertyChanged(nameof(Version));
            }
        }
    }
    private string _version = string.Empty;

    [JsonProperty("CDate")]
    public DateTime CreationDate
    {
        get => _creationDate;
        set
        {
            if (_creationDate != value)
            {
                _creationDate = value;
                OnPropertyChanged(nameof(CreationDate));
            }
        }
    }
    private DateTime _creationDate;

    [JsonProperty("Author")]
    public string Author
    {
        get => _author;
        set
        {
            if (_author != value)
            {
                _author = value;
                OnPropertyChanged(nameof(Author));
            }
        }
    }
    private string _author = string.Empty;

    /// <summary>
    /// The JSON key is AppGenVersion, not the property name, so changing the attribute changes
    /// which key is read and written.
    /// </summary>
    [JsonProperty("AppGenVersion")]
    public string ClassVersion
    {
        get => _classVersion;
        set
        {
            if (_classVersion != value)
            {
                _classVersion = value;
                OnPropertyChanged(nameof(ClassVersion));
            }
        }
    }
    private string _classVersion = string.Empty;


    [JsonProperty("AppEnums")]
    public ICollection<NanoJApplicationEnumerators> AppEnums
    {
        // The comparison is by reference. Assigning a different collection notifies even if its
        // contents are equal, and adding to the current collection in place raises nothing.
        get => _appEnums; set
        {
            if (_appEnums != value)
            {
                _appEnums = value;
                OnPropertyChanged(nameof(AppEnums));
            }
        }
    }
    /// <summary>
    /// Starts null until deserialisation or assignment. Only the duplicate checks and InitVariables
    /// test for null; EnumValues, the generators, Clone and Merge need it set.
    /// </summary>
    private ICollection<NanoJApplicationEnumerators> _appEnums;

    /// <summary>
    /// Returns true if the name is used by any enumeration or by any global variable. Enumeration
    /// member names are not checked. A null name gives false. Example: with enumeration "Mode" or a
    /// global "Mode", "Mode" gives true.
    /// </summary>
    public bool IsDuplicatedEnumeratorName(string enumeratorName)
    {
        if (enumeratorName != null)
        {
            if (AppEnums != null)
            {
                foreach (NanoJApplicationEnumerators enums in this.AppEnums)
                {
                    if (enumeratorName.Equals(enums.Name)) return true;
                }
            }
            if (ApplicationGlobals != null)
            {
                foreach (NanoJVariableArray globals in this.ApplicationGlobals)
                {
                    foreach (NanoJVariable globVar in globals.Variables)
                    {
                        if (enumeratorName.Equals(globVar.Name)) return true;
                    }
                }
            }
        }
        return false;
    }

    [JsonProperty("AppGlobals")]
    public ICollection<NanoJVariableArray> ApplicationGlobals {
        get => _applicationGlobals; set
        {
            if (_applicationGlobals != value)
            {
                _applicationGlobals = value;
                OnPropertyChanged(nameof(ApplicationGlobals));

            }
        }
    }

    private ICollection<NanoJVariableArray> _applicationGlobals;

    /// <summary>
    /// Checks the same two sets as IsDuplicatedEnumeratorName, in the other order, so both give the
    /// same answer for a given name.
    /// </summary>
    public bool IsDuplicatedVariableName( string variableName)
    {
        if (variableName != null)
        {
            if (ApplicationGlobals != null)
            {
                foreach (NanoJVariableArray globals in this.ApplicationGlobals)
                {
                    foreach (NanoJVariable globVar in globals.Variables)
                    {
                        if (variableName.Equals(globVar.Name)) return true;
                    }
                }
            }
            if (this.AppEnums != null)
            {
                foreach (NanoJApplicationEnumerators enums in this.AppEnums)
                {
                    if (variableName.Equals(enums.Name)) return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Builds a new list on every read, in enumeration order. Adding to the returned list does not
    /// change any enumeration, but its items are the live members.
    /// </summary>
    [JsonIgnore]
    public ICollection<NanoJEnumValue> EnumValues
    {
        get
        {
            List<NanoJEnumValue> list = new List<NanoJEnumValue>();
            foreach (NanoJApplicationEnumerators item in AppEnums)
            {
                list.AddRange(item.Variables);
            }
            return list;
        }
    }


    /// <summary>
    /// Like EnumValues, this is a new flat list of the live variables from every group, in group
    /// order, rebuilt on each read.
    /// </summary>
    [JsonIgnore]
    public ICollection<NanoJVariable> Variables
    {
        get
        {
            List<NanoJVariable> index = new List<NanoJVariable> ();
            foreach (NanoJVariableArray configsGlobal in this.ApplicationGlobals)
            {
                index.AddRange( configsGlobal.Variables);
            }
            return index;
        }
    }

    /// <summary>
    /// Lists each group name that occurs more than once, reported once. Example: groups A, B, A
    /// give ["A"].
    /// </summary>
    [JsonIgnore]
    public ICollection<string> DuplicatedVariableArrays
    {
        get
        {
            return ApplicationGlobals.GroupBy(global => global.Name)
                                     .Where(group => group.Count() > 1)
                                     .Select(group => group.Key)
                                     .ToList();
        }
    }

    /// <summary>
    /// Compares member names across all enumerations, so the same member name in two different
    /// enumerations counts as a duplicate.
    /// </summary>
    [JsonIgnore]
    public ICollection<string> DuplicatedEnumValues
    {
        get
        {
            return EnumValues.GroupBy(variable => variable.Name)
                         .Where(group => group.Count() > 1)
                         .Select(group => group.Key)
                         .ToList();
        }
    }

    /// <summary>
    /// Compares variable names across all groups, not just within one group.
    /// </summary>
    [JsonIgnore]
    public ICollection<string> DuplicatedVariables
    {
        get
        {
            return Variables.GroupBy(variable => variable.Name)
                         .Where(group => group.Count() > 1)
                         .Select(group => group.Key)
                         .ToList();
        }
    }


    /// <summary>
    /// For each variable whose ValueRefference equals an enumeration's name, shares that
    /// enumeration's member collection as AllowedValues and normalises Value to a member's Value. A
    /// match on either the member value or the member name counts. Example: members {Off,"0"} and
    /// {On,"1"}; Value "On" becomes "1"; Value "7" matches nothing and becomes "0", the first
    /// member. An empty enumeration leaves Value null.
    /// </summary>
    public void InitVariables()
    {
        if (AppEnums != null)
        {
            foreach (NanoJApplicationEnumerators enums in this.AppEnums)
            {
                // Variables is re-flattened for every enumeration. If two enumerations share a
                // name, the later one decides the variable's final state.
                foreach (NanoJVariable variable in Variables)
                {
                    if (variable.ValueRefference == enums.Name)
                    {
                        variable.AllowedValues = enums.Variables;
                        string? selectedValue = string.Empty;
                        selectedValue = enums.Variables.FirstOrDefault(v => v.Value == variable.Value || v.Name == variable.Value)?.Value ?? null;
                        variable.Value = selectedValue ?? enums.Variables.FirstOrDefault()?.Value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the header text with CRLF line ends. Globals come first as extern declarations under
    /// a group comment, then each enumeration with explicit member values, then the APP_INIT
    /// declaration. Example: DataType "int", Name "speed" gives "extern int speed;\t\t//  desc".
    /// Names, types and values are inserted verbatim.
    /// </summary>
    public string GenerateAppH()
    {
        string h_file = string.Empty;
        h_file += "// code generated, DO NOT CHANGE HERE\r\n";
        h_file += "#pragma once\r\n\r\n";

        h_file += "//Declaration of AppGlobals and Enums\r\n\r\n\r\n";
        foreach (NanoJVariableArray globals in this.ApplicationGlobals)
        {
            h_file += $"//Group(name: {globals.Name}, {globals.Description})\r\n";
            foreach (NanoJVariable varible in globals.Variables)
            {
                h_file += $"extern {varible.DataType} {varible.Name};\t\t//  {varible.Description}\r\n";
            }
            h_file += "\r\n";
        }
        foreach (NanoJApplicationEnumerators enums in this.AppEnums)
        {
            // The doubled brace in the interpolated string writes a single "{".
            h_file += $"\r\nenum {enums.Name}{{\t\t\t\t// {enums.Description}\r\n";

            foreach (NanoJEnumValue value in enums.Variables)
            {
                h_file += $"\t{value.Name} = {value.Value},\t\t// {value.Description}\r\n";
            }
            h_file += "};\r\n";
        }
        h_file += "\r\n";
        // The header ends here with no trailing newline.
        h_file += $"extern void APP_INIT();";
        return h_file;
    }

    /// <summary>
    /// Builds the source file. It includes "app.h", defines each global without an initializer (the
    /// value appears only in the trailing comment), then assigns every global inside the APP_INIT
    /// body, group by group.
    /// </summary>
    public string GenerateAppCpp()
    {
        string cpp_file = string.Empty;
        cpp_file += "// code generated, DO NOT CHANGE HERE\r\n";
        cpp_file += "#include \"app.h\"\r\n\r\n";

        cpp_file += "// Definition of App Globals\r\n";
        foreach (NanoJVariableArray globals in this.ApplicationGlobals)
        {
            cpp_file += $"//Group(name: {globals.Name}, {globals.Description})\r\n";
            foreach (NanoJVariable varible in globals.Variables)
            {
                cpp_file += $"{varible.DataType} {varible.Name};\t\t// = {varible.Value}, {varible.Description}\r\n";
            }
            cpp_file += "\r\n";
        }

        cpp_file += "// Initialisation of App Globals\r\n\r\n";

        cpp_file += $"void APP_INIT(){{";
        foreach (NanoJVariableArray globals in this.ApplicationGlobals)
        {
            cpp_file += $"\r\n\t//Group(name: {globals.Name}, {globals.Description})\r\n";
            foreach (NanoJVariable varible in globals.Variables)
            {
                // A combo-box variable holds a member value, so the member name is written
                // instead. The lookup uses the enumeration named by ValueRefference, falling back to
                // the first member with that value in any enumeration.
                if (varible.ControlType == enums.NanoJVisualComponents.NG_CombBox)
                {
                    string? elementName = this.AppEnums.FirstOrDefault(e => e.Name == varible.ValueRefference)?.Variables.FirstOrDefault(value => value.Value == varible.Value)?.Name
                        ?? this.EnumValues.ToList().Find(value => value.Value == varible.Value)?.Name;
                    // Example: Value "1" with member {On,"1"} writes "\tmode = On;". If no member
                    // has that value, elementName is null and nothing is written after "=".
                    cpp_file += $"\t{varible.Name} = {elementName};\t//{varible.Description}\r\n";
                }
                else
                    cpp_file += $"\t{varible.Name} = {varible.Value};\t\t//{varible.Description}\r\n";
            }
        }
        // Writes "};" with the closing brace escaped; no newline follows.
        cpp_file += $"}};";
        return cpp_file;
    }

    /// <summary>
    /// Pretty-prints compact JSON by text replacement rather than parsing. The same characters
    /// inside string values are rewritten too. A second pass breaks the line after the nearest tab
    /// before each ":[" sequence.
    /// </summary>
    public static string FormatString(string json)
    {
        string output = json.Replace("[", "[\r\n\t").Replace("],", "],\r\n").Replace("\",\"", "\",\t\t\"").Replace(":{", ":{\r\n").Replace("}]", "}]\r\n").
            Replace("},{", "},\r\n\t{").Replace("]},", "]\r\n\t},").Replace(",\t",",\r\n\t").Replace("\"NanoJFile\"", "\t\"NanoJFile\"");

        int index = 0;
        List<int> listIndex = new List<int>();
        // IndexOf returns -1 after the last match. That -1 is appended once and removed just after
        // the loop. The search starts at index + 1, so position 0 is never examined.
        while (index != -1)
        {
            index = output.IndexOf(":[", index + 1);
            listIndex.Add(index);
        }
        listIndex.Remove(-1);

        index = 0;
        List<int> listNewLines = new List<int>();
        foreach (int item in listIndex)
        {
            // Scans backwards from the ":[" to the nearest tab. If there is none, no break is
            // recorded for that array.
            for (int i = item; i > -1; i--)
            {
                if (output[i] == '\t')
                {
                    listNewLines.Add(i);
                    break;
                }
            }
        }

        // Inserting from the last position back to the first keeps the earlier recorded indexes
        // valid, because each insert only shifts text after it.
        for (int i = listNewLines.Count - 1; i >= 0; i--)
        {
            output = output.Insert(listNewLines[i] + 1, "\r\n\t ");
        }
        return output;
    }

    /// <summary>
    /// The copy gets the new name, version "1.00", the current local time and a new id. Author and
    /// ClassVersion are kept, and every enumeration and group is copied with its own Clone, so
    /// nothing is shared. Both collections must be non-null.
    /// </summary>
    public NanoJApplicationConfiguration Clone(string newName)
    {
        var output = new NanoJApplicationConfiguration();

        output.Name = newName;
        output.Version = "1.00";
        output.CreationDate = DateTime.Now;
        output.Author = this.Author;
        output.ClassVersion = this.ClassVersion;

        output.AppEnums = new List<NanoJApplicationEnumerators>();
        output.ApplicationGlobals = new List<NanoJVariableArray>();

        this.AppEnums.ToList().ForEach(value => output.AppEnums.Add(value.Clone() as NanoJApplicationEnumerators));
        this.ApplicationGlobals.ToList().ForEach(value => output.ApplicationGlobals.Add(value.Clone() as NanoJVariableArray));

        return output;
    }

    /// <summary>
    /// Enumerations and groups missing here by name are added by reference, not cloned, so they
    /// stay shared with the other configuration. Their members whose names are already used here
    /// are removed from them first.
    /// </summary>
    public void Merge(NanoJApplicationConfiguration configuration)
    {
        foreach (NanoJApplicationEnumerators enums in configuration.AppEnums)
        {
            // Matching is by exact name. An existing enumeration is extended rather than replaced.
            var baseEnums = AppEnums.FirstOrDefault(e => e.Name == enums.Name);
            if (baseEnums == null)
            {
                foreach (NanoJEnumValue clash in enums.Variables.Where(v => EnumValues.Any(e => e.Name == v.Name)).ToList())
                    enums.Variables.Remove(clash);
                AppEnums.Add(enums);
                baseEnums = enums;
            }
            // For an enumeration just added, its members are already in EnumValues, so nothing is
            // added here. For an existing one, a member is added by reference only if no
            // enumeration here uses its name yet. EnumValues is rebuilt each time, so of two equal
            // names in the incoming list only the first is added.
            foreach (NanoJEnumValue value in enums.Variables)
            {
                if (EnumValues.FirstOrDefault(eValue => eValue.Name == value.Name) == null)
                {
                    baseEnums.Variables.Add(value);
                }
            }
        }

        foreach (NanoJVariableArray apGlobal in configuration.ApplicationGlobals)
        {
            // Groups follow the same rules as enumerations, matched by name against
            // ApplicationGlobals and checked against the flattened Variables.
            var baseArray = ApplicationGlobals.FirstOrDefault(global => global.Name == apGlobal.Name);
            if (baseArray == null)
            {
                foreach (NanoJVariable clash in apGlobal.Variables.Where(v => Variables.Any(e => e.Name == v.Name)).ToList())
                    apGlobal.Variables.Remove(clash);
                ApplicationGlobals.Add(apGlobal);
                baseArray = apGlobal;
            }
            foreach (NanoJVariable variable in apGlobal.Variables)
            {
                if (Variables.FirstOrDefault(eValue => eValue.Name == variable.Name) == null)
                {
                    baseArray.Variables.Add(variable);
                }
            }
        }
    }
    /// <summary>
    /// Returns the per-instance id, not Name.
    /// </summary>
    public override string ToString()
    {
        return id.ToString();
    }
}
