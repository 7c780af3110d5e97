/*
 * Wraps a stored scripting button definition as a bindable object. The constructor copies the
 * caption, script name and command list from the definition, and each property setter then
 * notifies bound views. Running and Stopping are run-state flags that are not taken from the
 * definition, and both start false.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.model.storable;

namespace lanbenia.pnds.model.persistance.tree.data;

public class ScriptingButtonDefinitionViewModel : ObservableRecipient
{
    private bool _running;
    private bool _stopping;
    private string _caption = string.Empty;
    private string _scriptName = string.Empty;
    private List<ScriptingCommand> _scriptCode = [];

    public ScriptingButtonDefinitionViewModel(ScriptingButtonDefinition definition)
    {
        Caption = definition.Caption;
        ScriptName = definition.ScriptName;
        // Running is set to false here; Stopping is never assigned in the constructor and keeps
        // its field default, which is also false.
        Running = false;
        ScriptCode = definition.ScriptCode;
    }

    public string Caption
    {
        get => _caption;
        set
        {
            _caption = value;
            // The setter raises the notification on every assignment, even when the new value
            // equals the old one.
            OnPropertyChanged(nameof(Caption));
        }
    }

    public string ScriptName
    {
        get => _scriptName;
        set
        {
            _scriptName = value;
            OnPropertyChanged(nameof(ScriptName));
        }
    }

    public List<ScriptingCommand> ScriptCode
    {
        get => _scriptCode;
        set
        {
            // Only replacing the whole list raises a notification; adding or removing commands in
            // the current list does not.
            _scriptCode = value;
            OnPropertyChanged(nameof(ScriptCode));
        }
    }
    
    public bool Running
    {
        get => _running;
        set
        {
            _running = value;
            OnPropertyChanged(nameof(Running));
        }
    }
    
    public bool Stopping
    {
        get => _stopping;
        set
        {
            _stopping = value;
            OnPropertyChanged(nameof(Stopping));
        }
    }
}
