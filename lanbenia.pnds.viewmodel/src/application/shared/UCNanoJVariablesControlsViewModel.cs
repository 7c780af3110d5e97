/*
 * Edits the variable groups, variables, enumerators and enum values of one configuration of a
 * NanoJ module entry, and writes them back on request. Loading takes the entry from the project
 * service, picks the configuration at SelectedSettingsID, clones it as a backup and fills the
 * bindable group and enumerator collections. The add and remove commands then change that
 * configuration in place and raise CurrentNanoJSettingsChanged. Apply writes the configuration
 * list back to the entry, sends ApplyNanoJSettingsMessage and takes a fresh backup, while Reset
 * puts a clone of that backup back into the list and reloads. The selection setters move
 * PropertyChanged handlers, so that edits to a selected item also raise the change event.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.service.modules.nanoj.enums;
using lanbenia.pnds.service.modules.nanoj.objects;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.pnds.viewmodel.parameters.complex.nanoj;
using lanbenia.techbase.general;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.application.shared;

public class UCNanoJVariablesControlsViewModel :
    ObservableRecipient,
    IRecipient<ChangePropertiesMessage>,
    IRecipient<OpenNanoJPropertiesMessage>
{
    #region fields

    /// <summary>
    /// Bound to the enabled state of the view; LoadNanoJSettings sets it to true only when a
    /// configuration to edit was found.
    /// </summary>
    private bool _isEnabledUC = true;
    private readonly IProjectService _projectService;
    private readonly IDialogMessage _dialogMessageService;
    /// <summary>
    /// Choices offered for a variable's DataType: each key is the type keyword stored on the
    /// variable, and the value is the text shown to the user. New variables start with the "int"
    /// key.
    /// </summary>
    private readonly IEnumerable<KeyValuePair<object, string>> _availableDataTypes =
    [
        new("int", "32-bit signed integer"),
        new("uint", "32-bit unsigned integer"),
        new("short", "16-bit signed integer"),
        new("ushort", "16-bit unsigned integer"),
        new("sbyte", "8-bit signed integer"),
        new("byte", "8-bit unsigned integer"),
        new("bool", "true or false"),
    ];
    private NanoJComplexParameterModuleEntry? _nanoJModuleEntry;
    private List<NanoJApplicationConfiguration>? _allConfigurations;
    /// <summary>
    /// The configuration that is edited in place. It is the same object as the element of
    /// _allConfigurations at the entry's SelectedSettingsID, so edits reach the list without
    /// copying.
    /// </summary>
    private NanoJApplicationConfiguration? _configurationsToEdit;
    /// <summary>
    /// Clone taken at load and after each Apply; Reset restores from it, and Reset does nothing
    /// while it is null.
    /// </summary>
    private NanoJApplicationConfiguration? _configurationsBackup;
    private ObservableCollection<NanoJVariableArray>? _nanoJAppGroups;
    private ObservableCollection<NanoJApplicationEnumerators>? _nanoJAppEnums;
    private NanoJVariableArray? _selectedNanoJGroup;
    private NanoJVariable? _selectedNanoJControl;
    private NanoJApplicationEnumerators? _selectedNanoJEnumerator;
    private NanoJEnumValue? _selectedNanoJValueEnum;

    #endregion fields
    public UCNanoJVariablesControlsViewModel()
    {
        // Setting IsActive on an ObservableRecipient calls OnActivated, which by default registers
        // this instance for both IRecipient message types it implements.
        IsActive = true;
        _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
        _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
        // Loads at once, so the view shows the project's current entry as soon as it is built.
        LoadNanoJSettings();
    }

    #region store nanoj settings

    /// <summary>
    /// Store the current NanoJ Module Entry.
    /// </summary>
    private void StoreNanoJSettings()
    {
        if (_nanoJModuleEntry != null &&
            _allConfigurations != null)
        {
            // Puts the possibly edited configuration list back on the entry held by this view
            // model.
            _nanoJModuleEntry.AllNanoJSettings = _allConfigurations;

            // The modified flag is set on the project service's current entry, which may differ
            // from _nanoJModuleEntry.
            _projectService.CurrentNanoJModuleEntry.IsModified = true;
        }
    }


    #endregion store nanoj settings

    #region load nanoj settings

    /// <summary>
    /// Load the current NanoJ Module Entry.
    /// </summary>
    private void LoadNanoJSettings()
    {
        // The entry always comes from the project service here, whatever _nanoJModuleEntry held
        // before the call.
        _nanoJModuleEntry = _projectService.CurrentNanoJModuleEntry;

        if (_nanoJModuleEntry == null) return;

        _allConfigurations = _nanoJModuleEntry.AllNanoJSettings;

        // load configurations to edit
        _configurationsToEdit = _allConfigurations?.ElementAtOrDefault(_nanoJModuleEntry.SelectedSettingsID);

        // clear all variables
        SelectedNanoJControl = null;
        // Setting each selection to null through its property also detaches this view model's
        // PropertyChanged handler from the previously selected item.
        SelectedNanoJValueEnum = null;
        SelectedNanoJGroup = null;
        SelectedNanoJEnumerator = null;
        NanoJAppGroups = null;
        NanoJAppEnums = null;

        if (_configurationsToEdit != null)
        {
            // clone the current configuration
            _configurationsBackup = _configurationsToEdit.Clone(_configurationsToEdit.Name);

            // load the NanoJ variables data
            NanoJAppGroups = new ObservableCollection<NanoJVariableArray>(_configurationsToEdit.ApplicationGlobals);
            // Selects the first group, or null when the configuration has no groups.
            SelectedNanoJGroup = NanoJAppGroups.FirstOrDefault();
            SelectedNanoJControl = null;

            // load the NanoJ enumerators data
            NanoJAppEnums = new ObservableCollection<NanoJApplicationEnumerators>(_configurationsToEdit.AppEnums);
            SelectedNanoJEnumerator = NanoJAppEnums.FirstOrDefault();
            SelectedNanoJValueEnum = null;
        }
        else
        {
            // With nothing to edit, all state is dropped and the view gets empty lists, so Apply,
            // Reset and the add commands do nothing until a configuration loads.
            _configurationsBackup = null;
            NanoJAppGroups = [];
            NanoJAppEnums = [];

            _nanoJModuleEntry = null;
            _allConfigurations = null;
            _configurationsToEdit = null;
        }

        // enable the UC
        IsEnabledUC = !(_configurationsToEdit == null);
    }

    #endregion load nanoj settings
    #region CurrentNanoJSettingsChanged

    /// <summary>
    /// Raised after each add or remove and after edits to the selected items; subscribers are told
    /// that the edited configuration has changed.
    /// </summary>
    public event NanoJUserSettingsEventHandler? CurrentNanoJSettingsChanged;
    private void OnNanoJSettingsChanged()
    {
        // notify the subscribers
        CurrentNanoJSettingsChanged?.Invoke();
    }

    #endregion CurrentNanoJSettingsChanged

    #region commands

    /// <summary>
    /// Each read of a command property builds a new RelayCommand around the same private method.
    /// </summary>
    public ICommand ApplyNanoJSettingsCommand => new RelayCommand(ApplyNanoJSettings);

    /// <summary>
    /// Apply the current NanoJ Module Entry.
    /// </summary>
    private void ApplyNanoJSettings()
    {
        // store the settings
        if (_nanoJModuleEntry != null)
        {
            // Write the edits back first, so the message below carries an entry that holds the
            // current configuration list.
            StoreNanoJSettings();

            // send message to refresh nanoJ parameters in the nanoJ App control
            Messenger.Send(new ApplyNanoJSettingsMessage(_nanoJModuleEntry));

            // replace the old backup with the newly applied NanoJ settings
            _configurationsBackup = _configurationsToEdit?.Clone(_configurationsToEdit.Name);
        }
    }

    public ICommand ResetNanoJSettingsCommand => new RelayCommand(ResetNanoJSettings);

    /// <summary>
    /// Reset the current NanoJ Module Entry.
    /// </summary>
    private void ResetNanoJSettings()
    {
        // store the settings
        if (_nanoJModuleEntry != null)
        {
            // Index of the configuration slot being edited; it must be below the list count for
            // the restore below to run.
            var moduleEntryConfigToReset = _nanoJModuleEntry.SelectedSettingsID;

            // Reset restores the backup made by the last Apply or LoadNanoJSettings, and does
            // nothing while no backup exists.
            if (_configurationsBackup != null &&
                _allConfigurations != null &&
                _allConfigurations.Count > moduleEntryConfigToReset)
            {
                // reset its selected settings
                _configurationsToEdit = _configurationsBackup.Clone(_configurationsBackup.Name);
                // A clone of the backup, not the backup itself, replaces the list slot, so edits
                // made after the reset are not made on the backup object.
                _allConfigurations[moduleEntryConfigToReset] = _configurationsToEdit;

                // store nano settings
                StoreNanoJSettings();

                // clear the backup
                _configurationsBackup = null;

                // Reloading rebuilds the collections and selections from the restored
                // configuration and takes a new backup of it.
                LoadNanoJSettings();                

                // apply the reset
                ApplyNanoJSettings();

                // clone the reset
                _configurationsBackup = _configurationsToEdit.Clone(_configurationsToEdit.Name);
            }
        }
    }

    public ICommand AddNewNanoJGroupCommand => new RelayCommand(OnAddNewNanoJGroup);

    /// <summary>
    /// Add a new Group.
    /// </summary>
    private void OnAddNewNanoJGroup()
    {
        // Needs a loaded configuration; with none, the command does nothing.
        if (_configurationsToEdit?.ApplicationGlobals == null) return;

        // create a new group
        var newGroupName = $"NewVariableArray";
        var newGroupDescription = $"New NanoJ Variable Array";

        // check for duplicated group
        var count = 0;
        // Finds a free name by appending a counter. For example, if "NewVariableArray" and
        // "NewVariableArray1" exist, count goes to 1 and then 2, and the group is named
        // "NewVariableArray2". The string comparison is case-sensitive.
        while (_configurationsToEdit.ApplicationGlobals.Any(group => group.Name.Equals(newGroupName)))
        {
            count++;
            newGroupName = $"NewVariableArray{count}";
            newGroupDescription = $"New NanoJ Variable Array ({count})";
            // After 10 taken names the user is told and the loop stops; the group is still added,
            // using the name from the last attempt, "NewVariableArray10".
            if (count >= 10)
            {
                _dialogMessageService.ShowInfo("Please change the repeating group names.", "New Group");
                break;
            }
        }

        // create the new group
        var newVariableArray = new NanoJVariableArray
        {
            Name = newGroupName,
            Description = newGroupDescription,
            Variables = []
        };

        // add the new group
        _configurationsToEdit.ApplicationGlobals.Add(newVariableArray);

        // notify collection changed
        OnNanoJSettingsChanged();

        // refresh nanoJ application globals
        NanoJAppGroups = new ObservableCollection<NanoJVariableArray>(_configurationsToEdit.ApplicationGlobals);
        // The collection is rebuilt rather than changed, so the bound list sees the new group,
        // which is then selected.
        SelectedNanoJGroup = newVariableArray;
    }

    public ICommand RemoveNanoJGroupCommand => new RelayCommand(OnRemoveNanoJGroup);

    /// <summary>
    /// Remove the selected group.
    /// </summary>
    private void OnRemoveNanoJGroup()
    {
        // remove the selected item
        if (HasSelectedGroup)
        {
            // Deletion only happens after the user confirms in a yes/no dialog.
            if (_dialogMessageService.ShowQuestion("Are you sure you want to delete the selected NanoJ group?",
                    "Delete NanoJ Group"))
            {
                _configurationsToEdit.ApplicationGlobals.Remove(SelectedNanoJGroup);

                // notify collection changed
                OnNanoJSettingsChanged();

                // refresh nanoJ application globals
                NanoJAppGroups = new ObservableCollection<NanoJVariableArray>(_configurationsToEdit.ApplicationGlobals);
                // Selects the first remaining group, or null when the last one was removed.
                SelectedNanoJGroup = NanoJAppGroups.FirstOrDefault();
            }
        }
    }

    public ICommand AddNewNanoJControlCommand => new RelayCommand(OnAddNewNanoJControl);

    /// <summary>
    /// Add a new Control.
    /// </summary>
    private void OnAddNewNanoJControl()
    {
        // check if null
        if (SelectedNanoJGroup?.Variables == null) return;

        // create a new control
        var newVariableName = $"NewVariable";
        var newVariableDescription = $"New NanoJ Variable";

        // check for duplicated variable name
        var count = 0;
        // The name is checked against the whole edited configuration, not only the selected group;
        // the counter scheme and the stop after 10 attempts are the same as for groups.
        while (_configurationsToEdit.IsDuplicatedVariableName(newVariableName))
        {
            count++;
            newVariableName = $"NewVariable{count}";
            newVariableDescription = $"New NanoJ Variable ({count})";
            if (count >= 10)
            {
                _dialogMessageService.ShowInfo("Please change the repeating variable names.", "New Variable");
                break;
            }
        }

        // create the new control
        var newVariable = new NanoJVariable
        {
            Name = newVariableName,
            Description = newVariableDescription,
            DataType = "int",
            Value = "0",
            ControlType = NanoJVisualComponents.NG_TextBox,
            Visible = 1,
            Enabled = 1
        };

        // add the new control to the selected group
        SelectedNanoJGroup.Variables.Add(newVariable);

        // notify collection changed
        OnNanoJSettingsChanged();

        // refresh the variables of nanoJApplicationControl
        var currentGroup = SelectedNanoJGroup;
        // Setting null and then the same group raises PropertyChanged twice, so the views bound to
        // the group re-read its Variables list, which was changed in place.
        SelectedNanoJGroup = null;
        SelectedNanoJGroup = currentGroup;
        // Selects the newly created variable so it can be edited at once.
        SelectedNanoJControl = newVariable;
    }

    public ICommand RemoveNanoJControlCommand => new RelayCommand(OnRemoveNanoJControl);

    /// <summary>
    /// Remove the selected control.
    /// </summary>
    private void OnRemoveNanoJControl()
    {
        // remove the selected item
        if (HasSelectedControl)
        {
            if (_dialogMessageService.ShowQuestion("Are you sure you want to delete the selected NanoJ control?",
                    "Delete NanoJ Control"))
            {
                // HasSelectedControl only checks the variable selection; the variable is removed
                // from the currently selected group.
                SelectedNanoJGroup.Variables.Remove(SelectedNanoJControl);

                // notify collection changed
                OnNanoJSettingsChanged();

                // refresh the variables of nanoJApplicationControl
                var currentGroup = SelectedNanoJGroup;
                SelectedNanoJGroup = null;
                SelectedNanoJGroup = currentGroup;
                // Selects the first variable left in the group, or null when the group is now
                // empty.
                SelectedNanoJControl = SelectedNanoJGroup?.Variables.FirstOrDefault();
            }
        }
    }

    public ICommand AddNewNanoJEnumeratorCommand => new RelayCommand(OnAddNewNanoJEnumerator);

    /// <summary>
    /// Add a new Enumerator.
    /// </summary>
    private void OnAddNewNanoJEnumerator()
    {
        // Needs a loaded configuration with an enumerator list.
        if (_configurationsToEdit?.AppEnums == null) return;

        // create a new enumerator
        var newEnumName = $"NewEnumerator";
        var newEnumDescription = $"New NanoJ Enumerator";

        // check for duplicated enumerator name
        var count = 0;
        // Finds a free enumerator name with the same counter scheme and the same stop after 10
        // attempts as for groups.
        while (_configurationsToEdit.IsDuplicatedEnumeratorName(newEnumName))
        {
            count++;
            newEnumName = $"NewEnumerator{count}";
            newEnumDescription = $"New NanoJ Enumerator ({count})";
            if (count >= 10)
            {
                _dialogMessageService.ShowInfo("Please change the repeating enumerator names.", "New Enumerator");
                break;
            }
        }

        // create the new enumerator
        var newEnumerator = new NanoJApplicationEnumerators
        {
            Name = newEnumName,
            Description = newEnumDescription,
            Variables = []
        };

        // add the new enumerator
        _configurationsToEdit.AppEnums.Add(newEnumerator);

        // notify collection changed
        OnNanoJSettingsChanged();

        // refresh nanoJ application enumerators
        NanoJAppEnums = new ObservableCollection<NanoJApplicationEnumerators>(_configurationsToEdit.AppEnums);
        // The collection is rebuilt so the bound list picks up the new enumerator, which is then
        // selected.
        SelectedNanoJEnumerator = newEnumerator;
    }

    public ICommand RemoveNanoJEnumeratorCommand => new RelayCommand(OnRemoveNanoJEnumerator);

    /// <summary>
    /// Remove the selected enumerator.
    /// </summary>
    private void OnRemoveNanoJEnumerator()
    {
        // remove the selected item
        if (HasSelectedEnumerator)
        {
            if (_dialogMessageService.ShowQuestion("Are you sure you want to delete the selected NanoJ enumerator?",
                    "Delete Enumerator"))
            {
                // Runs only after the user confirms; removes the enumerator from the edited
                // configuration.
                _configurationsToEdit.AppEnums.Remove(SelectedNanoJEnumerator);

                // notify collection changed
                OnNanoJSettingsChanged();

                // refresh nanoJ application enumerators
                NanoJAppEnums = new ObservableCollection<NanoJApplicationEnumerators>(_configurationsToEdit.AppEnums);
                // Selects the first remaining enumerator, or null when none are left.
                SelectedNanoJEnumerator = NanoJAppEnums.FirstOrDefault();
            }
        }
    }

    public ICommand AddNewNanoJValueCommand => new RelayCommand(OnAddNewNanoJValue);

    /// <summary>
    /// Add a new Value.
    /// </summary>
    private void OnAddNewNanoJValue()
    {
        // check if null
        if (SelectedNanoJEnumerator?.Variables == null) return;

        // create a new value to the selected variable
        var newValueName = $"NewEnumValue";
        var newValueDescription = "New Enum Value";

        // check for duplicated value name
        var count = 0;
        // The duplicate check is scoped to the selected enumerator, so other enumerators may have
        // values with the same name.
        while (SelectedNanoJEnumerator.IsDuplicatedEnumValue(newValueName))
        {
            count++;
            newValueName = $"NewEnumValue{count}";
            newValueDescription = $"New Enum Value ({count})";
            if (count >= 10)
            {
                _dialogMessageService.ShowInfo("Please change the repeating value of the enumerator.", "New Value");
                break;
            }
        }

        // create the new value for enumerator
        var newEnumeratorValue = new NanoJEnumValue
        {
            Name = newValueName,
            Description = newValueDescription,
            Value = SelectedNanoJEnumerator.Variables.Count.ToString(),
            Enabled = 1,
            Visible = 1
        };

        // add the new value along with the enumerator
        SelectedNanoJEnumerator.Variables.Add(newEnumeratorValue);

        // notify collection changed
        OnNanoJSettingsChanged();

        // refresh the properties in UI
        var currentEnumerator = SelectedNanoJEnumerator;
        // Null and then the same enumerator forces bound views to re-read its Variables list,
        // which was changed in place.
        SelectedNanoJEnumerator = null;
        SelectedNanoJEnumerator = currentEnumerator;
        SelectedNanoJValueEnum = newEnumeratorValue;
    }

    public ICommand RemoveNanoJValueCommand => new RelayCommand(OnRemoveNanoJValue);

    /// <summary>
    /// Remove the selected value.
    /// </summary>
    private void OnRemoveNanoJValue()
    {
        // remove the selected item
        if (HasSelectedValueEnum)
        {
            if (_dialogMessageService.ShowQuestion("Are you sure you want to delete the selected value of enumerator?",
                    "Delete Value"))
            {
                // Removes the selected value from the currently selected enumerator; the other
                // values keep their Value strings.
                SelectedNanoJEnumerator.Variables.Remove(SelectedNanoJValueEnum);

                // notify collection changed
                OnNanoJSettingsChanged();

                // refresh the properties in UI
                var currentEnumerator = SelectedNanoJEnumerator;
                SelectedNanoJEnumerator = null;
                SelectedNanoJEnumerator = currentEnumerator;
                // Selects the first value left, or null when the enumerator is now empty.
                SelectedNanoJValueEnum = SelectedNanoJEnumerator?.Variables.FirstOrDefault();
            }
        }
    }

    #endregion commands

    #region properties

    /// <summary>
    /// Raises PropertyChanged on every set, even when the value is unchanged.
    /// </summary>
    public bool IsEnabledUC
    {
        get => _isEnabledUC;
        set
        {
            _isEnabledUC = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Static list of the control kinds, built by EnumHelper as value and description pairs from
    /// NanoJVisualComponents.
    /// </summary>
    public static IEnumerable<KeyValuePair<object, string>> AvailableVariableControls =>
        EnumHelper.AllValuesAndDescriptions(typeof(NanoJVisualComponents));

    public IEnumerable<KeyValuePair<object, string>> AvailableDataTypes => _availableDataTypes;

    /// <summary>
    /// The setter is private; the collection is replaced as a whole after adds and removes rather
    /// than changed in place.
    /// </summary>
    public ObservableCollection<NanoJVariableArray>? NanoJAppGroups
    {
        get => _nanoJAppGroups;
        private set
        {
            _nanoJAppGroups = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The getter can return null even though the type is not nullable; HasSelectedGroup tells the
    /// view whether a group is selected.
    /// </summary>
    public NanoJVariableArray SelectedNanoJGroup
    {
        get => _selectedNanoJGroup;
        set
        {
            if (_selectedNanoJGroup != null)
            {
                _selectedNanoJGroup.PropertyChanged -= SelectedNanoJGroup_PropertyChanged;
            }

            _selectedNanoJGroup = value;

            if (_selectedNanoJGroup != null)
            {
                // Removing before adding keeps at most one subscription when the same instance is
                // assigned again, as the null-then-same reselect pattern does.
                _selectedNanoJGroup.PropertyChanged -= SelectedNanoJGroup_PropertyChanged;
                _selectedNanoJGroup.PropertyChanged += SelectedNanoJGroup_PropertyChanged;
            }

            OnPropertyChanged();
            // HasSelectedGroup is computed, so it is notified here by hand.
            OnPropertyChanged(nameof(HasSelectedGroup));
        }
    }

    private void SelectedNanoJGroup_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Any property change on the selected group counts as a settings change.
        OnNanoJSettingsChanged();
    }

    public bool HasSelectedGroup => _selectedNanoJGroup != null;

    /// <summary>
    /// Not notified when the group's editing state changes; the view must run
    /// RefreshGroupDataGridCommand so it is read again.
    /// </summary>
    public bool IsEditingAnyGroup => _selectedNanoJGroup != null && _selectedNanoJGroup.IsEditingAny;

    public ICommand RefreshGroupDataGridCommand => new RelayCommand(OnRefreshGroupDataGridCommand);

    private void OnRefreshGroupDataGridCommand()
    {
        OnPropertyChanged(nameof(IsEditingAnyGroup));
    }

    /// <summary>
    /// Same handler-moving pattern as SelectedNanoJGroup, so at most one subscription is kept on
    /// the selected variable.
    /// </summary>
    public NanoJVariable SelectedNanoJControl
    {
        get => _selectedNanoJControl;
        set
        {
            if (_selectedNanoJControl != null)
            {
                _selectedNanoJControl.PropertyChanged -= SelectedNanoJControl_PropertyChanged;
            }

            _selectedNanoJControl = value;

            if (_selectedNanoJControl != null)
            {
                _selectedNanoJControl.PropertyChanged -= SelectedNanoJControl_PropertyChanged;
                _selectedNanoJControl.PropertyChanged += SelectedNanoJControl_PropertyChanged;
            }

            OnPropertyChanged();
            OnPropertyChanged(nameof(HasSelectedControl));
        }
    }

    private void SelectedNanoJControl_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only the end of an edit counts: the change event is raised when IsEditing turns false,
        // not while each field is typed.
        if (e.PropertyName == nameof(NanoJVariable.IsEditing))
        {
            if (sender is NanoJVariable { IsEditing: false })
            {
                OnNanoJSettingsChanged();
            }
        }
    }

    public bool HasSelectedControl => _selectedNanoJControl != null;

    /// <summary>
    /// Replaced as a whole, like NanoJAppGroups, and notified through OnPropertyChanged.
    /// </summary>
    public ObservableCollection<NanoJApplicationEnumerators>? NanoJAppEnums
    {
        get => _nanoJAppEnums;
        private set
        {
            _nanoJAppEnums = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Same handler-moving pattern as the group selection; it also notifies HasSelectedEnumerator.
    /// </summary>
    public NanoJApplicationEnumerators SelectedNanoJEnumerator
    {
        get => _selectedNanoJEnumerator;
        set
        {
            if (_selectedNanoJEnumerator != null)
            {
                _selectedNanoJEnumerator.PropertyChanged -= SelectedNanoJEnumerator_PropertyChanged;
            }

            _selectedNanoJEnumerator = value;

            if (_selectedNanoJEnumerator != null)
            {
                _selectedNanoJEnumerator.PropertyChanged -= SelectedNanoJEnumerator_PropertyChanged;
                _selectedNanoJEnumerator.PropertyChanged += SelectedNanoJEnumerator_PropertyChanged;
            }

            OnPropertyChanged();
            OnPropertyChanged(nameof(HasSelectedEnumerator));
        }
    }

    private void SelectedNanoJEnumerator_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Any property change on the selected enumerator counts as a settings change.
        OnNanoJSettingsChanged();
    }

    public bool HasSelectedEnumerator => _selectedNanoJEnumerator != null;

    /// <summary>
    /// Like IsEditingAnyGroup, it is refreshed only through RefreshEnumeratorDataGridCommand.
    /// </summary>
    public bool IsEditingAnyEnumerator => _selectedNanoJEnumerator != null && _selectedNanoJEnumerator.IsEditingAny;

    public ICommand RefreshEnumeratorDataGridCommand => new RelayCommand(OnRefreshEnumeratorDataGridCommand);

    private void OnRefreshEnumeratorDataGridCommand()
    {
        OnPropertyChanged(nameof(IsEditingAnyEnumerator));
    }

    /// <summary>
    /// Same handler-moving pattern, keeping at most one subscription on the selected enum value.
    /// </summary>
    public NanoJEnumValue SelectedNanoJValueEnum
    {
        get => _selectedNanoJValueEnum;
        set
        {
            if (_selectedNanoJValueEnum != null)
            {
                _selectedNanoJValueEnum.PropertyChanged -= SelectedNanoJEnumValue_PropertyChanged;
            }

            _selectedNanoJValueEnum = value;

            if (_selectedNanoJValueEnum != null)
            {
                _selectedNanoJValueEnum.PropertyChanged -= SelectedNanoJEnumValue_PropertyChanged;
                _selectedNanoJValueEnum.PropertyChanged += SelectedNanoJEnumValue_PropertyChanged;
            }

            OnPropertyChanged();
            OnPropertyChanged(nameof(HasSelectedValueEnum));
        }
    }

    private void SelectedNanoJEnumValue_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // As for variables, only the change of IsEditing to false raises the settings change.
        if (e.PropertyName == nameof(NanoJEnumValue.IsEditing))
        {
            if (sender is NanoJEnumValue { IsEditing: false })
            {
                OnNanoJSettingsChanged();
            }
        }
    }

    public bool HasSelectedValueEnum => _selectedNanoJValueEnum != null;

    #endregion properties
    
    #region recipient
    /// <summary>
    /// Acts only when the message carries a PrototypeNanoJControlViewModel; other parameter view
    /// models are ignored.
    /// </summary>
    public void Receive(ChangePropertiesMessage message)
    {
        if (message.ParameterViewMode is PrototypeNanoJControlViewModel nanoJProperties)
        {
            // store the current NanoJ Module Entry before loading the new one
            IsEnabledUC = false;
            // Pending edits go into the entry held before the switch; the view stays disabled
            // unless the reload finds a configuration.
            StoreNanoJSettings();
            _nanoJModuleEntry = nanoJProperties.NanoJModuleEntry;
            LoadNanoJSettings();
        }
    }

    /// <summary>
    /// Unlike the other message, this one is handled for every message received, with no type
    /// check.
    /// </summary>
    public void Receive(OpenNanoJPropertiesMessage message)
    {
        // store the current NanoJ Module Entry before loading the new one
        IsEnabledUC = false;
        // Pending edits are written into the old entry before it is replaced, and
        // LoadNanoJSettings then re-enables the view if a configuration is found.
        StoreNanoJSettings();
        _nanoJModuleEntry = message.ModuleEntry;
        LoadNanoJSettings();
    }

    #endregion recipient

}
