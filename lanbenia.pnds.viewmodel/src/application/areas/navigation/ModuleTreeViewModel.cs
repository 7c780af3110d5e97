/*
 * Presents one project module as a node of the navigation tree and edits that module through the
 * node. The constructor builds one child node per module group and copies the module's name,
 * version, description and auto-import flag into its property list. The node reacts to the
 * module's and the user-level service's PropertyChanged events and to WeakReferenceMessenger
 * messages. Its commands add, import, paste, copy, export and remove. Most commands that change
 * the groups or their entries broadcast a "RefreshGroupsWidgets" PropertyChangedMessage so that
 * group views redraw. Detach detaches the child nodes, removes both event handlers and closes this
 * node's modeless dialogs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.service.usermanagement;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.pnds.viewmodel.parameters.single;
using lanbenia.techbase.general;
using lanbenia.wpfbase.dialogs;
using lanbenia.pnds.viewmodel.modules;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;
using Serilog;
using Control = System.Windows.Forms.Control;
using CoreResources = lanbenia.pnds.core.Properties.Resources;
using MessageBox = System.Windows.Forms.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Resources = lanbenia.pnds.viewmodel.Properties.Resources;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace lanbenia.pnds.viewmodel.application.areas.navigation;

/// <summary>
///     Class ModuleTreeViewModel. Implements the <see cref="ProjectTreeItemBaseViewModel" />
/// </summary>
/// <seealso cref="ProjectTreeItemBaseViewModel" />
public partial class ModuleTreeViewModel : ProjectTreeItemBaseViewModel, IPropertiesParameter, IRecipient<PropertyChangedMessage<bool>>, IRecipient<NotificationMessage>
{
    /// <summary>
    /// Both services are resolved once, at construction, from the global container;
    /// GetRequiredService throws if either is not registered.
    /// </summary>
    private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
    private readonly IClipboardService _clipboard = IocHandler.Instance.ServiceProvider.GetRequiredService<IClipboardService>();

    /// <summary>
    /// Backing field of IsExpanded.
    /// </summary>
    private bool isExpanded;
    private UserRoles userRole;

    /// <summary>
    /// The ObservableProperty generator turns this field into IsContextMenuVisible, which only
    /// UpdateContextMenuVisibility sets.
    /// </summary>
    [NotNull]
    [ObservableProperty]
    private bool _isContextMenuVisible;

    public ModuleTreeViewModel([NotNull] PnDModule module, [NotNull] ObservableRecipient parentViewModel) : base(module, parentViewModel)
    {
        // Activating the ObservableRecipient registers the IRecipient interfaces it implements, so
        // the two Receive methods start getting messages.
        IsActive = true;
        // Child nodes follow the order of Module.Groups; the group commands below append to the
        // same collection.
        Module.Groups.ToList().ForEach(x => ModuleTreeItems.Add(new PropertiesGroupTreeViewModel(x, this)));

        ProjectTreeItemName = Module.Name;

        // UpdatePropertyValueByKey adds any missing entry, so after these four calls the property
        // list holds a row for each key.
        UpdatePropertyValueByKey(PropertiesType.PropertyNameModule.GetDescription(), Module.Name);
        UpdatePropertyValueByKey(PropertiesType.ModuleVersion.GetDescription(), Module.Version);
        UpdatePropertyValueByKey(PropertiesType.Description.GetDescription(), Module.Description);
        // bool.ToString yields "True" or "False", the same spelling that Check compares against.
        UpdatePropertyValueByKey(PropertiesType.AutoImport.GetDescription(), Module.AutoImportActualValues.ToString());

        // Every module node gets every refresh request; NotifyMe filters by notification text and
        // module reference.
        WeakReferenceMessenger.Default.Register<NotificationMessage<PnDModule>>(this, (recipient, message) => NotifyMe(message));
        // The node of the project's current module answers who shows the module and its groups.
        WeakReferenceMessenger.Default.Register<NotificationMessageAction<ModuleTreeViewModel>>(this, (recipient, message) => { if (ProjectService.CurrentModule == Module) message.Execute(this); });
        // Only the current module's node replies, with a fresh snapshot of its group nodes from
        // PropertyGroup.
        WeakReferenceMessenger.Default.Register<NotificationMessageAction<ObservableCollection<PropertiesGroupTreeViewModel>>>(this, (recipient, message) => { if (ProjectService.CurrentModule == Module) message.Execute(PropertyGroup); });

        // Detach removes both of these handlers.
        UserLevelService.PropertyChanged += OnUserLevelPropertyChanged;
        Module.PropertyChanged += OnModulePropertyChanged;
    }

    /// <summary>
    /// Children are detached first, while this node and its module are still wired up.
    /// </summary>
    public override void Detach()
    {
        ModuleTreeItems.OfType<IDetachable>().ToList().ForEach(x => x.Detach());

        Module.PropertyChanged -= OnModulePropertyChanged;
        UserLevelService.PropertyChanged -= OnUserLevelPropertyChanged;

        // Closes the modeless dialogs opened for this node and its data object.
        ModelessDialogService.CloseModelessDialogs(this, DataObject);
        base.Detach();
    }

    /// <summary>
    /// The raw tree data object, which is the module; Detach passes it when closing dialogs.
    /// </summary>
    public object DataObject => PnDProjectDataStructure;

    /// <summary>
    /// Each read builds a new collection, so adding to or removing from the result leaves
    /// ModuleTreeItems unchanged.
    /// </summary>
    public ObservableCollection<PropertiesGroupTreeViewModel> PropertyGroup => GetPropertyGroup();

    private ObservableCollection<PropertiesGroupTreeViewModel> GetPropertyGroup()
    {
        return new ObservableCollection<PropertiesGroupTreeViewModel>(ModuleTreeItems.OfType<PropertiesGroupTreeViewModel>());
    }

    // Handle messages
    public void NotifyMe(NotificationMessage<PnDModule> notificationMessage)
    {
        // The notification text must match exactly, and the content must be this node's module
        // instance.
        if (notificationMessage.Notification == "Refresh current module")
        {
            if (notificationMessage.Content == Module)
            {
                WeakReferenceMessenger.Default.Send(new PropertyChangedMessage<ModuleTreeViewModel>(this, "RefreshGroupsWidgets", null, this));
            }
        }
    }

    // Properties for the Module-Tree
    public bool IsExpanded
    {
        get => isExpanded;
        // Any assignment, collapse included, sets a module-group or module-system parent to
        // expanded, so the node stays reachable in the view.
        set
        {
            isExpanded = value;
            if (ParentViewModel is ModulesGroupTreeViewModel @group)
            {
                @group.IsExpanded = true;
            }
            if (ParentViewModel is ModuleSystemTreeViewModel system)
            {
                system.IsExpanded = true;
            }
            OnPropertyChanged();
        }
    }

    // Handle events
    private void OnUserLevelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only role changes matter; the sender replaces the stored service, and the cast throws if
        // the sender is not an IUserLevelService.
        if (e.PropertyName == nameof(UserLevelService.CurrentUserRole))
        {
            UserLevelService = (IUserLevelService)sender;
            UpdateContextMenuVisibility();
        }
    }

    // Handle events
    private void OnModulePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Module.Name))
        {
            ProjectTreeItemName = Module.Name;
        }
        // Selecting the module in the model both expands and selects the node; the IsExpanded
        // setter also expands the parent.
        if (e.PropertyName == nameof(Module.IsSelected))
        {
            IsExpanded = Module.IsSelected;
            IsSelected = Module.IsSelected;
        }
    }

    // ModuleCommands
    #region Commands

    [RelayCommand]
    private void AddControlGroup()
    {
        // A new group is visible and editable only at the Expert level until those settings are changed.
        var controlGroup = new PnDPropertiesGroup(CoreResources.common_New_Control_Group)
        {
            Accessibility = UserRoles.Expert,
            Editability = UserRoles.Expert
        };
        // The group joins the module through the project service before its tree node is created.
        ProjectService.AddControlsGroup(Module, controlGroup);

        var treeviewGroup = new PropertiesGroupTreeViewModel(controlGroup, this) { IsGroupExpanded = true, IsExpanded = true };
        ModuleTreeItems.Add(treeviewGroup);

        // Raised for ModuleTreeItems as a whole in addition to the collection's own change events.
        OnPropertyChanged(nameof(ModuleTreeItems));

        WeakReferenceMessenger.Default.Send(new PropertyChangedMessage<ModuleTreeViewModel>(this, "RefreshGroupsWidgets", null, this));
    }

    [RelayCommand]
    private void AddToMonitoringPanel()
    {
        // Marks the project as changed before the module is appended to the current system's
        // monitoring list.
        ProjectService.HasChanged = true;
        ProjectService.CurrentSystem.AddMonitoringModule(new PnDMonitoringModule(Module));
    }

    [RelayCommand]
    private void ImportGroup()
    {
        // Starts in the application folder, or in its Groups subfolder when that folder exists.
        var initialPath = Application.StartupPath ?? "";

        if (Directory.Exists(initialPath + @"\Groups"))
        {
            initialPath += @"\Groups";
        }

        using (var openFileDialog = new OpenFileDialog { InitialDirectory = initialPath, Filter = Resources.ModuleTreeViewModel_OnImportGroupCommand_Lanbenia_properties_groups___grp })
        {
            // Nothing happens if the dialog is cancelled; HasChanged is set only after a
            // successful import.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                var importedPropertiesGroup = ProjectService.OpenPropertiesGroupFromFile(openFileDialog.FileName);
                // The loaded group's IDs are changed before the group is added to the module.
                importedPropertiesGroup.ChangeAllIDs();

                ProjectService.AddControlsGroup(Module, importedPropertiesGroup);

                var treeviewGroup = new PropertiesGroupTreeViewModel(importedPropertiesGroup, this) { IsGroupExpanded = true, IsExpanded = true };
                ModuleTreeItems.Add(treeviewGroup);

                // Runs after AddControlsGroup, checking the group's data entries against the
                // device dictionary of the system that GetPnDSystem returns for the group.
                importedPropertiesGroup.DataEntriesToODCheck(importedPropertiesGroup.GetPnDSystem().SystemDevice.DeviceDictionary);

                OnPropertyChanged(nameof(ModuleTreeItems));

                WeakReferenceMessenger.Default.Send(new PropertyChangedMessage<ModuleTreeViewModel>(this, "RefreshGroupsWidgets", null, this));

                ProjectService.HasChanged = true;
            }
        }
    }

    [RelayCommand]
    private void ExportModule()
    {
        // The Modules folder is created on first export so the dialog can open in it.
        var modulePath = Application.StartupPath + @"\Modules";
        if (!Directory.Exists(modulePath))
        {
            Directory.CreateDirectory(modulePath);
        }

        // The suggested file name comes from a resource format string filled with the node's
        // display name.
        using (var saveFileDialog = new SaveFileDialog { InitialDirectory = modulePath, FileName = string.Format(Resources.ModuleTreeViewModel_OnExportModuleCommand__0__msys, ProjectTreeItemName) })
        {
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // If the chosen extension differs from the expected one, the whole chosen name
                // goes through the same format string again before saving.
                if (Path.GetExtension(saveFileDialog.FileName) != Resources.ModuleTreeViewModel_OnExportModuleCommand__msys)
                {
                    saveFileDialog.FileName = string.Format(Resources.ModuleTreeViewModel_OnExportModuleCommand__0__msys, saveFileDialog.FileName);
                }
                ProjectService.SaveModuleToFile(saveFileDialog.FileName, Module);
            }
        }
    }

    [RelayCommand(CanExecute = nameof(CanRemoveModuleCommand))]
    private void RemoveModule()
    {
        // Nothing is removed unless the user confirms the question.
        if (_dialogMessageService.ShowQuestion(Resources.common_Are_You_sure_, CoreResources.common_Remove_Module))
        {
            // The node leaves whichever parent collection holds it, then the module leaves the
            // project, is disposed, and this node detaches.
            if (ParentViewModel is ModuleSystemTreeViewModel systemVm)
            {
                systemVm.ModuleTreeItems.Remove(this);
            }
            if (ParentViewModel is ModulesGroupTreeViewModel groupVm)
            {
                groupVm.ModuleTreeItems.Remove(this);
            }

            ProjectService.RemoveModule(Module);
            Module.Dispose();
            Detach();
        }
    }

    /// <summary>
    /// CanExecute for RemoveModule.
    /// </summary>
    private bool CanRemoveModuleCommand()
    {
        // A module with no system is treated as Undefined, which allows removal.
        var moduleSystemState = Module.GetPnDSystem()?.State ?? SystemState.Undefined;

        // Removal is allowed only when the system is Disconnected or Undefined; any other state
        // disables the command.
        return moduleSystemState is SystemState.Disconnected or SystemState.Undefined;
    }

    /// <summary>
    /// Updates the first property row whose key matches, or adds a row if none matches.
    /// </summary>
    private void UpdatePropertyValueByKey(string key, string value)
    {
        var prop = Module.Properties.FirstOrDefault(i => i.Key == key);
        if (prop != null)
        {
            var index = Module.Properties.IndexOf(prop);

            // The auto-import row is updated only if it is a CheckBoxPropertyKeyValuePair;
            // otherwise it is left as it is.
            if (key == PropertiesType.AutoImport.GetDescription())
            {
                if (Module.Properties[index] is CheckBoxPropertyKeyValuePair autoImport)
                {
                    autoImport.PropertyType = PropertyTypeEnum.Bool.GetDescription();
                    autoImport.Value = value;
                }
            }
            else
            {
                Module.Properties[index].Value = value;
            }
        }
        else
        {
            // A new auto-import row is created as a checkbox with the Bool property type, and
            // every other key as a plain pair.
            if (key == PropertiesType.AutoImport.GetDescription())
            {
                Module.Properties.Add(new CheckBoxPropertyKeyValuePair
                {
                    Key = key,
                    Value = value,
                    PropertyType = PropertyTypeEnum.Bool.GetDescription()
                }
                );
            }
            else
            {
                Module.Properties.Add(new PnDKeyValuePair
                {
                    Key = key,
                    Value = value
                }
                );
            }
        }
    }

    [RelayCommand]
    private void ModuleProperties()
    {
        // Reads the project's current module, not necessarily this node's Module, then asks for
        // the properties view.
        Properties = ProjectService.CurrentModule.Properties;
        WeakReferenceMessenger.Default.Send(new ChangePropertiesMessage(this, true));
    }

    /// <summary>
    ///     Applies the edited property value to the current module.
    /// </summary>
    public override void OnCurrentCellChanged(object sender)
    {
        // Cells that do not parse to a key/value pair are ignored and do not reach the base
        // handler.
        var keyValueObject = _ucPropertiesTypeService.ParseTargetKeyValue(sender);
        if (keyValueObject != null)
        {
            base.OnCurrentCellChanged(sender);
            var propertiesType = _ucPropertiesTypeService.ParsePropertyTypeDescription(keyValueObject);
            if (propertiesType != null)
            {
                // Only name, version and description are written back here; any other parsed type,
                // auto-import included, ends in the warning branch.
                switch (propertiesType)
                {
                    case PropertiesType.PropertyNameModule:
                        ProjectService.CurrentModule.Name = keyValueObject.Value;
                        break;
                    case PropertiesType.ModuleVersion:
                        ProjectService.CurrentModule.Version = keyValueObject.Value;
                        break;
                    case PropertiesType.Description:
                        ProjectService.CurrentModule.Description = keyValueObject.Value;
                        break;
                    default:
                        Log.Warning("Properties View", $"Unable to update the value of the property '{propertiesType}' in '{this}'.");
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Handles the auto-import checkbox, which OnCurrentCellChanged does not write back.
    /// </summary>
    [RelayCommand]
    private void Check(object sender)
    {
        var keyValueObject = sender as PnDKeyValuePair;
        if (keyValueObject != null)
        {
            if (PropertiesType.AutoImport.GetDescription() == keyValueObject.Key)
            {
                // Compared without case: with AutoImportActualValues true and a value of "true",
                // both become "TRUE" and nothing changes.
                if (Module.AutoImportActualValues.ToString().ToUpper(CultureInfo.InvariantCulture) != keyValueObject.Value.ToUpper(CultureInfo.InvariantCulture))
                {
                    Module.AutoImportActualValues = keyValueObject.Value == "True";
                    // First throws if no row has this key; the constructor adds one when it is
                    // missing.
                    Module.Properties.First(el => el.Key == PropertiesType.AutoImport.GetDescription()).Value = keyValueObject.Value;
                }
            }
        }
    }

    [RelayCommand]
    private void CopyModule()
    {
        // After copying, the clipboard flag is set and "CopyModuleMessage" is broadcast.
        _clipboard.CopyTreeDataStructure(Module);
        UIControlService.ClipboardChanged = true;
        WeakReferenceMessenger.Default.Send(new NotificationMessage("CopyModuleMessage"));
    }

    [RelayCommand(CanExecute = nameof(CanPastePropertiesGroupCommand))]
    private void PastePropertiesGroup()
    {
        // The pattern proceeds only when the clipboard yields a non-null PnDPropertiesGroup.
        if (_clipboard.PasteTreeDataStructure<PnDPropertiesGroup>() is { } propertiesGroup)
        {
            Module.AddGroup(propertiesGroup);
            ModuleTreeItems.Add(new PropertiesGroupTreeViewModel(propertiesGroup, this));
            // Checks the data entries of the whole system the pasted group belongs to, not just
            // the group's own entries.
            propertiesGroup.GetPnDSystem().DataEntriesToODCheck(propertiesGroup.GetPnDSystem().SystemDevice.DeviceDictionary);
            ProjectService.HasChanged = true;

            WeakReferenceMessenger.Default.Send(new PropertyChangedMessage<ModuleTreeViewModel>(this, "RefreshGroupsWidgets", null, this));
        }
    }

    /// <summary>
    /// CanExecute for PastePropertiesGroup; Receive re-evaluates it when a properties group is
    /// copied.
    /// </summary>
    private bool CanPastePropertiesGroupCommand()
    {
        return HavePropertiesGroupInClipboard();
    }

    private bool HavePropertiesGroupInClipboard()
    {
        return _clipboard.IsAvailableTreeDataStructure<PnDPropertiesGroup>();
    }

    #endregion

    public void ReloadProperties()
    {
        // Loads the current module's properties before the modeless dialog is shown for this node.
        Properties = ProjectService.CurrentModule.Properties;

        ModelessDialogService.Show(this, false, true, true);
    }

    /// <summary>
    /// Null if the tree data object is not a PnDModule.
    /// </summary>
    public PnDModule Module => PnDProjectDataStructure as PnDModule;

    /// <summary>
    ///     Gets the select all command.
    /// </summary>
    /// <value>The select all command.</value>
    public RelayCommand SelectAllCommand => new(() => OnChangeAllSelection(true));

    /// <summary>
    ///     Gets the deselect all command.
    /// </summary>
    /// <value>The deselect all command.</value>
    public RelayCommand DeselectAllCommand => new(() => OnChangeAllSelection(false));

    /// <summary>
    ///     Gets the current cell changed command.
    /// </summary>
    /// <value>The current cell changed command.</value>
    public RelayCommand<object> CurrentCellChanged => new(OnCurrentCellChanged);

    /// <summary>
    /// Only stored and announced here; nothing in this class reads it.
    /// </summary>
    public UserRoles UserRole
    {
        get => userRole;
        set
        {
            userRole = value;
            OnPropertyChanged(nameof(UserRole));
        }
    }

    /// <summary>
    /// Sets IsSafeValue on every entry of the current module whose data entry is an
    /// IObjectDictionaryElement; null and other entries are skipped.
    /// </summary>
    private void OnChangeAllSelection(bool isSelected)
    {
        foreach (ModuleEntry elem in ProjectService.CurrentModule.ModuleEntries)
        {
            if (elem.DataEntry != null)
            {
                if (elem.DataEntry is IObjectDictionaryElement odEntry)
                {
                    odEntry.IsSafeValue = isSelected;
                }
            }
        }
        // Refresh checkboxes
        WeakReferenceMessenger.Default.Send(new PropertyChangedMessage<ModuleTreeViewModel>(this, "RefreshGroupsWidgets", null, this));
    }

    private void UpdateContextMenuVisibility()
    {
        // The context menu is shown only at the Expert level; every other role hides it.
        IsContextMenuVisible = UserLevelService.CurrentUserRole == UserRoles.Expert;
    }

    /// <summary>
    /// Reacts only to IsSelected changes that this node itself sent.
    /// </summary>
    public void Receive(PropertyChangedMessage<bool> message)
    {
        if (message.PropertyName == nameof(IsSelected) && message.Sender == this)
        {
            UpdateContextMenuVisibility();
        }
    }

    public void Receive(NotificationMessage message)
    {
        // A copied properties group may now be pasteable, so CanExecute is re-queried and the
        // command property is announced.
        if (message.Notification == "CopyPropertiesGroupMessage")
        {
            PastePropertiesGroupCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(PastePropertiesGroupCommand));
        }
    }
}
