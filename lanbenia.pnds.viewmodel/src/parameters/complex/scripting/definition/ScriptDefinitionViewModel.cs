/*
 * Holds a script's name and command list for editing, loading them from a
 * ScriptingButtonDefinition and building a new definition from the current values through
 * ToScript.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.model.persistance.tree.data;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.definition;

public class ScriptDefinitionViewModel : ObservableRecipient
{
    private string _name = string.Empty;

    public ScriptDefinitionViewModel()
    {
        Name = string.Empty;
        Commands = [];
    }

    public ScriptDefinitionViewModel(ScriptingButtonDefinition script)
    {
        Name = script.ScriptName;
        Commands = script.ScriptCode;
    }

    public string Name
    {
        get => _name;
        set
        {
            // Raises a change notification on every set, even when the value is unchanged;
            // Commands raises none.
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    public List<ScriptingCommand> Commands { get; set; }

    public ScriptingButtonDefinition ToScript()
    {
        return new ScriptingButtonDefinition
        {
            ScriptName = Name, 
            ScriptCode = Commands
        }; 
    }
}
