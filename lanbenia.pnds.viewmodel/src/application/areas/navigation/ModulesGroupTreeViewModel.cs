/*
 * Backs one modules-group node in the navigation tree. The constructor builds child module nodes,
 * skipping monitoring modules, writes Name, Version and Description into the group's property
 * list, and subscribes to the UI control service and to the group's own change events. Detach
 * undoes those subscriptions, detaches the children and closes the node's modeless dialogs.
 * Commands export the group, add, import or paste modules, and remove the group after
 * confirmation. Property-grid edits flow through OnCurrentCellChanged into
 * ProjectService.CurrentModuleGroup, while context-menu and paste availability are recomputed from
 * service events and messenger notifications.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.pnds.viewmodel.parameters.single;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using lanbenia.pnds.service.tree.shared;
using lanbenia.wpfbase.dialogs;
using lanbenia.pnds.viewmodel.modules;
using lanbenia.wpfbase.ioc;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.techbase.general;
using lanbenia.wpfbase.messages.galasoft;
using Serilog;
using System.Windows.Forms;
using Resources = lanbenia.pnds.viewmodel.Properties.Resources;

namespace lanbenia.pnds.viewmodel.application.areas.navigation;

public partial class ModulesGroupTreeViewModel : ProjectTreeItemBaseViewModel, IPropertiesParameter,
    IRecipient<PropertyChangedMessage<bool>>, IRecipient<NotificationMessage>
{
    // aggregated services
    private readonly IDialogMessage _dialogMessageService =
        IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();

    /// <summary>
    /// Clipboard service used both to copy and paste tree data and to decide whether pasting a
    /// module is possible.
    /// </summary>
    private readonly IClipboardService _clipboard =
        IocHandler.Instance.ServiceProvider.GetRequiredService<IClipboardService>();

    /// <summary>
    /// Backing field for IsExpanded, whose setter also expands the parent system node.
    /// </summary>
    private bool isExpanded;

    /// <summary>
    /// Generates IsContextMenuVisible; it is assigned only in UpdateContextMenuVisibility.
    /// </summary>
    [ObservableProperty] private bool _isContextMenuVisible;

    public ModulesGroupTreeViewModel(PnDModulesGroup modulesGroup, ModuleSystemTreeViewModel parentViewModel) :
        base(modulesGroup, parentViewModel)
    {
        IsActive = true;
        // Monitoring modules get no tree node. Every other module gets a ModuleTreeViewModel with
        // this node as its parent.
        ModGroup.Modules
            .Where(x => x is not PnDMonitoringModule)
            .ToList()
            .ForEach(x => { ModuleTreeItems.Add(new ModuleTreeViewModel(x, this)); });
        ProjectTreeItemName = ModGroup.Name;

        // UpdatePropertyValueByKey overwrites an existing key or appends a new one, so building
        // the node again does not duplicate these three entries.
        UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.Name), ModGroup.Name);
        UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.Version), ModGroup.Version);
        UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.Description), ModGroup.Description);

        // Both handlers are removed in Detach. Without that, the service and the model keep
        // raising events into a discarded node and keep it reachable.
        UIControlService.PropertyChanged += SetEnableDisableControlsState;
        ModGroup.PropertyChanged      += OnModuleGroupPropertyChanged;
    }

    public override void Detach()
    {
        // Children are snapshotted with ToList and detached before this node drops its own
        // subscriptions.
        ModuleTreeItems.OfType<IDetachable>().ToList().ForEach(x => { x.Detach(); });

        ModGroup.PropertyChanged      -= OnModuleGroupPropertyChanged;
        UIControlService.PropertyChanged -= SetEnableDisableControlsState;
        // Closes the modeless dialogs opened for this node and its data object.
        ModelessDialogService.CloseModelessDialogs(this, DataObject);
        base.Detach();
    }

    public object DataObject => PnDProjectDataStructure;

    public bool IsExpanded
    {
        get { return isExpanded; }
        set
        {
            // Only a real change expands the parent and raises the notification. Collapsing this
            // node also sets the parent's IsExpanded to true.
            if (isExpanded != value)
            {
                isExpanded = value;
                if (ParentViewModel is ModuleSystemTreeViewModel parent)
                {
                    parent.IsExpanded = true;
                }

                OnPropertyChanged(nameof(IsExpanded));
            }
        }
    }

    /// <summary>
    /// Requires both non-commissioning mode and a module on the clipboard. The paste command's
    /// CanExecute checks only the clipboard.
    /// </summary>
    public bool IsPasteModuleEnabled() => !UIControlService.IsCommisioningMode && HaveModuleInClipboard();

    /// <summary>
    /// Is null when the data structure is not a modules group, yet most members dereference it with
    /// the null-forgiving operator.
    /// </summary>
    public PnDModulesGroup? ModGroup => PnDProjectDataStructure as PnDModulesGroup;

    /// <summary>
    /// A new RelayCommand is created on every read of this property.
    /// </summary>
    public RelayCommand<object> CurrentCellChanged => new(OnCurrentCellChanged);

    /// <summary>
    /// Reads properties from ProjectService.CurrentModuleGroup rather than from ModGroup.
    /// </summary>
    public void ReloadProperties()
    {
        Properties = ProjectService.CurrentModuleGroup.Properties;
        ModelessDialogService.Show(this, false, true, true);
    }

    #region commands

    [RelayCommand]
    private void ExportModulesGroup()
    {
        // Makes sure the ModulesGroups folder under the startup path exists before it is offered
        // as the dialog's initial directory.
        if (!Directory.Exists(Application.StartupPath + "\\ModulesGroups"))
        {
            Directory.CreateDirectory(Application.StartupPath + "\\ModulesGroups");
        }

        using SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.InitialDirectory = Application.StartupPath + "\\ModulesGroups";
        saveFileDialog.FileName         = string.Format(Resources.ModulesGroupTreeViewModel_OnExportModulesGruopCommand__0__mg, ModGroup.Name);
        if (saveFileDialog.ShowDialog() == DialogResult.OK)
        {
            // When the chosen extension differs from the resource value, the whole chosen name is
            // passed through the same format string again, rather than having its extension
            // replaced.
            if (Path.GetExtension(saveFileDialog.FileName) != Resources.ModulesGroupTreeViewModel_OnExportModulesGruopCommand__mg)
            {
                saveFileDialog.FileName = string.Format(Resources.ModulesGroupTreeViewModel_OnExportModulesGruopCommand__0__mg, saveFileDialog.FileName);
            }

            ProjectService.SaveModulesGroupToFile(saveFileDialog.FileName, ModGroup!);
        }
    }

    [RelayCommand]
    private void AddModuleToGroup()
    {
        // New modules start with Expert accessibility and editability and are marked editable.
        PnDModule newPnDModule = new PnDModule
        {
            Name              = Resources.ModulesGroupTreeViewModel_OnAddModuleToGroupCommand_New_Module,
            Accessibility     = UserRoles.Expert,
            Editability       = UserRoles.Expert,
            IsEditable = true
        };
        ModuleTreeViewModel newModuleViewModel = new ModuleTreeViewModel(newPnDModule, this)
        {
            IsExpanded = true,
            IsSelected = true
        };
        // The module joins the group before its first control group is added through its own
        // command; only then does its node enter the tree.
        ModGroup!.AddModule(newPnDModule);
        newModuleViewModel.AddControlGroupCommand.Execute(this);
        ModuleTreeItems.Add(newModuleViewModel);
    }

    [RelayCommand(CanExecute =nameof(CanRemoveModulesGroupCommand))]
    private void RemoveModulesGroup()
    {
        // Nothing is removed unless the user confirms the question dialog.
        if (_dialogMessageService.ShowQuestion(Resources.common_Are_You_sure_, Resources.ModulesGroupTreeViewModel_OnRemoveModulesGroupCommand_Remove_Module_Group))
        {
            // The sequence is: remove from the project, dispose the model, then drop the node from
            // its parent and detach it. The last two steps happen only when the parent is a
            // ModuleSystemTreeViewModel.
            ProjectService.RemoveModulesGroup(ModGroup!);
            ModGroup!.Dispose();
            if (ParentViewModel is ModuleSystemTreeViewModel parent)
            {
                parent.ModuleTreeItems.Remove(this);
                Detach();
            }
        }
    }

    private bool CanRemoveModulesGroupCommand()
    {
        // Removal is allowed when the group belongs to no system, or when the system is
        // Disconnected or Undefined; any other state blocks it.
        PnDSystem? system = ModGroup!.GetPnDSystem();
        if (system is null)
        {
            return true;
        }
        SystemState state = system.State;
        return state == SystemState.Disconnected || state == SystemState.Undefined;
    }

    private void UpdatePropertyValueByKey(string key, string value)
    {
        // Only the first entry with the key is updated in place; later duplicates are left as they
        // are.
        PnDKeyValuePair? pair = ModGroup!.Properties.FirstOrDefault(i => i.Key == key);
        if (pair is not null)
        {
            int index = ModGroup.Properties.IndexOf(pair);
            ModGroup.Properties[index].Value = value;
        }
        else
        {
            ModGroup.Properties.Add(new PnDKeyValuePair
            {
                Key   = key,
                Value = value
            });
        }
    }

    [RelayCommand]
    private void ModuleGroupProperties()
    {
        // Sends this node as the properties target, with true, to whoever shows the properties
        // view.
        Properties = ProjectService.CurrentModuleGroup.Properties;
        WeakReferenceMessenger.Default.Send(new ChangePropertiesMessage(this, true));
    }

    #endregion

    public override void OnCurrentCellChanged(object sender)
    {
        // A sender that parses to no key/value pair is ignored entirely, including by the base
        // handler.
        PnDKeyValuePair? pair = _ucPropertiesTypeService.ParseTargetKeyValue(sender);
        if (pair != null)
        {
            base.OnCurrentCellChanged(sender);

            // Name, Version and Description are written to the current module group; any other
            // property type is only logged.
            PropertiesType? propertyType = _ucPropertiesTypeService.ParsePropertyTypeDescription(pair);
            if (propertyType.HasValue)
            {
                switch (propertyType.GetValueOrDefault())
                {
                    case PropertiesType.Name:
                        // When the current group is ModGroup, this raises its PropertyChanged, and
                        // OnModuleGroupPropertyChanged then refreshes the tree label.
                        ProjectService.CurrentModuleGroup.Name = pair.Value;
                        break;
                    case PropertiesType.Version:
                        ProjectService.CurrentModuleGroup.Version = pair.Value;
                        break;
                    case PropertiesType.Description:
                        ProjectService.CurrentModuleGroup.Description = pair.Value;
                        break;
                    default:
                        Log.Warning("Properties View",
                                    $"Unable to update the value of the property '{propertyType}' in '{this}'.");
                        break;
                }
            }
        }
    }

    #region Copy-Paste commands

    [RelayCommand]
    private void CopyModuleGroup()
    {
        _clipboard.CopyTreeDataStructure(ModGroup!);
        // The copy is announced as "CopyModuleGroupMessage", which the Receive handler in this
        // class does not react to.
        UIControlService.ClipboardChanged = true;
        WeakReferenceMessenger.Default.Send(new NotificationMessage("CopyModuleGroupMessage"));
    }

    [RelayCommand(CanExecute=nameof(CanPasteModuleCommand))]
    private void PasteModule()
    {
        // Returns null when the clipboard holds no module, and in that case nothing changes.
        PnDModule? newPModule = _clipboard.PasteTreeDataStructure<PnDModule>();
        if (newPModule is not null)
        {
            ModGroup!.AddModule(newPModule);
            ModuleTreeItems.Add(new ModuleTreeViewModel(newPModule, this));
            // The pasted module keeps the IDs it was copied with; only the data-entry check
            // against the system's device dictionary runs before the project is flagged changed.
            newPModule.GetPnDSystem().DataEntriesToODCheck(newPModule.GetPnDSystem().SystemDevice.DeviceDictionary);
            ProjectService.HasChanged = true;
        }
    }

    private bool CanPasteModuleCommand() => HaveModuleInClipboard();

    private bool HaveModuleInClipboard() => _clipboard.IsAvailableTreeDataStructure<PnDModule>();

    #endregion


    /// <summary>
    /// Imports a module from a file into this modules group
    /// </summary>
    [RelayCommand]
    private void ImportModule()
    {
        // Starts in the Modules subfolder when it exists, and otherwise in the startup path
        // itself.
        string? initialDirectory = Application.StartupPath;
        if (Directory.Exists(initialDirectory + "\\Modules"))
        {
            initialDirectory += "\\Modules";
        }

        using (OpenFileDialog openFileDialog = new OpenFileDialog
               {
                   InitialDirectory = initialDirectory,
                   Filter           = Resources.ModulesGroupTreeViewModel_OnImportModuleCommand_Lanbenia_modules___msys
               })
        {
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                PnDModule? newPnDModule = ProjectService.OpenModuleFromFile(openFileDialog.FileName);

                // IDs are regenerated before the module joins the group, so importing the same
                // file twice yields distinct IDs.
                newPnDModule.ChangeAllIDs();

                ModGroup.AddModule(newPnDModule);
                ModuleTreeViewModel newModuleViewModel = new ModuleTreeViewModel(newPnDModule, this)
                {
                    IsExpanded = true,
                    IsSelected = true
                };
                ModuleTreeItems.Add(newModuleViewModel);
                newPnDModule.DataEntriesToODCheck(newPnDModule.GetPnDSystem().SystemDevice.DeviceDictionary);

                OnPropertyChanged(nameof(ModGroup));
                ProjectService.HasChanged = true;
                // Such modules also get a monitoring module added to the current system. The
                // constructor never creates tree nodes for monitoring modules.
                if (newPnDModule.AutoImportActualValues)
                {
                    ProjectService.CurrentSystem!.AddMonitoringModule(new PnDMonitoringModule(newPnDModule));
                }
            }
        }
    }

    /// <summary>
    /// A name change updates the tree label, and a selection change in the model drives IsExpanded,
    /// which in turn expands the parent.
    /// </summary>
    private void OnModuleGroupPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PnDModulesGroup.Name))
        {
            ProjectTreeItemName = ModGroup.Name;
        }
        if (e.PropertyName == nameof(PnDModulesGroup.IsSelected))
        {
            IsExpanded = ModGroup.IsSelected;
        }
    }

    /// <summary>
    /// Recomputed on any UI control service property change and on IsSelected messages sent by this
    /// node.
    /// </summary>
    private void UpdateContextMenuVisibility()
    {
        // Needs an exact match with Expert. A combined role value that includes Expert does not
        // show the menu.
        IsContextMenuVisible = IsSelected && UIControlService.CurrentUserLevel == UserRoles.Expert;
    }

    /// <summary>
    /// Reacts to every property change, whatever its name.
    /// </summary>
    public void SetEnableDisableControlsState(object? sender, PropertyChangedEventArgs e)
    {
        UpdateContextMenuVisibility();
    }

    public void Receive(PropertyChangedMessage<bool> message)
    {
        // IsSelected messages from other nodes are ignored.
        if (message.PropertyName == nameof(IsSelected) && message.Sender == this)
        {
            UpdateContextMenuVisibility();
        }
    }

    public void Receive(NotificationMessage message)
    {
        // A copied module, unlike a copied group, makes pasting possible, so the command
        // re-evaluates CanExecute and its property is raised for bindings.
        if (message.Notification == "CopyModuleMessage")
        {
            PasteModuleCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(PasteModuleCommand));
        }
    }

    public void OpenAndSelectFirstChild()
    {
        // Only expands the first child without selecting it; a group with no modules is left
        // unchanged.
        if (ModuleTreeItems.FirstOrDefault() is ModuleTreeViewModel firstSubItem)
        {
            firstSubItem.IsExpanded = true;
        }
    }
}
