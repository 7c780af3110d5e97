/*
 * Presents one PnDSystem as a node in the project tree and keeps the node and the model in step.
 * The constructor wraps the system's module groups and ordinary modules in child view models,
 * copies the system's fields into its key/value property list, builds a document-viewer combo box
 * from local files and subscribes to events from the UI control, comm, project and oscilloscope
 * services and from the system's device. Relay commands add, import, paste, copy, export and
 * remove modules, groups or the whole system; the adding commands write to the model, add a
 * matching child view model and mark the project as changed. Edits made in the properties grid
 * flow back through OnCurrentCellChanged, and messenger messages refresh paste availability,
 * context-menu visibility and the document list. Dispose and Detach undo the event subscriptions,
 * and Detach also detaches the children and closes this node's modeless dialogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.service.ui;
using lanbenia.pnds.service.usermanagement;
using lanbenia.pnds.viewmodel.application.visibility;
using lanbenia.pnds.viewmodel.application.visibility.strategies.visibility;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.wpfbase.dialogs;
using lanbenia.pnds.viewmodel.modules;
using Nlc;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;

using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using lanbenia.techbase.general;
using Serilog;


namespace lanbenia.pnds.viewmodel.application.areas.navigation
{
    public sealed partial class ModuleSystemTreeViewModel :
        ProjectTreeItemBaseViewModel,
        parameters.single.IPropertiesParameter,
        IDisposable,
        IRecipient<PropertyChangedMessage<bool>>,
        IRecipient<NotificationMessage>,
        IRecipient<UpdateDocumentViewerPropertiesMessage>
    {
        /// <summary>
        /// These three services are resolved from the IoC container as field initializers, so they
        /// are already set when the constructor body runs; the oscilloscope and project services
        /// below are resolved inside the constructor instead.
        /// </summary>
        private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
        private readonly IDocumentViewerService _documentViewerService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDocumentViewerService>();
        private readonly IClipboardService _clipboard = IocHandler.Instance.ServiceProvider.GetRequiredService<IClipboardService>();
        private readonly IOscilloscopeService _oscilloscopeService;
        private readonly IProjectService _projectService;
        private readonly VisibilityContext visibilityContext;
        private bool isExpanded;
        private bool isConnected;

        /// <summary>
        /// The toolkit's source generator turns this field into an observable IsContextMenuVisible
        /// property, which UpdateContextMenuVisibility sets.
        /// </summary>
        [ObservableProperty]
        private bool _isContextMenuVisible;

        /// <summary>
        /// Builds the node from the system model: children first, then the property list, then the
        /// event subscriptions that Dispose and Detach later remove.
        /// </summary>
        public ModuleSystemTreeViewModel(PnDSystem moduleSystem, ProjectsTreeViewModel parentViewModel) :
            base(moduleSystem, parentViewModel)
        {
            Dispose();
            IsActive = true;
            _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();

            _oscilloscopeService = IocHandler.Instance.ServiceProvider.GetRequiredService<IOscilloscopeService>();
            SystemConnectCommand = new RelayCommand(OnSystemConnectCommand);
            // Groups become ModulesGroupTreeViewModel and plain modules become
            // ModuleTreeViewModel; monitoring modules and any other sibling types get no tree
            // item, so a monitoring module added by ImportModule stays out of the tree.
            foreach (ITreeNode<ItemViewModel> node in ModuleSystem.Siblings)
            {
                if (node is PnDModulesGroup modulesGroup)
                {
                    ModuleTreeItems.Add(new ModulesGroupTreeViewModel(modulesGroup, this));
                }
                if (node is PnDModule module and not PnDMonitoringModule)
                {
                    ModuleTreeItems.Add(new ModuleTreeViewModel(module, this));
                }
            }
            ProjectTreeItemName = ModuleSystem.Name;

            // Each call either overwrites the existing entry with this key or appends a new one,
            // so building a second view model over the same system does not duplicate these five
            // rows.
            UpdatePropertyValueByKey(PropertiesType.Name.GetDescription(), ModuleSystem.Name);
            UpdatePropertyValueByKey(PropertiesType.Version.GetDescription(), ModuleSystem.Version);
            UpdatePropertyValueByKey(PropertiesType.Description.GetDescription(), ModuleSystem.Description);
            UpdatePropertyValueByKey(PropertiesType.CompatibleDevicesFilter.GetDescription(), ModuleSystem.CompatibleDevicesFilter);
            UpdatePropertyValueByKey(PropertiesType.CompatibleFirmwaresFilter.GetDescription(), ModuleSystem.CompatibleFirmwaresFilter);

            // Runs after the five plain properties are in place, because it ends by publishing the
            // property list through SystemProperties.
            GenerateDocumentViewerProperty();

            IUserLevelService userLevelService = IocHandler.Instance.ServiceProvider.GetRequiredService<IUserLevelService>();
            visibilityContext = new VisibilityContext(this.ModuleSystem, userLevelService);
            visibilityContext.SetVisibilityStrategy(new SimpleVisibilityStrategy());
            // These subscriptions mirror the removals in Dispose and ProjectService_SystemAdded; a
            // handler added here and not removed there would keep this node alive after it leaves
            // the tree.
            UIControlService.PropertyChanged += SetEnableDisableControlsState;
            CommService.SystemDeviceConnectionStateUpdated += OnSystemDeviceConnected;
            ModuleSystem.PropertyChanged += OnModuleSystemPropertyChanged;
            // Raised once up front so the bound connect button picks up its enabled state before
            // any service event arrives.
            OnPropertyChanged(nameof(IsConnectButtonEnabled));

            // Without a device there is nothing to watch, and IsConnected stays false until a
            // connection event sets it.
            if (ModuleSystem.SystemDevice is not null)
            {
                ModuleSystem.SystemDevice.PropertyChanged += SystemDevicePropertyChanged;
                IsConnected = ModuleSystem.SystemDevice.IsConnectedAny;
            }
            ProjectService.SystemAdded += ProjectService_SystemAdded;

            if (_oscilloscopeService != null)
            {
                _oscilloscopeService.OscilloscopeStarted += OscilloscopeService_StateChanged;
                _oscilloscopeService.OscilloscopeStopped += OscilloscopeService_StateChanged;
            }
        }

        /// <summary>
        /// Rebuilds the document-viewer combo row: any existing combo row with this key is removed,
        /// and a fresh one is added only when the local base path is valid and holds at least one
        /// document.
        /// </summary>
        private void GenerateDocumentViewerProperty()
        {
            ComboBoxPropertyKeyValuePair documentViewerProperty = new()
            {
                Key = PropertiesType.DocumentViewerFileName.GetDescription(),
                PropertyType = PropertyTypeEnum.Combobox.GetDescription(),
                Value = string.Empty
            };

            PnDKeyValuePair existingDocumentViewerProperty = ModuleSystem.Properties.FirstOrDefault(x =>
                x.Key == PropertiesType.DocumentViewerFileName.GetDescription() && x.PropertyType == PropertyTypeEnum.Combobox.GetDescription());

            if (existingDocumentViewerProperty is not null)
            {
                ModuleSystem.Properties.Remove(existingDocumentViewerProperty);
            }

            if (_documentViewerService.IsValidLocalBasePath)
            {
                // Only file names are offered in the combo; for example a path ending in
                // \docs\manual.pdf becomes the entry manual.pdf, and that name is what
                // SetLocalDocumentName later receives.
                IEnumerable<string> filesPaths = _documentViewerService.ListPathToLocalDocuments();

                if (filesPaths.Any())
                {
                    List<string> fileNames = new();

                    foreach (string file in filesPaths)
                    {
                        fileNames.Add(Path.GetFileName(file));
                    }

                    documentViewerProperty.PropertyValue = fileNames;
                    ModuleSystem.Properties.Add(documentViewerProperty);
                }
            }

            // The saved target is restored as the selected value only if it still names a listed
            // file; otherwise the row starts with an empty value.
            if (documentViewerProperty.PropertyValue.Contains(ModuleSystem.DocumentViewerTarget))
            {
                documentViewerProperty.Value = ModuleSystem.DocumentViewerTarget;
            }

            // Raised by hand because the list was changed in place, which would not otherwise
            // announce a new Properties value on the model.
            ModuleSystem.OnPropertyChanged(nameof(ModuleSystem.Properties));

            SystemProperties();
        }

        /// <summary>
        /// Detaches the children before this node so their own subscriptions go first, then unhooks
        /// this node's events and closes the modeless dialogs opened for its data object before
        /// handing over to the base class.
        /// </summary>
        public override void Detach()
        {
            ModuleTreeItems
                .OfType<IDetachable>()
                .ToList()
                .ForEach(x => x.Detach());

            Dispose();
            ModelessDialogService.CloseModelessDialogs(this, DataObject);

            ProjectService.SystemAdded -= ProjectService_SystemAdded;
            base.Detach();
        }

        /// <summary>
        /// Removes every handler the constructor added; for ordinary events, removing a handler
        /// that is not attached does nothing, so calling this more than once is harmless.
        /// </summary>
        public void Dispose()
        {
            if (ModuleSystem.SystemDevice is not null)
            {
                ModuleSystem.SystemDevice.PropertyChanged -= SystemDevicePropertyChanged;
            }
            UIControlService.PropertyChanged -= SetEnableDisableControlsState;
            CommService.SystemDeviceConnectionStateUpdated -= OnSystemDeviceConnected;
            ModuleSystem.PropertyChanged -= OnModuleSystemPropertyChanged;
            ProjectService.SystemAdded -= ProjectService_SystemAdded;

            if (_oscilloscopeService != null)
            {
                _oscilloscopeService.OscilloscopeStarted -= OscilloscopeService_StateChanged;
                _oscilloscopeService.OscilloscopeStopped -= OscilloscopeService_StateChanged;
            }
        }

        private void OscilloscopeService_StateChanged()
        {
            OnPropertyChanged(nameof(IsConnectButtonEnabled));
        }

        /// <summary>
        /// Fires for every system added to the project and reacts only when the added system has
        /// this node's ID. Each handler is removed before it is added again, so each remains
        /// subscribed exactly once however many times this runs.
        /// </summary>
        private void ProjectService_SystemAdded(PnDSystem system)
        {
            if (PnDProjectDataStructure.ID == system.ID)
            {
                if (ModuleSystem.SystemDevice is not null)
                {
                    ModuleSystem.SystemDevice.PropertyChanged -= SystemDevicePropertyChanged;
                }
                ModuleSystem.PropertyChanged -= OnModuleSystemPropertyChanged;
                CommService.SystemDeviceConnectionStateUpdated -= OnSystemDeviceConnected;
                UIControlService.PropertyChanged -= SetEnableDisableControlsState;
                UIControlService.PropertyChanged += SetEnableDisableControlsState;
                CommService.SystemDeviceConnectionStateUpdated += OnSystemDeviceConnected;
                ModuleSystem.PropertyChanged += OnModuleSystemPropertyChanged;
                if (ModuleSystem.SystemDevice is not null)
                {
                    ModuleSystem.SystemDevice.PropertyChanged += SystemDevicePropertyChanged;
                }
            }
        }

        /// <summary>
        /// Exposed as the key by which Detach closes the modeless dialogs opened for this system.
        /// </summary>
        public object DataObject => PnDProjectDataStructure;

        public bool IsExpanded
        {
            get => isExpanded;
            // Any change, collapsing included, forces the parent projects node open, so a system
            // that expands is never hidden under a collapsed parent.
            set
            {
                if (isExpanded != value)
                {
                    isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));

                    if (ParentViewModel is ProjectsTreeViewModel projectsTreeViewModel)
                    {
                        projectsTreeViewModel.IsExpanded = true;
                    }
                }
            }
        }

        public bool IsConnected
        {
            get => this.isConnected;
            // Raises the change notification on every assignment, even when the value is the same.
            private set
            {
                this.isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        public SystemConnectionState ConnectionState => ModuleSystem.SystemDevice.SystemConnectionState;

        public PnDSystem ModuleSystem => PnDProjectDataStructure as PnDSystem;

        /// <summary>
        /// A new command instance is created on each read of this property.
        /// </summary>
        public RelayCommand<object> CurrentCellChanged => new(OnCurrentCellChanged);

        public RelayCommand SystemConnectCommand { get; }

        /// <summary>
        /// Computed on every read, which is why the oscilloscope, UI control and connect paths all
        /// just raise a change for it rather than storing a value.
        /// </summary>
        public bool IsConnectButtonEnabled => _projectService.CanConnectOrDisconnectAdapter();

        public void SetEnableDisableControlsState(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // An event handler should in general only bother with the instance that sent the notification.
            if (sender is not lanbenia.pnds.service.ui.UIControlService) return;
            {
                // A UI control change refreshes three things at once: the connect button, the
                // connection flag, which reads false when there is no device, and the context
                // menu.
                OnPropertyChanged(nameof(IsConnectButtonEnabled));
                if (ModuleSystem is not null)
                {
                    IsConnected = ModuleSystem.SystemDevice?.IsConnectedAny ?? false;
                }
                UpdateContextMenuVisibility();
            }
        }

        /// <summary>
        /// Re-points the grid at the model's current list and then shows this node's modeless
        /// dialog.
        /// </summary>
        public void ReloadProperties()
        {
            Properties = ModuleSystem.Properties;
            ModelessDialogService.Show(this, false, true, true);
        }

        /// <summary>
        /// Looks only at the first child: a group is expanded and asked to open its own first
        /// child, a module is only expanded, and an empty tree does nothing.
        /// </summary>
        public void OpenAndSelectFirstChild()
        {
            if (ModuleTreeItems.FirstOrDefault() is ModulesGroupTreeViewModel moduleGroupVm)
            {
                moduleGroupVm.IsExpanded = true;
                moduleGroupVm.OpenAndSelectFirstChild();
            }
            else if (ModuleTreeItems.FirstOrDefault() is ModuleTreeViewModel moduleVm)
            {
                moduleVm.IsExpanded = true;
            }
        }

        [RelayCommand]
        private void AddModule()
        {
            // Create new module
            PnDModule newPnDModule = new()
            {
                Name = Resources.ModulesGroupTreeViewModel_OnAddModuleToGroupCommand_New_Module,
                Accessibility = UserRoles.Expert,
                Editability = UserRoles.Expert,
                IsEditable = true
            };

            // Create and setup view model. Use new module as base.
            ModuleTreeViewModel viewModel = new(newPnDModule, this)
            {
                IsExpanded = true,
                IsSelected = true
            };

            // Open control group window
            ModuleSystem.AddModule(newPnDModule);
            // The module joins the system before its control-group dialog opens, so that dialog
            // works on a module already in the system; the tree item is added only afterwards.
            viewModel.AddControlGroupCommand.Execute(this);

            ModuleTreeItems.Add(viewModel);
            OnPropertyChanged(nameof(ModuleTreeItems));
            ProjectService.HasChanged = true;
        }

        [RelayCommand]
        private void AddModulesGroup()
        {
            // Create new module group
            PnDModulesGroup newPnDModuleGroup = new()
            {
                Name = Resources.ModuleSystemTreeViewModel_OnAddModulesGroupCommand_New_Module_group,
                Accessibility = UserRoles.Expert,
                Editability = UserRoles.Expert,
                IsEditable = true
            };

            // Create and setup view model. Use new module group as base.
            ModulesGroupTreeViewModel viewModel = new(newPnDModuleGroup, this)
            {
                IsExpanded = true,
                IsSelected = true
            };

            // Unlike AddModule, no dialog opens; the empty group is added to the model and then to
            // the tree.
            ModuleSystem.AddModulesGroup(newPnDModuleGroup);

            ModuleTreeItems.Add(viewModel);
            OnPropertyChanged(nameof(ModuleTreeItems));
            ProjectService.HasChanged = true;
        }

        [RelayCommand]
        private void ImportModulesGroup()
        {
            // The dialog opens in the ModulesGroups subfolder when it exists and in the startup
            // folder otherwise; for example with a startup folder C:\App and C:\App\ModulesGroups
            // present, it opens there.
            string startupPath = Application.StartupPath ?? "";
            if (Directory.Exists(startupPath + @"\ModulesGroups"))
            {
                startupPath += @"\ModulesGroups";
            }

            using OpenFileDialog openFileDialog = new()
            {
                InitialDirectory = startupPath,
                Filter = Resources.ModuleSystemTreeViewModel_OnImportModulesGroupCommand_Lanbenia_modules_groups___mg
            };

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The group's IDs are changed by ChangeAllIDs before it joins the system, so the
                // added group does not keep the IDs read from the file.
                PnDModulesGroup modulesGroup = ProjectService.OpenModulesGroupFromFile(openFileDialog.FileName);
                modulesGroup.ChangeAllIDs();
                ModuleSystem.AddModulesGroup(modulesGroup);

                // Create and setup view model. Use new module group as base.
                ModulesGroupTreeViewModel modulesGroupViewModel = new(modulesGroup, this)
                {
                    IsExpanded = true,
                    IsSelected = true
                };

                ModuleTreeItems.Add(modulesGroupViewModel);
                // The imported group's data entries are checked against the device dictionary of
                // the system's device; this step runs after the group was added to the system.
                modulesGroup.DataEntriesToODCheck(modulesGroup.GetPnDSystem().SystemDevice.DeviceDictionary);
                OnPropertyChanged(nameof(ModuleTreeItems));
                ProjectService.HasChanged = true;
            }
        }

        [RelayCommand]
        private void ImportModule()
        {
            // Same folder rule as ImportModulesGroup, using the Modules subfolder.
            string startupPath = Application.StartupPath ?? "";
            if (Directory.Exists(startupPath + @"\Modules"))
            {
                startupPath += @"\Modules";
            }

            using OpenFileDialog openFileDialog = new()
            {
                InitialDirectory = startupPath,
                Filter = Resources.ModulesGroupTreeViewModel_OnImportModuleCommand_Lanbenia_modules___msys
            };

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                PnDModule module = ProjectService.OpenModuleFromFile(openFileDialog.FileName);
                module.ChangeAllIDs();
                ModuleSystem.AddModule(module);

                // Create and setup view model. Use new module as base.
                ModuleTreeViewModel moduleViewModel = new(module, this)
                {
                    IsExpanded = true,
                    IsSelected = true
                };

                ModuleTreeItems.Add(moduleViewModel);
                module.DataEntriesToODCheck(module.GetPnDSystem().SystemDevice.DeviceDictionary);
                OnPropertyChanged(nameof(ModuleTreeItems));
                ProjectService.HasChanged = true;

                // Modules flagged for auto-import also get a monitoring module in the system; the
                // constructor skips such modules, so they never appear as tree items.
                if (module.AutoImportActualValues)
                {
                    this.ModuleSystem.AddMonitoringModule(new PnDMonitoringModule(module));
                }
            }
        }

        [RelayCommand]
        private void ExportSystem()
        {
            // The Systems folder is created on first export so the save dialog always has an
            // existing initial directory.
            if (!Directory.Exists(Application.StartupPath + @"\Systems"))
            {
                Directory.CreateDirectory(Application.StartupPath + @"\Systems");
            }

            using SaveFileDialog saveFileDialog = new()
            {
                InitialDirectory = Application.StartupPath + @"\Systems",
                FileName = string.Format(Resources.ModuleSystemTreeViewModel_OnExportSystemCommand__0__nsys, ModuleSystem.Name)
            };

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // When the chosen name lacks the expected extension, the whole chosen name is
                // passed through the same resource format used for the default file name before
                // saving.
                if (Path.GetExtension(saveFileDialog.FileName) != Resources.ModuleSystemTreeViewModel_OnExportSystemCommand__nsys)
                {
                    saveFileDialog.FileName = string.Format(Resources.ModuleSystemTreeViewModel_OnExportSystemCommand__0__nsys, saveFileDialog.FileName);
                }

                ProjectService.SaveSystemToFile(saveFileDialog.FileName);
            }
        }

        [RelayCommand]
        private void CopySystem()
        {
            // Besides copying, this raises ClipboardChanged and broadcasts CopySystemMessage; this
            // class's own NotificationMessage handler reacts only to the module and group copy
            // messages, not to this one.
            _clipboard.CopyTreeDataStructure(ModuleSystem);
            UIControlService.ClipboardChanged = true;
            WeakReferenceMessenger.Default.Send(new NotificationMessage("CopySystemMessage"));
        }

        [RelayCommand(CanExecute = nameof(CanPasteModuleGroupCommand))]
        private void PasteModuleGroup()
        {
            // Nothing happens when the clipboard holds no group. After adding, the whole system,
            // not only the pasted group, is checked against the device dictionary.
            if (_clipboard.PasteTreeDataStructure<PnDModulesGroup>() is PnDModulesGroup modulesGroup)
            {
                ModuleSystem.AddModulesGroup(modulesGroup);
                ModuleTreeItems.Add(new ModulesGroupTreeViewModel(modulesGroup, this));
                modulesGroup.GetPnDSystem().DataEntriesToODCheck(modulesGroup.GetPnDSystem().SystemDevice.DeviceDictionary);
                ProjectService.HasChanged = true;
            }
        }

        private bool HaveModuleGroupInClipboard()
        {
            return _clipboard.IsAvailableTreeDataStructure<PnDModulesGroup>();
        }

        private bool HaveModuleInClipboard()
        {
            return _clipboard.IsAvailableTreeDataStructure<PnDModule>();
        }

        /// <summary>
        /// Enablement is re-evaluated when a CopyModuleGroupMessage arrives in Receive; without
        /// that notification the paste entry would keep its old state.
        /// </summary>
        private bool CanPasteModuleGroupCommand()
        {
            return HaveModuleGroupInClipboard();
        }

        [RelayCommand(CanExecute = nameof(CanPasteModuleCommand))]
        private void PasteModule()
        {
            // Same flow as PasteModuleGroup for a single module, again checking the whole system
            // afterwards.
            if (_clipboard.PasteTreeDataStructure<PnDModule>() is PnDModule module)
            {
                ModuleSystem.AddModule(module);
                ModuleTreeItems.Add(new ModuleTreeViewModel(module, this));
                module.GetPnDSystem().DataEntriesToODCheck(module.GetPnDSystem().SystemDevice.DeviceDictionary);
                ProjectService.HasChanged = true;
            }
        }

        /// <summary>
        /// Re-evaluated when a CopyModuleMessage arrives in Receive.
        /// </summary>
        private bool CanPasteModuleCommand()
        {
            return HaveModuleInClipboard();
        }

        [RelayCommand(CanExecute = nameof(CanRemoveSystemCommand))]
        private void RemoveSystem()
        {
            // Nothing is removed unless the user confirms.
            if (_dialogMessageService.ShowQuestion(Resources.common_Are_You_sure_, lanbenia.pnds.core.Properties.Resources.common_Remove_System))
            {
                OscilloscopeSettingsDataEntry? activeOscilloscopeSettingsDataEntry = _oscilloscopeService.ActiveOscilloscope;

                // The active oscilloscope is deactivated only if one of its channels reads from
                // this system; channels of other systems leave it running.
                if(activeOscilloscopeSettingsDataEntry is not null && activeOscilloscopeSettingsDataEntry.ChannelDataEntries.Any(channel => channel.SystemID == this.ModuleSystem.ID))
                {
                    _oscilloscopeService.DeactivateOscilloscope();
                }

                // The model is removed from the project and disposed first; the tree item is
                // removed and detached only when the parent is a ProjectsTreeViewModel, while the
                // project is marked changed in either case.
                ProjectService.RemoveSystem(ModuleSystem);
                ModuleSystem.Dispose();
                if (ParentViewModel is ProjectsTreeViewModel projectTreeItemBaseViewModel)
                {
                    projectTreeItemBaseViewModel.ModuleTreeItems.Remove(this);
                    Detach();
                }
                ProjectService.HasChanged = true;
            }
        }

        /// <summary>
        /// Removal is allowed only when the system is Undefined or TestModus; every other state
        /// disables the command.
        /// </summary>
        private bool CanRemoveSystemCommand()
        {
            return ModuleSystem.State == SystemState.Undefined || ModuleSystem.State == SystemState.TestModus;
        }

        /// <summary>
        /// Finds the first entry with the given key and overwrites its value, or appends a new pair
        /// when none exists; with duplicate keys only the first is updated.
        /// </summary>
        private void UpdatePropertyValueByKey(string key, string value)
        {
            PnDKeyValuePair property = ModuleSystem.Properties.FirstOrDefault(i => i.Key == key);

            if (property is not null)
            {
                int propertyIndex = ModuleSystem.Properties.IndexOf(property);
                ModuleSystem.Properties[propertyIndex].Value = value;
            }
            else
            {
                ModuleSystem.Properties.Add(new PnDKeyValuePair { Key = key, Value = value });
            }
        }

        /// <summary>
        /// Points the grid at the model's property list and broadcasts ChangePropertiesMessage;
        /// GenerateDocumentViewerProperty calls this too, so every rebuild of the document row
        /// republishes the grid.
        /// </summary>
        [RelayCommand]
        private void SystemProperties()
        {
            Properties = ModuleSystem.Properties;
            WeakReferenceMessenger.Default.Send(new ChangePropertiesMessage(this, true));          
        }

        /// <summary>
        /// Writes an edited grid cell back to the model; a cell that cannot be parsed into a
        /// key/value pair is ignored, and the base handler runs only for parsed ones.
        /// </summary>
        public override void OnCurrentCellChanged(object sender)
        {
            PnDKeyValuePair propertyKeyValuePair = _ucPropertiesTypeService.ParseTargetKeyValue(sender);

            if (propertyKeyValuePair != null)
            {
                base.OnCurrentCellChanged(sender);

                PropertiesType? findedPropertyType = _ucPropertiesTypeService.ParsePropertyTypeDescription(propertyKeyValuePair);

                if (findedPropertyType != null)
                {
                    PropertiesType propertyType = findedPropertyType.GetValueOrDefault();
                    switch (propertyType)
                    {
                        case PropertiesType.Name:
                            // A name edit goes through the project service rather than a direct
                            // assignment; the tree label then follows through the model's Name
                            // change in OnModuleSystemPropertyChanged.
                            _projectService.UpdateSystemName(ModuleSystem, propertyKeyValuePair.Value);
                            break;
                        case PropertiesType.Version:
                            ModuleSystem.Version = propertyKeyValuePair.Value;
                            break;
                        case PropertiesType.Description:
                            ModuleSystem.Description = propertyKeyValuePair.Value;
                            break;
                        case PropertiesType.CompatibleDevicesFilter:
                            ModuleSystem.CompatibleDevicesFilter = propertyKeyValuePair.Value;
                            break;
                        case PropertiesType.CompatibleFirmwaresFilter:
                            ModuleSystem.CompatibleFirmwaresFilter = propertyKeyValuePair.Value;
                            break;
                        case PropertiesType.DocumentViewerFileName:
                            // The choice is stored on the model even when the local base path is
                            // invalid, but the document is loaded only when that path is valid.
                            ModuleSystem.DocumentViewerTarget = propertyKeyValuePair.Value;
                            if (_documentViewerService.IsValidLocalBasePath)
                            {
                                _documentViewerService.SetLocalDocumentName(propertyKeyValuePair.Value);
                                _documentViewerService.LoadLocalDocument();
                            }
                            break;
                        default:
                            // Any other property type in the grid only logs a warning and leaves
                            // the model unchanged.
                            Log.Warning("Properties View", $"Unable to update the value of the property '{propertyType}' in '{this}'.");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// If connecting is not allowed, the change notification is raised again so a stale enabled
        /// button refreshes, and nothing else happens.
        /// </summary>
        private void OnSystemConnectCommand()
        {
            if (!IsConnectButtonEnabled)
            {
                OnPropertyChanged(nameof(IsConnectButtonEnabled));
                return;
            }

            // A system without a device is never passed to ConnectSystem.
            if(ModuleSystem?.SystemDevice is not null)
            {
                ProjectService.ConnectSystem(ModuleSystem);
            }
        }

        /// <summary>
        /// Ignores the event's arguments and rereads the model, so any system's connection change
        /// refreshes this node; a missing device reads as not connected.
        /// </summary>
        private void OnSystemDeviceConnected(object sender, SystemConnectionState connectionState)
        {
            IsConnected = ModuleSystem?.SystemDevice?.IsConnectedAny ?? false;
            OnPropertyChanged(nameof(ConnectionState));
        }

        private void OnModuleSystemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Keeps the tree label equal to the model's name after any rename.
                case nameof(PnDSystem.Name):
                    string systemName = ModuleSystem.Name;
                    ProjectTreeItemName = systemName;
                    break;

                case nameof(PnDSystem.IsSelected):
                    // Selecting the system in the model expands this node and, through the
                    // IsExpanded setter, its parent.
                    IsExpanded = ModuleSystem.IsSelected;
                    break;
            }
        }

        private void SystemDevicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ISystemDevice.StatusWord))
            {
                // The error flag is refreshed from the status word only while the device is
                // connected; otherwise it keeps its last value.
                if (ModuleSystem?.SystemDevice?.ConnectionState == DeviceConnectionStateInfo.Connected)
                {
                    // Tests bit 3 of the status word: for example 0x0008 gives 8 & 8 = 8, so true,
                    // and 0x0007 gives 0, so false.
                    ModuleSystem.DeviceIsInError = ((ModuleSystem.SystemDevice.StatusWord & (1 << 3)) > 0);
                }
            }
        }

        private void UpdateContextMenuVisibility()
        {
            // The context menu is shown only on the selected node and only at Expert level.
            IsContextMenuVisible = IsSelected && UIControlService.CurrentUserLevel is UserRoles.Expert;
        }

        public void Receive(PropertyChangedMessage<bool> message)
        {
            // Only this node's own IsSelected change recomputes the menu; selection messages from
            // other senders are ignored.
            if (message.PropertyName == "IsSelected" && ReferenceEquals(message.Sender, this))
            {
                UpdateContextMenuVisibility();
            }
        }

        public void Receive(NotificationMessage message)
        {
            // A copy elsewhere changes what can be pasted here, so the matching paste command
            // re-evaluates its CanExecute.
            if (message.Notification == "CopyModuleMessage")
            {
                PasteModuleCommand.NotifyCanExecuteChanged();
                OnPropertyChanged(nameof(PasteModuleCommand));
            }
            else if (message.Notification == "CopyModuleGroupMessage")
            {
                PasteModuleGroupCommand.NotifyCanExecuteChanged();
                OnPropertyChanged(nameof(PasteModuleGroupCommand));
            }
        }      

        /// <summary>
        /// Rebuilds the document combo row, picking up files added or removed under the local base
        /// path.
        /// </summary>
        public void Receive(UpdateDocumentViewerPropertiesMessage message)
        {
            GenerateDocumentViewerProperty();
        }
    }
}
