/*
 * Wraps one PnDPropertiesGroup as a node in the project navigation tree. It builds a
 * ModuleEntryTreeViewModel child for each of the group's module entries and keeps the group's
 * Properties list, visibility and editability in step with the model and the current user role.
 * Commands add controls through the parameters wizard or the complex-control dialog, paste a
 * copied module entry, export the group to a file and remove it. Other commands read, write,
 * validate or unvalidate every writable child control. ModuleTreeItemsCollectionChanged mirrors
 * changes to the child collection into the model's ModuleEntries and repairs PositionNo values
 * first. The two event subscriptions made in the constructor are released in Detach, and most
 * edits set ProjectService.HasChanged to mark the project as modified.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using lanbenia.pnds.core;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.viewmodel.application.shared;
using lanbenia.pnds.viewmodel.application.visibility;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;
using lanbenia.pnds.viewmodel.application.visibility.strategies.visibility;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.pnds.viewmodel.parameters.single;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.techbase.general;
using lanbenia.wpfbase.dialogs;
using lanbenia.pnds.viewmodel.modules;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;
using Nlc;
using Serilog;
using Application = System.Windows.Forms.Application;

namespace lanbenia.pnds.viewmodel.application.areas.navigation
{
    public partial class PropertiesGroupTreeViewModel : ProjectTreeItemBaseViewModel, IPropertiesParameter,
        IRecipient<NotificationMessage>
    {
        /// <summary>
        /// Both services are resolved from the global service provider when the view model is
        /// constructed; GetRequiredService throws if either one is not registered.
        /// </summary>
        private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
        private readonly IClipboardService _clipboard = IocHandler.Instance.ServiceProvider.GetRequiredService<IClipboardService>();

        /// <summary>
        /// _isExpanded is the node's expansion state, which is written back to
        /// PropertiesGroup.IsExpanded only when the user changes it. isGroupExpanded is a separate
        /// flag that SetActiveGroup uses to mark the one active group.
        /// </summary>
        private bool _isExpanded;
        private bool isGroupExpanded;        
        private bool isEditable;
        private bool isLevelVisible;

        /// <summary>
        /// These strategy contexts decide, from the group and the current user level, whether the
        /// group is shown and whether it can be edited. Both are created in the constructor with
        /// the simple strategies and are read again whenever the user role or the group's
        /// Accessibility or Editability changes.
        /// </summary>
        private readonly VisibilityContext visibilityContext;
        private readonly EditabilityContext editabilityContext;

        public PropertiesGroupTreeViewModel(PnDPropertiesGroup group, ModuleTreeViewModel parentViewModel) :
            base(group, parentViewModel)
        {
            // Child view models are built from the entries already in the model.
            // AddItemsToModuleEntries only inserts entries whose ID the group does not already
            // hold, so mirroring these additions cannot put an existing entry into the model
            // twice.
            PropertiesGroup.ModuleEntries.ToList()
                .ForEach(x => ModuleTreeItems.Add(new ModuleEntryTreeViewModel(x, this)));

            ProjectTreeItemName = PropertiesGroup.Name;

            // Copies the group's fields into its Properties list, which the properties grid shows.
            // A missing key is added. Accessibility and Editability are stored as combo-box
            // entries whose options are the UserRoles names.
            UpdatePropertyValueByKey(PropertiesType.Name.GetDescription(), PropertiesGroup.Name);
            UpdatePropertyValueByKey(PropertiesType.Version.GetDescription(), PropertiesGroup.Version);
            UpdatePropertyValueByKey(PropertiesType.Description.GetDescription(), PropertiesGroup.Description);
            UpdatePropertyValueByKey(PropertiesType.Accessibility.GetDescription(), PropertiesGroup.Accessibility.GetDescription());
            UpdatePropertyValueByKey(PropertiesType.Editability.GetDescription(), PropertiesGroup.Editability.GetDescription());

            // Both contexts must exist before ChangeUserLevelProperty runs below, because that
            // method calls both of them.
            visibilityContext = new VisibilityContext(PropertiesGroup, UserLevelService);
            visibilityContext.SetVisibilityStrategy(new SimpleVisibilityStrategy());
            editabilityContext = new EditabilityContext(PropertiesGroup, UserLevelService, ProjectService);
            editabilityContext.SetEditabilityStrategy(new SimpleEditabilityStrategy());

            // The event sources hold a reference to this view model until Detach removes these
            // handlers.
            UserLevelService.PropertyChanged += OnUserLevelPropertyChanged;
            PropertiesGroup.PropertyChanged += OnPropertiesGroupPropertyChanged;

            // Evaluates visibility, editability and context-menu visibility once for the role that
            // is current at construction.
            ChangeUserLevelProperty();
            UpdateContextMenuVisibility();

            // The field is assigned directly rather than through IsExpanded, so loading the stored
            // state neither writes it back to the model nor sets HasChanged.
            _isExpanded = PropertiesGroup.IsExpanded;
        }

        /// <summary>
        /// Children are detached first, then both handlers are unsubscribed and any modeless
        /// dialogs opened for this group's data are closed. Base cleanup runs last.
        /// </summary>
        public override void Detach()
        {
            ModuleTreeItems.OfType<IDetachable>().ToList().ForEach(x => x.Detach());
            PropertiesGroup.PropertyChanged -= OnPropertiesGroupPropertyChanged;
            UserLevelService.PropertyChanged -= OnUserLevelPropertyChanged;
            ModelessDialogService.CloseModelessDialogs(this, DataObject);
            base.Detach();
        }

        /// <summary>
        /// The wrapped model object. ModelessDialogService receives it together with this view
        /// model to identify the dialogs that belong to this group.
        /// </summary>
        public object DataObject => PnDProjectDataStructure;

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetIsExpanded(value, persist: true);
        }

        /// <summary>
        /// The persist flag is true when the user toggles the node through IsExpanded, which stores
        /// the state in the model and marks the project changed. It is false when expansion follows
        /// the model's IsSelected flag, so that path never writes back. The early return avoids
        /// redundant notifications and avoids flagging a change when the value is unchanged.
        /// </summary>
        private void SetIsExpanded(bool value, bool persist)
        {
            if (_isExpanded == value)
            {
                return;
            }

            _isExpanded = value;

            if (persist && DataObject is PnDPropertiesGroup treeItem)
            {
                treeItem.IsExpanded = value;
                ProjectService.HasChanged = true;
            }

            OnPropertyChanged(nameof(IsExpanded));
        }

        /// <summary>
        /// PropertyChanged is raised on every set, even when the value does not change.
        /// </summary>
        public bool IsGroupExpanded
        {
            get => isGroupExpanded;
            set
            {
                isGroupExpanded = value;
                OnPropertyChanged(nameof(IsGroupExpanded));
            }
        }

        /// <summary>
        /// Uses an as cast, so this is null when the wrapped data structure is not a
        /// PnDPropertiesGroup; most members of this class dereference it without a check.
        /// </summary>
        public PnDPropertiesGroup PropertiesGroup => PnDProjectDataStructure as PnDPropertiesGroup;

        /// <summary>
        /// Each read of these properties creates a new command instance that wraps the handler.
        /// </summary>
        public RelayCommand UserControlClick => new RelayCommand(OnUserControlClick);
        public RelayCommand<object> CurrentCellChanged => new RelayCommand<object>(OnCurrentCellChanged);

        /// <summary>
        /// Set from the editability context in ChangeUserLevelProperty. PropertyChanged is raised
        /// on every set.
        /// </summary>
        public bool IsEditable
        {
            get => isEditable;
            set
            {
                isEditable = value;
                OnPropertyChanged(nameof(IsEditable));
            }
        }

        /// <summary>
        /// Unlike IsEditable, this property raises PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public bool IsLevelVisible
        {
            get => isLevelVisible;
            set
            {
                if (isLevelVisible != value)
                {
                    isLevelVisible = value;
                    OnPropertyChanged(nameof(IsLevelVisible));
                }
            }
        }

        /// <summary>
        /// Expands the first module of the group.
        /// </summary>
        public void OpenAndSelectFirstChild()
        {
            // Only the first child is considered. If ModuleTreeItems is empty, or its first item
            // is not a module entry node, nothing changes.
            if (ModuleTreeItems
                .FirstOrDefault() is ModuleEntryTreeViewModel
                firstModule)
            {
                firstModule.IsExpanded = true;
            }
        }

        /// <summary>
        /// The literal property name must match the one the user level service raises. On a role
        /// change, visibility, editability and context-menu visibility are all evaluated again.
        /// </summary>
        private void OnUserLevelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentUserRole")
            {
                ChangeUserLevelProperty();
                UpdateContextMenuVisibility();
            }
        }

        /// <summary>
        /// Selecting the group in the model expands or collapses the node without persisting that
        /// state. A rename in the model updates the tree label.
        /// </summary>
        private void OnPropertiesGroupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PnDPropertiesGroup.IsSelected))
            {
                SetIsExpanded(PropertiesGroup.IsSelected, false);
            }

            if (e.PropertyName == nameof(PnDPropertiesGroup.Name))
            {
                ProjectTreeItemName = PropertiesGroup.Name;
            }
        }

        /// <summary>
        /// Visibility is checked first, which may close this group's dialogs. Editability is
        /// checked next, and its result is then copied to every ModuleEntry in the model, so all
        /// entries follow the group's editability.
        /// </summary>
        private void ChangeUserLevelProperty()
        {
            CheckLevelState();

            IsEditable = editabilityContext.CheckEditability();

            PropertiesGroup.ModuleEntries.ToList().ForEach(x => x.IsEditable = IsEditable);
        }

        /// <summary>
        /// If groupViewModel is not null, this group is set as ActiveGroup.
        /// If no groupViewModel is given, the first group is set as ActiveGroup.
        /// </summary>
        private void SetActiveGroup(PropertiesGroupTreeViewModel groupViewModel = null)
        {
            // Nothing happens when the parent is not a ModuleTreeViewModel or has no children.
            // When groupViewModel is null, the first PropertiesGroupTreeViewModel among the
            // parent's items is used, so the parent must then contain at least one group.
            if (ParentViewModel is ModuleTreeViewModel viewModel && viewModel.ModuleTreeItems.Count > 0)
            {
                if (groupViewModel == null)
                {
                    groupViewModel = new ObservableCollection<PropertiesGroupTreeViewModel>(
                        viewModel.ModuleTreeItems.OfType<PropertiesGroupTreeViewModel>().ToList())[0];
                }

                // Every sibling group is cleared before the chosen one is set, so afterwards only
                // groupViewModel is expanded and selected.
                viewModel.ModuleTreeItems.OfType<PropertiesGroupTreeViewModel>().ToList().ForEach(x =>
                {
                    x.IsGroupExpanded = false;
                    x.IsSelected = false;
                });
                groupViewModel.IsGroupExpanded = true;
                groupViewModel.IsSelected = true;
            }
        }

        [RelayCommand]
        private void ExportGroup()
        {
            // Makes sure a Groups folder exists under the application startup path, so the save
            // dialog can open there.
            if (!Directory.Exists(Application.StartupPath + "\\Groups"))
            {
                Directory.CreateDirectory(Application.StartupPath + "\\Groups");
            }

            using (var saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                saveFileDialog.InitialDirectory = Application.StartupPath + "\\Groups";
                // The default file name comes from a resource format string applied to the group
                // name.
                saveFileDialog.FileName = string.Format(Resources.PropertiesGroupTreeViewModel_OnExportGroupCommand__0__grp, PropertiesGroup.Name);
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // If the chosen name's extension differs from the resource extension, the same
                    // format string is applied to the whole chosen name. If the dialog is
                    // cancelled, nothing is saved.
                    if (Path.GetExtension(saveFileDialog.FileName) != Resources.PropertiesGroupTreeViewModel_OnExportGroupCommand__grp)
                    {
                        saveFileDialog.FileName = string.Format(Resources.PropertiesGroupTreeViewModel_OnExportGroupCommand__0__grp, saveFileDialog.FileName);
                    }

                    ProjectService.SavePropertiesGroupToFile(saveFileDialog.FileName, PropertiesGroup);
                }
            }
        }

        [RelayCommand(CanExecute = nameof(CanRemoveGroupCommand))]
        private void RemoveGroup()
        {
            // Runs only after the user confirms. The node is removed from the parent's items, the
            // group is removed from the project and disposed, and the project is marked changed.
            // Widgets are then notified, the first remaining group becomes active, and this node
            // is detached last.
            if (ParentViewModel is ModuleTreeViewModel viewModel && _dialogMessageService.ShowQuestion(Resources.common_Are_You_sure_, core.Properties.Resources.common_Remove_Group))
            {
                viewModel.ModuleTreeItems.Remove(this);

                ProjectService.RemovePropertiesGroupGroup(PropertiesGroup);
                PropertiesGroup.Dispose();
                ProjectService.HasChanged = true;

                // The message carries the parent tree as its new value so that listeners can
                // rebuild the group widgets.
                WeakReferenceMessenger.Default.Send(new PropertyChangedMessage<ModuleTreeViewModel>(this, "RefreshGroupsWidgets", default, viewModel));                
                // Runs after this node has left the parent's items, so the removed group can never
                // be picked as the active one.
                SetActiveGroup();
                Detach();
            }
        }

        /// <summary>
        /// Groups can be removed only while the current system is Undefined or Disconnected. With no
        /// current system, both checks are false and removal is disabled.
        /// </summary>
        private bool CanRemoveGroupCommand()
        {
            return ProjectService.CurrentSystem?.State is SystemState.Undefined ||
                   ProjectService.CurrentSystem?.State is SystemState.Disconnected;
        }

        [RelayCommand]
        private void AddControls()
        {
            // Makes this group the active one before the wizard opens.
            SetActiveGroup(this);

            // The wizard is opened on page 1 in object dictionary mode for this group. Only a true
            // dialog result applies the selection; a false or null result discards it.
            var wizardViewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<ParametersWizardViewModel>();
            wizardViewModel.GroupName = PropertiesGroup.Name;
            wizardViewModel.ActivePage = 1;
            wizardViewModel.ParameterType = SimpleParametersTypeEnumerator.ObjectDictionary;
            var result = DialogService.ShowDialog(wizardViewModel);
            if (result.HasValue && result.Value)
            {
                var dataEntryCollection = wizardViewModel.DataEntryCollection;
                var moduleEntryType = wizardViewModel.ModuleType;
                foreach (var dataEntryBase in dataEntryCollection)
                {
                    // Each new entry's name is the resource prefix followed by
                    // AppConfig.Global4DigitRandom.
                    var moduleEntry = new ModuleEntry(
                        Resources.PropertiesGroupTreeViewModel_OnAddControlsCommand_Module_ +
                        AppConfig.Global4DigitRandom, dataEntryBase, moduleEntryType);
                    // New controls start restricted to the Expert role for both editing and
                    // access, and with auto refresh turned off.
                    moduleEntry.Editability = UserRoles.Expert;
                    moduleEntry.Accessibility = UserRoles.Expert;
                    moduleEntry.AutoRefresh = false;
                    // DataEntryFactory builds a new data entry from the selected dictionary
                    // element and its ValueType. That new entry is attached using the current
                    // system's device dictionary.
                    var objectDictionaryElement = DataEntryFactory.CreateDataEntry(dataEntryBase as IObjectDictionaryElement, (dataEntryBase as IObjectDictionaryElement).ValueType);
                    moduleEntry.AddDataEntry(objectDictionaryElement as DataEntryBase, PropertiesGroup.GetPnDSystem().SystemDevice.DeviceDictionary);
                    // Text entries are shown in the plain (DEC) format.
                    if (moduleEntry.DataEntry != null && moduleEntry.DataEntry.ValueType == lanbenia.pnds.model.enums.ObjectEntryDataType.VS)
                    {
                        // Text-typed (VS) entries are switched to the DEC display format.
                        moduleEntry.ODFormat = ODFormatEnum.DEC.ToString();
                    }
                    // The model receives the entry before its view model is added to
                    // ModuleTreeItems. AddItemsToModuleEntries skips any entry whose ID GetByID
                    // already finds.
                    PropertiesGroup.AddModuleEntry(moduleEntry);
                    ModuleTreeItems.Add(new ModuleEntryTreeViewModel(moduleEntry, this));

                    // One refresh message is sent for each added entry.
                    if (ParentViewModel is ModuleTreeViewModel treeViewModel)
                    {
                        WeakReferenceMessenger.Default.Send(new PropertyChangedMessage<ModuleTreeViewModel>(this, "RefreshGroupsWidgets", default, treeViewModel));                        
                    }
                }
                wizardViewModel = null;
                // The project is marked changed once, after all the selected entries have been
                // added.
                ProjectService.HasChanged = true;
            }
        }

        [RelayCommand]
        private void SendGroup()
        {
            // Writing requires both a connected adapter and a connected device; otherwise a
            // warning is shown and nothing is written. ProjectService.CurrentSystem is
            // dereferenced here without a null check.
            if (CommService.IsAdapterConnected)
            {
                if (ProjectService.CurrentSystem.SystemDevice.ConnectionState == DeviceConnectionStateInfo.Connected)
                {
                    // Only children whose control implements IWriteValue are written; all other
                    // children are skipped.
                    foreach (var item in ModuleTreeItems)
                    {
                        if (item is ModuleEntryTreeViewModel modul && modul.ModuleEntryControl is IWriteValue writableControl)
                        {
                            writableControl.OnWriteValueCommand();
                        }
                    }
                }
                else
                {
                    _dialogMessageService.ShowWarning(
                        Resources.UCTextBoxViewModel_OnWriteValueCommand_Device_is_not_connected,
                        Resources.UCTextBoxViewModel_OnWriteValueCommand_Write_value);
                    return;
                }
            }
            else
            {
                _dialogMessageService.ShowWarning(Resources.PropertiesGroupTreeViewModel_OnSendGroupCommand_Adapter_is_not_connected,
                    Resources.UCTextBoxViewModel_OnWriteValueCommand_Write_value);
            }

        }

        [RelayCommand]
        private void ReceiveGroup()
        {
            // Uses the same two connection checks as SendGroup, then reads every writable child
            // control.
            if (CommService.IsAdapterConnected)
            {
                if (ProjectService.CurrentSystem.SystemDevice.ConnectionState == DeviceConnectionStateInfo.Connected)
                {
                    foreach (var item in ModuleTreeItems)
                    {
                        if (item is ModuleEntryTreeViewModel modul && modul.ModuleEntryControl is IWriteValue writableControl)
                        {
                            // Combo boxes backed by an object dictionary list entry call
                            // GetParameter on that entry before their value is read.
                            if (modul.ModuleEntryControl is UCComboBoxViewModel
                                {
                                    DataEntry: ObjectDictionaryListDataEntry objectDictionaryListDataEntry
                                })
                            {
                                objectDictionaryListDataEntry.GetParameter();
                            }
                            writableControl.OnReadValueCommand();
                        }

                    }
                }
                else
                {
                    _dialogMessageService.ShowWarning(
                        Resources.UCTextBoxViewModel_OnWriteValueCommand_Device_is_not_connected,
                        Resources.UCTextBoxViewModel_OnWriteValueCommand_Write_value);
                    return;
                }
            }
            else
            {
                _dialogMessageService.ShowWarning(Resources.PropertiesGroupTreeViewModel_OnSendGroupCommand_Adapter_is_not_connected,
                    Resources.UCTextBoxViewModel_OnWriteValueCommand_Write_value);
            }

        }

        [RelayCommand]
        private void ValidateGroup()
        {
            // Validation is forwarded to every writable child control. Unlike send and receive, it
            // does not check any connection.
            foreach (var item in ModuleTreeItems)
            {
                if (item is ModuleEntryTreeViewModel modul && modul.ModuleEntryControl is IWriteValue writableControl)
                {
                    writableControl.OnValidationCheckCommand();
                }
            }
        }

        [RelayCommand]
        private void UnValidateGroup()
        {
            // Mirrors ValidateGroup, forwarding the unvalidation command to every writable child.
            foreach (var item in ModuleTreeItems)
            {
                if (item is ModuleEntryTreeViewModel modul && modul.ModuleEntryControl is IWriteValue writableControl)
                {
                    writableControl.OnUnValidationCheckCommand();
                }
            }
        }

        [RelayCommand]
        private void AddSpecialControls()
        {
            // A cancelled dialog, or one with no control selected, adds nothing.
            var wizardViewModel = new ComplexParametersViewModel();
            var result = DialogService.ShowDialog(wizardViewModel);
            if (result.HasValue && result.Value)
            {
                var selectedControl = wizardViewModel.SelectedControl;
                if (selectedControl != null)
                {
                    // Dispatch is by the name of the selected control's UserControlObject. Any
                    // name that is not listed throws an ArgumentException.
                    switch (selectedControl.UserControlObject.Name)
                    {
                        case "UCAutosetupViewModel":
                            OnAddAutosetupCommand();
                            break;
                        case "UCFirmwareUpdateViewModel":
                            OnAddFirmwareUpdateCommand();
                            break;
                        case "UCJogModeViewModel":
                            OnAddJogConsoleCommand();
                            break;
                        case "UCMemoViewModel":
                            OnAddMemoTextCommand();
                            break;
                        case "UCMovingTestViewModel":
                            OnAddMovingTestCommand();
                            break;
                        case "ScriptingViewModel":
                            OnAddScriptingCommand();
                            break;
                        case "PrototypeNanoJControlViewModel":
                            OnAddNanoJCommand();
                            break;
                        case "UCPdoMappingViewModel":
                            OnAddPdoMappingCommand();
                            break;
                        case "UCCanSettingsViewModel":
                            OnAddCanSettingsCommand();
                            break;
                        case "UCModbusRtuSettingsViewModel":
                            OnAddModbusRTUSettingsCommand();
                            break;
                        case "UCEthernetSettingsViewModel":
                            OnEthernetSettingsCommand();
                            break;
                        case "UCTuningViewModel":
                            OnAddTuningCommand();
                            break;
                        default:
                            throw new ArgumentException(
                                Resources.PropertiesGroupTreeViewModel_OnAddSpecialControlsCommand_Invalid_complex_control_selection_);
                    }
                }
            }
        }

        /// <summary>
        /// Each of these handlers follows the same steps: create the module entry, build its
        /// default data entries, add it to the model and then to the tree, and mark the project
        /// changed. They send no widget refresh message and do not change the active group.
        /// </summary>
        private void OnAddPdoMappingCommand()
        {
            var pdoMappingModule = new PdoMappingModuleEntry();
            pdoMappingModule.CreateDefaultDataEntries();
            PropertiesGroup.AddModuleEntry(pdoMappingModule);
            ModuleTreeItems.Add(new ModuleEntryTreeViewModel(pdoMappingModule, this));
            ProjectService.HasChanged = true;
        }

        private void OnAddMemoTextCommand()
        {
            var memoModule = new MemoTextModuleEntry();
            memoModule.CreateDefaultDataEntries();
            PropertiesGroup.AddModuleEntry(memoModule);
            ModuleTreeItems.Add(new ModuleEntryTreeViewModel(memoModule, this));
            ProjectService.HasChanged = true;
        }

        private void OnAddJogConsoleCommand()
        {
            var jogConsoleModuleEntry = new JogModeModuleEntry();
            jogConsoleModuleEntry.CreateDefaultDataEntries();
            PropertiesGroup.AddModuleEntry(jogConsoleModuleEntry);
            ModuleTreeItems.Add(new ModuleEntryTreeViewModel(jogConsoleModuleEntry, this));
            ProjectService.HasChanged = true;
        }

        private void OnAddAutosetupCommand()
        {
            var autosetupModuleEntry = new AutosetupModuleEntry();
            autosetupModuleEntry.CreateDefaultDataEntries();
            PropertiesGroup.AddModuleEntry(autosetupModuleEntry);
            ModuleTreeItems.Add(new ModuleEntryTreeViewModel(autosetupModuleEntry, this));
            ProjectService.HasChanged = true;
        }

        private void OnAddMovingTestCommand()
        {
            var movingTestModuleEntry = new MovingTestModuleEntry();
            movingTestModuleEntry.CreateDefaultDataEntries();
            PropertiesGroup.AddModuleEntry(movingTestModuleEntry);
            ModuleTreeItems.Add(new ModuleEntryTreeViewModel(movingTestModuleEntry, this));
            ProjectService.HasChanged = true;
        }

        private void OnAddScriptingCommand()
        {
            var scriptingModuleEntry = new ScriptingModuleEntry();
            scriptingModuleEntry.CreateDefaultDataEntries();
            PropertiesGroup.AddModuleEntry(scriptingModuleEntry);
            ModuleTreeItems.Add(new ModuleEntryTreeViewModel(scriptingModuleEntry, this));
            ProjectService.HasChanged = true;
        }

        private void OnAddTuningCommand()
        {
            var tuningModuleEntry = new TuningModuleEntry();
            tuningModuleEntry.CreateDefaultDataEntries();
            PropertiesGroup.AddModuleEntry(tuningModuleEntry);
            ModuleTreeItems.Add(new ModuleEntryTreeViewModel(tuningModuleEntry, this));
            ProjectService.HasChanged = true;
        }

        private void OnAddCanSettingsCommand()
        {
            var canSettingsModuleEntry = new CanSettingsModuleEntry();
            canSettingsModuleEntry.CreateDefaultDataEntries();
            PropertiesGroup.AddModuleEntry(canSettingsModuleEntry);
            ModuleTreeItems.Add(new ModuleEntryTreeViewModel(canSettingsModuleEntry, this));
            ProjectService.HasChanged = true;
        }

        private void OnAddModbusRTUSettingsCommand()
        {
            var modbusRtuSettingsModuleEntry = new ModbusRtuSettingsModuleEntry();
            modbusRtuSettingsModuleEntry.CreateDefaultDataEntries();
            PropertiesGroup.AddModuleEntry(modbusRtuSettingsModuleEntry);
            ModuleTreeItems.Add(new ModuleEntryTreeViewModel(modbusRtuSettingsModuleEntry, this));
            ProjectService.HasChanged = true;
        }

        private void OnEthernetSettingsCommand()
        {
            // The Ethernet settings handler uses EthernetSettingsControlEntry but otherwise
            // follows the same steps.
            var ethernetSettingsModuleEntry = new EthernetSettingsControlEntry();
            ethernetSettingsModuleEntry.CreateDefaultDataEntries();
            PropertiesGroup.AddModuleEntry(ethernetSettingsModuleEntry);
            ModuleTreeItems.Add(new ModuleEntryTreeViewModel(ethernetSettingsModuleEntry, this));
            ProjectService.HasChanged = true;
        }

        private void OnAddFirmwareUpdateCommand()
        {
            var firmwareUpdateModuleEntry = new FirmwareUpdateModuleEntry();
            firmwareUpdateModuleEntry.CreateDefaultDataEntries();
            PropertiesGroup.AddModuleEntry(firmwareUpdateModuleEntry);
            ModuleTreeItems.Add(new ModuleEntryTreeViewModel(firmwareUpdateModuleEntry, this));
            ProjectService.HasChanged = true;
        }

        private void OnAddNanoJCommand()
        {
            var nanojModuleEntry = new NanoJComplexParameterModuleEntry();
            nanojModuleEntry.CreateDefaultDataEntries();
            PropertiesGroup.AddModuleEntry(nanojModuleEntry);
            ModuleTreeItems.Add(new ModuleEntryTreeViewModel(nanojModuleEntry, this));
            ProjectService.HasChanged = true;
        }

        [RelayCommand]
        private void GroupProperties()
        {
            // Loads the group's Properties list and broadcasts a ChangePropertiesMessage with this
            // view model as its sender.
            Properties = PropertiesGroup.Properties;
            WeakReferenceMessenger.Default.Send(new ChangePropertiesMessage(this, true));
        }

        private void OnUserControlClick()
        {
            // Loads the group's Properties list and opens a modeless dialog for this view model.
            Properties = PropertiesGroup.Properties;
            ModelessDialogService.Show(this, false, true, true);
        }

        public override void ModuleTreeItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Position numbers are repaired before the change is mirrored, so Move and Insert work
            // on a clean sequence from 0 to n-1. Replace and Reset actions are not mirrored into
            // the model.
            if (CheckPositionIndicesForError(PropertiesGroup.ModuleEntries))
            {
                FixPositionIndices(PropertiesGroup.ModuleEntries);
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddItemsToModuleEntries(e);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveItemsFromModuleEntries(e);
                    break;
                case NotifyCollectionChangedAction.Move:
                    MoveItemsWithinModuleEntries(e);
                    break;
            }
        }

        private void MoveItemsWithinModuleEntries(NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
            {
                return;
            }

            foreach (object newChildObject in e.NewItems)
            {
                if (newChildObject is ModuleEntryTreeViewModel)
                {
                    // The model is moved with the same indices the tree collection reports, and
                    // PositionNo values are then renumbered to match.
                    PropertiesGroup.MoveItem(e.OldStartingIndex, e.NewStartingIndex);
                    ReindexModuleEntries(e.OldStartingIndex, e.NewStartingIndex, PropertiesGroup.ModuleEntries);
                    ProjectService.HasChanged = true;
                }
            }
        }

        private void RemoveItemsFromModuleEntries(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems == null)
            {
                return;
            }

            foreach (object oldChildObject in e.OldItems)
            {
                if (oldChildObject is ModuleEntryTreeViewModel oldModuleEntryTreeViewModel)
                {
                    // Each removed child's ModuleEntry is removed from the model; items of other
                    // types are ignored.
                    PropertiesGroup.RemoveNode(oldModuleEntryTreeViewModel.ModuleEntry);
                    ProjectService.HasChanged = true;
                }
            }
        }

        private void AddItemsToModuleEntries(NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
            {
                return;
            }

            foreach (object newChildObject in e.NewItems)
            {
                // Entries the group already holds by ID are skipped. This covers entries that were
                // added to the model before their view model was added to the tree.
                if (newChildObject is ModuleEntryTreeViewModel newModuleEntryTreeViewModel &&
                    PropertiesGroup.GetByID(newModuleEntryTreeViewModel.ModuleEntry.ID) == null)
                {
                    // When the model already has entries, the new one is inserted at the tree
                    // index; when it is empty, the entry is appended.
                    if (PropertiesGroup.ModuleEntries.Count > 0)
                    {
                        PropertiesGroup.InsertModuleEntry(newModuleEntryTreeViewModel.ModuleEntry, e.NewStartingIndex);
                    }
                    else
                    {
                        PropertiesGroup.AddModuleEntry(newModuleEntryTreeViewModel.ModuleEntry);
                    }
                    // Sets this group as the child's parent, whatever parent the child had before.
                    newModuleEntryTreeViewModel.ParentViewModel = this;
                    ProjectService.HasChanged = true;
                }
            }
        }

        /// <summary>
        /// Uses two passes: the moved entry is parked at -1 and the gap it leaves is closed, then
        /// the entry is placed at the new index and the entries from there upward are shifted up.
        /// Example with positions 0 to 4 and a move from 1 to 3: the first pass gives the moved
        /// entry -1 and turns 2,3,4 into 1,2,3. The second pass gives the moved entry 3 and turns
        /// the former 4, which had become 3, back into 4.
        /// </summary>
        private static void ReindexModuleEntries(int oldStartingIndex, int newStartingIndex,
            ObservableCollection<ModuleEntry> moduleEntries)
        {
            foreach (var moduleEntry in moduleEntries)
            {
                if (moduleEntry.PositionNo == oldStartingIndex)
                {
                    moduleEntry.PositionNo = -1;
                }
                else if (moduleEntry.PositionNo > oldStartingIndex)
                {
                    moduleEntry.PositionNo--;
                }
            }

            foreach (ModuleEntry moduleEntry in moduleEntries)
            {
                if (moduleEntry.PositionNo == -1)
                {
                    moduleEntry.PositionNo = newStartingIndex;
                }
                else if (moduleEntry.PositionNo >= newStartingIndex)
                {
                    moduleEntry.PositionNo++;
                }
            }
        }

        /// <summary>
        /// Sorts by the current PositionNo and renumbers the entries from 0 upward, keeping their
        /// relative order. OrderBy is stable, so entries with the same position keep their
        /// collection order. For example, positions {0,0,2} become 0,1,2, and {5,7} become 0,1.
        /// </summary>
        private static void FixPositionIndices(ObservableCollection<ModuleEntry> moduleEntries)
        {
            var i = 0;
            foreach (var child in moduleEntries.OrderBy(x => x.PositionNo))
            {
                child.PositionNo = i;
                i++;
            }
        }

        /// <summary>
        /// Returns true unless each number from 0 to Count-1 occurs exactly once. For example,
        /// {0,2} with a count of 2 is an error because 1 is missing, {1,1} is an error because 0 is
        /// missing, and an empty collection is not an error.
        /// </summary>
        private static bool CheckPositionIndicesForError(ObservableCollection<ModuleEntry> moduleEntries)
        {
            for (int i = 0; i < moduleEntries.Count; i++)
            {
                if (moduleEntries.Count(x => x.PositionNo == i) != 1)
                {
                    return true;
                }
            }

            return false;
        }

        private void UpdatePropertyValueByKey(string key, string value)
        {
            // An existing key is updated in place. A missing key gets a new entry appended to the
            // Properties list.
            var existKeyValueProperty = PropertiesGroup.Properties.FirstOrDefault(i => i.Key == key);
            if (existKeyValueProperty != null)
            {
                var propertyIndex = PropertiesGroup.Properties.IndexOf(existKeyValueProperty);
                // Existing Accessibility and Editability combo entries have their list type,
                // UserRoles option names and enabled flag refreshed, as well as their value.
                if ((key == PropertiesType.Accessibility.GetDescription() ||
                     key == PropertiesType.Editability.GetDescription()) &&
                    PropertiesGroup.Properties[propertyIndex] is ComboBoxPropertyKeyValuePair)
                {
                    (PropertiesGroup.Properties[propertyIndex] as ComboBoxPropertyKeyValuePair).PropertyType = PropertyTypeEnum.ListType.GetDescription();
                    (PropertiesGroup.Properties[propertyIndex] as ComboBoxPropertyKeyValuePair).PropertyValue = Enum.GetNames(typeof(UserRoles)).ToList();
                    (PropertiesGroup.Properties[propertyIndex] as ComboBoxPropertyKeyValuePair).IsControlEnabled = true;
                    (PropertiesGroup.Properties[propertyIndex] as ComboBoxPropertyKeyValuePair).Value = value;
                }
                else
                {
                    PropertiesGroup.Properties[propertyIndex].Value = value;
                }
            }
            else
            {
                // Access-related keys are created as combo boxes; every other key becomes a plain
                // key-value pair.
                if (key == PropertiesType.Accessibility.GetDescription() ||
                    key == PropertiesType.Editability.GetDescription())
                {
                    PropertiesGroup.Properties.Add(new ComboBoxPropertyKeyValuePair()
                    {
                        Key = key,
                        Value = value,
                        PropertyType = PropertyTypeEnum.ListType.GetDescription(),
                        PropertyValue = Enum.GetNames(typeof(UserRoles)).ToList(),
                        IsControlEnabled = true
                    });
                }
                else
                {
                    PropertiesGroup.Properties.Add(new PnDKeyValuePair()
                    {
                        Key = key,
                        Value = value
                    });
                }
            }
        }

        /// <summary>
        /// Recomputes visibility for the current role. When the group becomes hidden, any modeless
        /// dialogs opened for its data are closed.
        /// </summary>
        private void CheckLevelState()
        {
            IsLevelVisible = visibilityContext.CheckVisibility();

            if (!IsLevelVisible)
            {
                ModelessDialogService.CloseModelessDialogs(this, DataObject);
            }
        }

        public override void OnCurrentCellChanged(object sender)
        {
            // Cells that cannot be parsed into a key-value pair are ignored. Otherwise the base
            // handler runs first, and then the edited value is written to the matching model
            // field.
            var keyValuePair = _ucPropertiesTypeService.ParseTargetKeyValue(sender);
            if (keyValuePair != null)
            {
                base.OnCurrentCellChanged(sender);

                var propertyType = _ucPropertiesTypeService.ParsePropertyTypeDescription(keyValuePair);

                if (propertyType != null)
                {
                    switch (propertyType.Value)
                    {
                        case PropertiesType.Name:
                            PropertiesGroup.Name = keyValuePair.Value;
                            break;
                        case PropertiesType.Version:
                            PropertiesGroup.Version = keyValuePair.Value;
                            break;
                        case PropertiesType.Description:
                            PropertiesGroup.Description = keyValuePair.Value;
                            break;
                        case PropertiesType.Accessibility:
                            // The displayed description is converted back into a UserRoles value.
                            // An Accessibility change only re-checks visibility, while an
                            // Editability change also recomputes editability and applies it to
                            // every entry.
                            PropertiesGroup.Accessibility = EnumHelper.GetValueFromDescription<UserRoles>(keyValuePair.Value);
                            CheckLevelState();
                            break;
                        case PropertiesType.Editability:
                            PropertiesGroup.Editability = EnumHelper.GetValueFromDescription<UserRoles>(keyValuePair.Value);
                            ChangeUserLevelProperty();
                            break;
                        default:
                            // Property types with no case here are only logged; the model is not
                            // changed.
                            Log.Warning("Properties View",
                                $"Unable to update the value of the property '{propertyType}' in '{this}'.");
                            break;
                    }
                }
            }
        }

        [RelayCommand(CanExecute = nameof(CanPasteCommand))]
        private void PasteControl()
        {
            // Nothing happens when the clipboard holds no module entry.
            var moduleEntry = _clipboard.PasteModuleEntry<ModuleEntry>();
            if (moduleEntry == null)
            {
                return;
            }

            // New IDs are given to the entry and its data entry, so the pasted copy does not share
            // IDs with its source and is not taken for an existing entry by the ID checks in this
            // group.
            moduleEntry.ResetID();
            moduleEntry.DataEntry?.ResetID();
            PropertiesGroup.AddModuleEntry(moduleEntry);
            ModuleTreeItems.Add(new ModuleEntryTreeViewModel(moduleEntry, this));
            (moduleEntry.DataEntry as IObjectDictionaryElement)?.DataEntryToOdCheck(moduleEntry.GetPnDSystem()
                .SystemDevice.DeviceDictionary);
            if (ParentViewModel is ModuleTreeViewModel treeViewModel)
            {
                WeakReferenceMessenger.Default.Send(new PropertyChangedMessage<ModuleTreeViewModel>(this, "RefreshGroupsWidgets", null, treeViewModel));
            }
            ProjectService.HasChanged = true;
        }

        private bool CanPasteCommand()
        {
            // Recomputed when NotifyCanExecuteChanged is called in Receive.
            return HaveModuleEntryInClipboard();
        }

        private bool HaveModuleEntryInClipboard()
        {
            return _clipboard.IsAvailableModuleEntry<ModuleEntry>();
        }

        [RelayCommand]
        private void CopyGroupControls()
        {
            // Copies the whole group structure to the clipboard and broadcasts
            // "CopyPropertiesGroupMessage", which is built from "Copy", the name "PropertiesGroup"
            // and "Message".
            _clipboard.CopyTreeDataStructure(PropertiesGroup);
            WeakReferenceMessenger.Default.Send(new NotificationMessage("Copy" + nameof(PropertiesGroup) + "Message"));
        }

        public void Receive(NotificationMessage message)
        {
            // Only the simple-control copy notification makes this node re-query whether it can
            // paste.
            if (message.Notification == "CopySimpleControlMessage")
            {
                PasteControlCommand.NotifyCanExecuteChanged();
                OnPropertyChanged(nameof(PasteControlCommand));
            }
        }

        /// <summary>
        /// Together with the next field, generates observable IsMouseOver and IsContextMenuVisible
        /// properties.
        /// </summary>
        [ObservableProperty]
        private bool _isMouseOver;

        [ObservableProperty]
        private bool _isContextMenuVisible;

        [RelayCommand]
        private void MouseEnter()
        {
            // Hovering re-evaluates whether the context menu is visible; the hover state itself
            // does not affect the result.
            IsMouseOver = true;
            UpdateContextMenuVisibility();
        }

        [RelayCommand]
        private void MouseLeave()
        {
            IsMouseOver = false;
            UpdateContextMenuVisibility();
        }

        private void UpdateContextMenuVisibility()
        {
            // The context menu is shown only while the current user level is Expert.
            IsContextMenuVisible = UIControlService.CurrentUserLevel == UserRoles.Expert;
        }
    }
}
