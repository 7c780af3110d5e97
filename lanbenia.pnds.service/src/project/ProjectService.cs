/*
 * Holds the open project and everything tied to it. ChangeProject is the single path for switching
 * projects. It detaches the old project's systems, which deletes their devices from the
 * communication service. It then attaches each new system to a device and subscribes to the
 * device's events, which come back out as this service's own events. Projects, systems and their
 * parts are read and written through the persistence service, and edits made here set HasChanged
 * on the project. The console command and the ReadValueToDevice/WriteValueToDevice pair parse
 * object addresses and values and talk to a system's device. CreateFromTemplateAsync builds
 * systems from templates and adds them the same way AddSystem does.
 */
using lanbenia.pnds.core;
using lanbenia.pnds.model.console;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.enums.console;
using lanbenia.pnds.model.parameters.complex.nanoj;
using lanbenia.pnds.model.startup.guided;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.files;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.Properties;
using lanbenia.pnds.service.project.comm;
using lanbenia.pnds.service.project.messages;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.service.usermanagement;
using lanbenia.services.nanolib.enums;
using lanbenia.services.nanolib.service.iface;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.project
{
    /// <summary>
    /// Holds the open project and joins it to the communication service: each system of the
    /// project gets its system device, and the project's files are read and written through the
    /// persistence service.
    /// </summary>
    public class ProjectService : IProjectService
    {
        private readonly IObjectDictionaryService _odService;
        private readonly IUserLevelService _userLevelService;
        /// <summary>
        /// Filled only by UpdateProjectCanBusSettings, with one link per scanned device.
        /// </summary>
        private readonly ObservableCollection<SystemToDeviceLink> _systemToDeviceLinks = new();
        private PnDProject _project;
        /// <summary>
        /// Cache behind GlobalObjectDictionary; it is reset to null whenever the common dictionary
        /// is saved.
        /// </summary>
        private ObjectDictionary _globalObjectDictionary;
        /// <summary>
        /// Selection state inside the open project; ChangeProject clears it together with the two
        /// fields below.
        /// </summary>
        private PnDModulesGroup _currentModuleGroup;
        private PnDModule _currentModule;
        private NanoJComplexParameterModuleEntry _currentNanoJModuleEntry;

        public ProjectService(ICommService commService, IPersistenceService persistenceService,
            IObjectDictionaryService odService, IUserLevelService userLevelService)
        {
            CommService = commService;
            DbManager = persistenceService;
            _odService = odService;
            _userLevelService = userLevelService;
            // Dropping the cache makes the next read of GlobalObjectDictionary rebuild it from the
            // newly saved dictionary.
            _odService.CommonOdSaved += (_, _) => _globalObjectDictionary = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event SystemConnectionStateHandler SystemConnectionStateChanged;
        public event SystemAddedHandler SystemAdded;
        public event SystemRemovedHandler SystemRemoved;
        public event SystemRemovingHandler SystemRemoving;
        public event SystemChangedHandler SystemChanged;
        public event SystemPropertiesHandler SystemPropertiesUpdated;
        public event ProjectLoadedHandler ProjectLoaded;
        public event ProjectClosingHandler ProjectClosing;
        public event NanoJStatusChangedHandler NanoJStatusChanged;
        public event SystemConnectionChangedEventHandler ConnectionStateChanged;
        public event EventHandler UnitStateChanged;

        #region Project

        public bool HasProject => _project != null;

        public bool HasChanged
        {
            // Stored on the project itself. With no project it reads false, and writing does
            // nothing, not even raising the change event.
            get => _project?.IsModified ?? false;
            set
            {
                if (_project != null)
                {
                    _project.IsModified = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool HasErrors => _project?.HasErrors ?? false;

        public bool HasWarnings => _project?.HasWarnings ?? false;

        public bool IsProjectMigrated
        {
            get => DbManager.IsProjectMigrated;
            set => DbManager.IsProjectMigrated = value;
        }

        public bool IsNewProject { get; set; }

        public IPersistenceService DbManager { get; set; }

        public PnDProject Project
        {
            get => _project;
            // Setting the project runs the full ChangeProject, including device handling and
            // events.
            set => ChangeProject(value);
        }

        /// <summary>
        /// Closes the open project (its systems let go of their devices) and opens the given one;
        /// null leaves no project.
        /// </summary>
        public void ChangeProject(PnDProject prj)
        {
            if (_project != null)
            {
                // Raised before any system loses its device, so listeners can still reach the old
                // devices.
                ProjectClosing?.Invoke();
                foreach (PnDSystem system in _project.Systems)
                {
                    DetachSystem(system);
                }

                // Sent once per closed project, after all of its devices have been deleted.
                WeakReferenceMessenger.Default.Send(new ProjectServiceMessage(ProjectServiceMessageType.ClearDevice));
            }

            _project = prj;
            // These selections pointed into the closed project, so they are cleared before the new
            // one is set.
            _currentModule = null;
            _currentModuleGroup = null;
            _currentNanoJModuleEntry = null;
            if (_project != null)
            {
                foreach (PnDSystem system in _project.Systems)
                {
                    // Each system gets its device and event handlers before ProjectLoaded, so
                    // ProjectLoaded handlers find every system with its device.
                    AttachSystem(system);
                }

                // The project carries a user role, and opening the project applies it.
                _userLevelService.SetUserRole(_project.ProjectSettings.ProjectUserRole);
                ProjectLoaded?.Invoke();
            }

            OnPropertyChanged(nameof(Project));
            OnPropertyChanged(nameof(HasProject));
            OnPropertyChanged(nameof(CurrentSystem));
            // Always raised, with null when no project is left open.
            SystemChanged?.Invoke(CurrentSystem);
        }

        #endregion

        #region Communication

        public ICommService CommService { get; }

        /// <summary>
        /// Not while a scan runs or a system of the project is busy.
        /// </summary>
        public bool CanConnectOrDisconnectAdapter() =>
            !CommService.Scanning && (_project == null || _project.State != ProjectState.Activity);

        /// <summary>
        /// Needs a connected adapter and a device, and the system must not be Running, in TestModus
        /// or running a NanoJ program.
        /// </summary>
        public bool CanConnectOrDisconnectDevice(PnDSystem pndSystem) =>
            CommService.IsAdapterConnected && pndSystem?.SystemDevice != null
            && pndSystem.State is not (SystemState.Running or SystemState.TestModus or SystemState.NanoJProgram);

        #endregion

        #region Current system and module

        public PnDSystem CurrentSystem
        {
            get => _project?.CurrentSystem;
            set
            {
                // With no project, or when the same system is set again, no events are raised.
                if (_project == null || _project.CurrentSystem == value)
                {
                    return;
                }

                _project.CurrentSystem = value;
                OnPropertyChanged();
                SystemChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Searches a fresh copy of the systems and returns the first match, or null.
        /// </summary>
        public PnDSystem GetSystemByGuid(Guid guid) => Systems.FirstOrDefault(s => s.ID == guid);

        /// <summary>
        /// The first system whose device recognises its name in the log line; null when no device
        /// does.
        /// </summary>
        public PnDSystem GetSystemFromLogMessage(string nanolibLogMessage) =>
            Systems.FirstOrDefault(s => s.SystemDevice?.IsDeviceNameInLogMessage(nanolibLogMessage) == true);

        /// <summary>
        /// 0 when there is no current system or it has no device.
        /// </summary>
        public ushort CurrentSystemErrorCode => CurrentSystem?.SystemDevice?.ActualErrorCode ?? 0;

        public int CurrentSystemNanoJStatus => CurrentSystem?.SystemDevice?.NanoJStatus ?? 0;

        public bool IsCurrentSystemConnected => CurrentSystem?.SystemDevice?.IsConnectedAny == true;

        public PnDModulesGroup CurrentModuleGroup
        {
            get => _currentModuleGroup;
            set { _currentModuleGroup = value; OnPropertyChanged(); }
        }

        public PnDModule CurrentModule
        {
            get => _currentModule;
            set { _currentModule = value; OnPropertyChanged(); }
        }

        public NanoJComplexParameterModuleEntry CurrentNanoJModuleEntry
        {
            get => _currentNanoJModuleEntry;
            set { _currentNanoJModuleEntry = value; OnPropertyChanged(); }
        }

        #endregion

        #region Paths

        /// <summary>
        /// Project name, date and time, e.g. "Drive_20260101_1200.nprj", with characters a file
        /// name cannot hold replaced by '_'.
        /// </summary>
        public string ProjectNameAsFileName
        {
            get
            {
                // A missing or blank name falls back to the resource text used for new projects.
                string name = string.IsNullOrWhiteSpace(_project?.Name) ? Resources.ProjectService_NewProject_New_project : _project.Name;
                // Each character that is invalid in a file name becomes '_'; "A/B" becomes "A_B".
                name = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
                DateTime now = DateTime.Now;
                // The format string and date pattern come from resources; the time uses 24-hour
                // HHmm, so 13:05 becomes "1305".
                return string.Format(Resources.ProjectService_ProjectNameAsFileName__0___1___2__nprj, name,
                    now.ToString(Resources.ProjectService_ProjectNameAsFileName_yyyyMMdd, CultureInfo.InvariantCulture),
                    now.ToString("HHmm", CultureInfo.InvariantCulture));
            }
        }

        public string ProjectFileName { get; set; } = string.Empty;

        /// <summary>
        /// Start folder for file dialogs; opening or saving a project moves it to that file's
        /// folder.
        /// </summary>
        public string DefaultProjectFolder { get; set; } = AppConfig.Paths.ProjectFolder;

        public string DefaultNanoJFolder { get; set; } = AppConfig.Paths.NanoJProjectFolderPath;

        #endregion

        #region Bus settings

        public BusType BusType
        {
            // The bus settings are kept by the communication service, not by the project.
            get => CommService.SelectedBusType;
            set => CommService.SelectedBusType = value;
        }

        public CanBusBaudrate CanBusBaudrate
        {
            get => CommService.CanBusBaudrate;
            set => CommService.CanBusBaudrate = value;
        }

        public ModbusRtuBaudrate ModbusRtuBaudrate
        {
            get => CommService.ModbusRtuBaudrate;
            set => CommService.ModbusRtuBaudrate = value;
        }

        public ModbusRtuParity ModbusRtuParity
        {
            get => CommService.ModbusRtuParity;
            set => CommService.ModbusRtuParity = value;
        }

        public ICollection<SystemToDeviceLink> SystemToDeviceLinks => _systemToDeviceLinks;

        /// <summary>
        /// Builds one link per device the bus scan found, joined to the system whose device has the
        /// same bus id.
        /// </summary>
        public void UpdateProjectCanBusSettings()
        {
            // Links from the previous scan are dropped and rebuilt from the current scan result.
            _systemToDeviceLinks.Clear();
            foreach (IDeviceBusId busId in CommService.ScannedDevices)
            {
                // Each link gets its own copy of the systems list. LinkedSystem is null when no
                // system's device id equals the scanned bus id.
                _systemToDeviceLinks.Add(new SystemToDeviceLink(CommService)
                {
                    BusId = busId.BusId,
                    SecondaryBusId = busId.SecondaryBusId,
                    DeviceName = busId.Description,
                    AvailableSystems = new ObservableCollection<PnDSystem>(Systems),
                    LinkedSystem = Systems.FirstOrDefault(s => s.SystemDevice?.Id?.Equals(busId) == true),
                });
            }

            OnPropertyChanged(nameof(SystemToDeviceLinks));
        }

        public void SetCanBusAdapterSettings(string adapter, string bustype, string baudrate, string mtuparity)
        {
            // Kept in the project, where the bus settings panel restores them from when it opens.
            if (_project == null)
            {
                return;
            }

            // Each key is overwritten on every call, so only the latest settings are kept.
            _project.CommunicationsSettings["Adapter name"] = adapter;
            _project.CommunicationsSettings["Bus type"] = bustype;
            _project.CommunicationsSettings["Baudrate"] = baudrate;
            _project.CommunicationsSettings["Parity"] = mtuparity;
        }

        #endregion

        #region Object dictionary

        /// <summary>
        /// Loaded from the object dictionary service on every read; only GlobalObjectDictionary is
        /// cached.
        /// </summary>
        public string ObjectDictionary => _odService.LoadCommonOdAsString();

        public byte[] ObjectDictionaryBytes => _odService.LoadCommonOdAsBytes();

        /// <summary>
        /// Built on first use from the common dictionary bytes and kept until CommonOdSaved clears
        /// it.
        /// </summary>
        public ObjectDictionary GlobalObjectDictionary =>
            _globalObjectDictionary ??= new ObjectDictionary(ObjectDictionaryBytes, null, false);

        #endregion

        #region Save / load

        public PnDProject OpenProjectFromFile(string fileName)
        {
            PnDProject project;
            try
            {
                project = DbManager.ImportFromFile<PnDProject>(fileName);
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // Any failure except running out of memory becomes an InvalidDataException that
                // names the file and keeps the original as its inner exception. The project that
                // is open stays untouched, because ChangeProject has not run yet.
                throw new InvalidDataException(string.Format(
                    Resources.ProjectService_OpenProjectFromFile_Error__0__occured_when_trying_to_open_file__1___Please_check_that__2__is_a_project_file,
                    ex.Message, fileName, Path.GetFileName(fileName)), ex);
            }

            // ChangeProject runs first so that the file name, folder and HasChanged settings below
            // apply to the new project.
            ChangeProject(project);
            ProjectFileName = fileName;
            // The path is made full first, so a relative file name still yields a folder.
            DefaultProjectFolder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            IsNewProject = false;
            HasChanged = false;
            return project;
        }

        public void OpenSystemFromFile(string fileName)
        {
            // A system can only be loaded into an open project.
            if (_project == null)
            {
                throw new InvalidOperationException(Resources.ProjectService_OpenSystemFromFile_Unable_to_load_system_when_project_doesn_t_exists);
            }

            PnDSystem system;
            try
            {
                system = DbManager.ImportFromFile<PnDSystem>(fileName);
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                throw new InvalidDataException(string.Format(
                    Resources.ProjectService_OpenSystemFromFile__0__occured_when_trying_to_open_file__1___Please_check_that__2__is_a_system_file,
                    ex.Message, fileName, Path.GetFileName(fileName)), ex);
            }

            // A null result is an error as well. AddSystem attaches a device to the system and
            // marks the project changed.
            AddSystem(system ?? throw new InvalidDataException(Resources.ProjectService_OpenSystemFromFile_Missing_system_for_opening));
        }

        public PnDModulesGroup OpenModulesGroupFromFile(string fileName) =>
            Open<PnDModulesGroup>(fileName, Resources.ProjectService_OpenModulesGroupFromFile_Unable_to_load_modules_group_when_project_doesn_t_exists,
                Resources.ProjectService_OpenModulesGroupFromFile_Missing_modules_group_for_opening);

        public PnDModule OpenModuleFromFile(string fileName) =>
            Open<PnDModule>(fileName, Resources.ProjectService_OpenModuleFromFile_Unable_to_load_module_when_project_doesn_t_exists,
                Resources.ProjectService_OpenModuleFromFile_Missing_module_for_opening);

        public PnDMonitoringModule OpenMonitoringModuleFromFile(string fileName) =>
            Open<PnDMonitoringModule>(fileName, Resources.ProjectService_OpenModuleFromFile_Unable_to_load_module_when_project_doesn_t_exists,
                Resources.ProjectService_OpenModuleFromFile_Missing_module_for_opening);

        public PnDPropertiesGroup OpenPropertiesGroupFromFile(string fileName) =>
            Open<PnDPropertiesGroup>(fileName, Resources.ProjectService_OpenPropertiesGroupFromFile_Unable_to_load_properties_group_when_project_doesn_t_exists,
                Resources.ProjectService_OpenPropertiesGroupFromFile_Missing_properties_group_for_opening);

        /// <summary>
        /// Shared by the group and module loaders. It needs a project and rejects a null result,
        /// but it lets import exceptions pass unwrapped, unlike the project and system loaders. The
        /// item is only returned, not added to the project.
        /// </summary>
        private T Open<T>(string fileName, string noProjectMessage, string missingMessage) where T : DataStructure
        {
            if (_project == null)
            {
                throw new InvalidOperationException(noProjectMessage);
            }

            return DbManager.ImportFromFile<T>(fileName) ?? throw new InvalidDataException(missingMessage);
        }

        public void SaveToFile(string fileName)
        {
            // The bus settings panels hand their adapter, bus type, baud rate and parity to
            // SetCanBusAdapterSettings, so they are saved with the project.
            WeakReferenceMessenger.Default.Send(new ProjectServiceMessage(ProjectServiceMessageType.ResetCommunicationSettings));
            DbManager.ExportToFile(_project, fileName);
            // Set only after a successful export; an export that throws leaves the file name and
            // HasChanged as they were.
            ProjectFileName = fileName;
            DefaultProjectFolder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            IsNewProject = false;
            HasChanged = false;
        }

        public void SaveSystemToFile(string fileName) => DbManager.ExportToFile(CurrentSystem, fileName, true);

        public void SaveModulesGroupToFile(string fileName, PnDModulesGroup modulesGroup) => DbManager.ExportToFile(modulesGroup, fileName, true);

        public void SaveModuleToFile(string fileName, PnDModule module) => DbManager.ExportToFile(module, fileName, true);

        public void SaveMonitoringModuleToFile(string fileName, PnDMonitoringModule module) => DbManager.ExportToFile(module, fileName, true);

        public void SavePropertiesGroupToFile(string fileName, PnDPropertiesGroup group) => DbManager.ExportToFile(group, fileName, true);

        public void CloseProject()
        {
            // Closing means switching to no project, which detaches and deletes every device; the
            // file name is cleared afterwards.
            ChangeProject(null);
            ProjectFileName = string.Empty;
        }

        public void NewProject()
        {
            // IsNewProject stays true until the project is saved or a project file is opened.
            ChangeProject(new PnDProject { Name = Resources.ProjectService_NewProject_New_project });
            ProjectFileName = string.Empty;
            IsNewProject = true;
        }

        #endregion

        #region Project elements

        public void RemovePropertiesGroupGroup(PnDPropertiesGroup group) => RemoveNode(group);

        public void RemoveModuleEntry(ModuleEntry moduleEntry) => RemoveNode(moduleEntry);

        public void AddSystem(PnDSystem system)
        {
            // Expects an open project. The system is added before its device is attached, and
            // SystemAdded comes last so its handlers find the device in place.
            _project.AddSystem(system);
            AttachSystem(system);
            SystemAdded?.Invoke(system);
            HasChanged = true;
        }

        public void InsertSystem(int index, PnDSystem system)
        {
            _project.InsertSystem(index, system);
            AttachSystem(system);
            SystemAdded?.Invoke(system);
            HasChanged = true;
        }

        public void RemoveSystem(PnDSystem system)
        {
            // SystemRemoving is raised while the system still has its device; SystemRemoved only
            // after the system has left the project.
            SystemRemoving?.Invoke(system);
            DetachSystem(system);
            _project.RemoveSystem(system);
            SystemRemoved?.Invoke(system);
            HasChanged = true;
        }

        public void UpdateSystemName(PnDSystem targetSystem, string targetName)
        {
            targetSystem.Name = targetName;
            // Listeners learn which property changed from its name, here "Name".
            SystemPropertiesUpdated?.Invoke(nameof(PnDSystem.Name));
            HasChanged = true;
        }

        /// <summary>
        /// The systems' Connect / disconnect buttons: disconnects a connected device, else connects
        /// it (a second call while connecting stops the retries).
        /// </summary>
        public void ConnectSystem(PnDSystem system)
        {
            // A null system or a system without a device does nothing.
            if (system?.SystemDevice is { IsConnectedAny: true } device)
                device.Disconnect();
            else
                system?.SystemDevice?.Connect();
        }

        public void AddModulesGroup(PnDSystem system, PnDModulesGroup group) => Changed(() => system.AddModulesGroup(group));

        public void InsertModulesGroup(int index, PnDSystem system, PnDModulesGroup group) => Changed(() => system.InsertModulesGroup(index, group));

        public void RemoveModulesGroup(PnDModulesGroup group) => RemoveNode(group);

        public void RemoveModule(PnDModule pndModule) => RemoveNode(pndModule);

        public void AddModules(PnDSystem system, PnDModule pndModule) => Changed(() => system.AddModule(pndModule));

        public void AddModules(PnDModulesGroup modulesGroup, PnDModule pndModule) => Changed(() => modulesGroup.AddModule(pndModule));

        public void InsertModule(int index, PnDSystem system, PnDModule pndModule) => Changed(() => system.InsertModule(index, pndModule));

        public void InsertModule(int index, PnDModulesGroup modulesGroup, PnDModule pndModule) => Changed(() => modulesGroup.InsertModule(index, pndModule));

        public void InsertControlsGroup(int index, PnDModule pndModule, PnDPropertiesGroup pndControlsGroup) => Changed(() => pndModule.InsertGroup(index, pndControlsGroup));

        public void AddControlsGroup(PnDModule pndModule, PnDPropertiesGroup group) => Changed(() => pndModule.AddGroup(group));

        /// <summary>
        /// The system whose tree holds the data entry, or null.
        /// </summary>
        public PnDSystem GetSystem(DataEntryBase dataEntry)
        {
            if (dataEntry == null)
            {
                throw new ArgumentNullException(nameof(dataEntry), Resources.ProjectService_GetSystem_Parameter_can_t_be_null);
            }

            return Systems.FirstOrDefault(s => s.DataEntries.Contains(dataEntry));
        }

        public void RemoveActualValue(PnDSystem system, DataEntryBase dataEntry) => RemoveNode(dataEntry);

        /// <summary>
        /// Gives the system's device a new bus id; false when the id is no valid address.
        /// </summary>
        public bool ChangeSystemID(PnDSystem system, string newID)
        {
            // Without a system or device, the method returns false and changes nothing.
            ISystemDeviceBusId id = system?.SystemDevice?.Id;
            if (id == null)
            {
                return false;
            }

            // The new id is stored even when it is invalid, and the project is marked changed; the
            // return value only reports whether the id is valid.
            id.BusId = newID;
            HasChanged = true;
            return id.IsValidMainAddress;
        }

        private void Changed(Action change)
        {
            // If the change throws, HasChanged is not set.
            change();
            HasChanged = true;
        }

        private void RemoveNode(INode<ItemViewModel> node)
        {
            _project.RemoveNode(node);
            HasChanged = true;
        }

        #endregion

        #region Devices

        /// <summary>
        /// Gives the system a device of the communication service, with the system's own
        /// dictionary where it holds one.
        /// </summary>
        private void AttachSystem(PnDSystem system)
        {
            // An existing device is kept. Otherwise a new one is built from the descriptor and the
            // system's own dictionary XML, with blank XML passed as null; a null device throws
            // InvalidOperationException.
            if (system.SystemDevice == null)
            {
                string odXml = system.GetObjectDicitionaryAsString();
                system.SystemDevice = CommService.NewSystemDevice(system.DeviceDecriptor, string.IsNullOrWhiteSpace(odXml) ? null : odXml)
                    ?? throw new InvalidOperationException(Resources.ProjectService_OpenProjectFromFile_Creation_of_system_device_fails_);
            }

            // DetachSystem removes these three handlers again.
            system.SystemDevice.ConnectionStateChanged += SystemDevice_ConnectionStateChanged;
            system.SystemDevice.UnitStateChanged += SystemDevice_UnitStateChanged;
            system.NanoJStatusChanged += System_NanoJStatusChanged;
        }

        private void DetachSystem(PnDSystem system)
        {
            // The NanoJ handler is removed first, even for a system without a device.
            system.NanoJStatusChanged -= System_NanoJStatusChanged;
            ISystemDevice device = system.SystemDevice;
            if (device == null)
            {
                return;
            }

            device.ConnectionStateChanged -= SystemDevice_ConnectionStateChanged;
            device.UnitStateChanged -= SystemDevice_UnitStateChanged;
            // The system lets go of the device before the communication service deletes it.
            system.SystemDevice = null;
            CommService.DeleteSystemDevice(device);
        }

        private void SystemDevice_ConnectionStateChanged(object sender, SystemConnectionChangedEventArgs e)
        {
            // The raw event is forwarded first. The system that owns the device, found by
            // reference, is then reported with its state.
            ConnectionStateChanged?.Invoke(sender, e);
            PnDSystem system = Systems.FirstOrDefault(s => ReferenceEquals(s.SystemDevice, sender));
            if (system != null)
            {
                SystemConnectionStateChanged?.Invoke(system, system.State);
            }

            OnPropertyChanged(nameof(IsCurrentSystemConnected));
        }

        private void SystemDevice_UnitStateChanged(object sender, EventArgs e) => UnitStateChanged?.Invoke(sender, e);

        private void System_NanoJStatusChanged(NanoJStatusChangedEventArgs eventArgs) => NanoJStatusChanged?.Invoke(eventArgs);

        #endregion

        #region Device commands

        /// <summary>
        /// A console command for the system with this id: "IIII:SS" reads the object, "IIII:SS=value"
        /// writes it (hex address, decimal or 0x value), "help ..." lists help.
        /// </summary>
        public ConsoleResponse ExecuteControllerCommand(string systemID, string textCommand)
        {
            // A null command becomes empty, and surrounding blanks are ignored.
            string command = (textCommand ?? string.Empty).Trim();
            if (command.StartsWith("help", StringComparison.OrdinalIgnoreCase))
            {
                // The words after "help" are its parameters; "help 6040:00" passes ["6040:00"].
                return Response(ConsoleResponseType.Info, GetHelpInfo(command.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).ToList()));
            }

            // A system is matched by its id text or its name; an unknown or empty id falls back to
            // the current system.
            PnDSystem system = Systems.FirstOrDefault(s => s.ID.ToString() == systemID || s.Name == systemID) ?? CurrentSystem;
            ISystemDevice device = system?.SystemDevice;
            if (device == null || !device.IsConnectedAny)
            {
                return Response(ConsoleResponseType.Error, Resources.ProjectService_ExecuteCanCommand_Device_is_not_connected__Please_connect_the_device_before_execute_commands_);
            }

            // At most two parts, so only the first '=' separates the address from the value.
            string[] parts = command.Split('=', 2);
            // "0x" is removed because HexNumber parsing does not accept the prefix. ':' or ' '
            // separate index and subindex, so "0x6040:00=0x0F" gives index 0x6040 and subindex 0.
            // The index must fit in 16 bits and the subindex in 8 bits, otherwise the parse error
            // text is returned.
            string[] address = parts[0].Replace("0x", string.Empty, StringComparison.OrdinalIgnoreCase).Split(':', ' ');
            if (address.Length < 2
                || !ushort.TryParse(address[0].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ushort index)
                || !byte.TryParse(address[1].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte subIndex))
            {
                return Response(ConsoleResponseType.Error, Resources.FormatStr_ConsoleWriteParseException);
            }

            try
            {
                // Without '=', the object is read and its value returned as invariant-culture
                // text.
                if (parts.Length == 1)
                {
                    return Response(ConsoleResponseType.Info, device.ReadObject(index, subIndex).ToString(CultureInfo.InvariantCulture));
                }

                string text = parts[1].Trim();
                // "0x0F" gives 15, and decimal text may carry a sign. Hex digits fill all 64 bits,
                // so "0xFFFFFFFFFFFFFFFF" parses as -1.
                bool parsed = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                    ? long.TryParse(text[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long value)
                    : long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
                if (!parsed)
                {
                    return Response(ConsoleResponseType.Error, Resources.FormatStr_ConsoleWriteParseException);
                }

                // A false result from the device gives the write error text; the success text
                // shows the index and subindex in hex.
                return device.WriteObject(index, subIndex, value)
                    ? Response(ConsoleResponseType.Info, string.Format(Resources.ProjectService_ExecuteCanCommand_The_value__0__has_been_written_in_0x_1_X___2_X_, value, index, subIndex))
                    : Response(ConsoleResponseType.Error, Resources.FormatStr_ConsoleWriteException);
            }
            catch (PnDCommException ex)
            {
                // Only communication errors become error responses; any other exception reaches
                // the caller.
                return Response(ConsoleResponseType.Error, ex.ErrorCode == Nlc.NlcErrorCode.ODDoesNotExist
                    ? Resources.FormatStr_ConsoleOdNotFoundOnDeviceException
                    : ex.Message);
            }
        }

        private static ConsoleResponse Response(ConsoleResponseType type, string text) => new() { Type = type, Text = text };

        /// <summary>
        /// Reads the object from the device into the item's value; false when the read fails.
        /// </summary>
        public bool ReadValueFromDevice(ControllerObject odItem, ISystemDevice systemDevice)
        {
            try
            {
                switch (odItem.DataType)
                {
                    case ObjectEntryDataType.VS:
                        odItem.Value = systemDevice.ReadString(odItem.Index, odItem.SubIndex);
                        break;
                    case ObjectEntryDataType.OS:
                    case ObjectEntryDataType.DOMAIN:
                        // Byte objects are shown as uppercase hex digits with no separators, so
                        // bytes 0x01 and 0xAB give "01AB". This is the form WriteValueToDevice
                        // parses back.
                        odItem.Value = Convert.ToHexString(systemDevice.ReadBytes(odItem.Index, odItem.SubIndex));
                        break;
                    default:
                        // All other types arrive as a number, which the item converts itself.
                        odItem.SetValueFromLong(systemDevice.ReadObject(odItem.Index, odItem.SubIndex));
                        break;
                }

                return true;
            }
            catch (PnDCommException ex)
            {
                // Only communication errors are caught; the item's value then stays as it was.
                Serilog.Log.Warning(ex, "ReadValueFromDevice 0x{0:X4}:0x{1:X2}", odItem.Index, odItem.SubIndex);
                return false;
            }
        }

        /// <summary>
        /// Writes the item's value to the device: text for strings, hex digits for byte objects,
        /// else a number (REAL32 as its float bits); false when the value does not parse or the
        /// write fails.
        /// </summary>
        public bool WriteValueToDevice(ControllerObject odItem, ISystemDevice systemDevice)
        {
            try
            {
                switch (odItem.DataType)
                {
                    case ObjectEntryDataType.VS:
                        // A null value writes an empty byte array.
                        return systemDevice.WriteObjectDictionaryBytes(odItem.Index, odItem.SubIndex, Encoding.UTF8.GetBytes(odItem.Value ?? string.Empty));
                    case ObjectEntryDataType.OS:
                    case ObjectEntryDataType.DOMAIN:
                        // FromHexString needs an even number of hex digits; anything else throws
                        // FormatException, and the method returns false.
                        return systemDevice.WriteObjectDictionaryBytes(odItem.Index, odItem.SubIndex, Convert.FromHexString(odItem.Value ?? string.Empty));
                    case ObjectEntryDataType.REAL32:
                        float f = float.Parse(odItem.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
                        // The float's raw bits are sent as an integer: "1.5" becomes 0x3FC00000.
                        return systemDevice.WriteObject(odItem.Index, odItem.SubIndex, BitConverter.SingleToInt32Bits(f));
                    default:
                        string text = odItem.Value.Trim();
                        // Same number rules as a console write: a "0x" prefix means hex, otherwise
                        // signed decimal.
                        long value = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                            ? long.Parse(text[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                            : long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                        return systemDevice.WriteObject(odItem.Index, odItem.SubIndex, value);
                }
            }
            catch (Exception ex) when (ex is FormatException or OverflowException or PnDCommException or ArgumentNullException)
            {
                Serilog.Log.Warning(ex, "WriteValueToDevice 0x{0:X4}:0x{1:X2}", odItem.Index, odItem.SubIndex);
                return false;
            }
        }

        #endregion

        #region Errors and help

        /// <summary>
        /// The names of the systems whose device is in error, one a line; empty when none is.
        /// </summary>
        public string CheckAllMonitors() =>
            string.Join(Environment.NewLine, Systems.Where(s => s.DeviceIsInError).Select(s => $"{s.Name}: 0x{s.SystemDevice?.ActualErrorCode ?? 0:X4}"));

        /// <summary>
        /// The device library's text for the NanoJ error code, else the code in hex.
        /// </summary>
        public string CheckTheNanoJError(uint errorCode) =>
            IocHandler.Instance.ServiceProvider.GetService<translate.INanolibTranslationService>()?.TranslateErrorCode(errorCode)
            ?? $"0x{errorCode:X8}";

        public void CheckAndReportErrors(PnDSystem pndSystem)
        {
            // Only re-announces both flags; their values are read from the project.
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(HasWarnings));
        }

        /// <summary>
        /// With no parameter the console commands; with an address "IIII:SS" the object's name,
        /// type and access from the dictionary in use.
        /// </summary>
        public string GetHelpInfo(List<string> commandParameters)
        {
            if (commandParameters == null || commandParameters.Count == 0)
            {
                // Without parameters, the usage lines of the console commands are returned.
                return "IIII:SS  read an object" + Environment.NewLine + "IIII:SS=value  write an object" + Environment.NewLine + "help IIII:SS  describe an object";
            }

            // Only the first parameter is read, and only ':' separates here. "help 0x6040:00"
            // works, but "help 6040 00" gets the not-found text.
            string[] address = commandParameters[0].Replace("0x", string.Empty, StringComparison.OrdinalIgnoreCase).Split(':');
            if (address.Length == 2
                && ushort.TryParse(address[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ushort index)
                && byte.TryParse(address[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte subIndex))
            {
                // Looked up through the object dictionary service; a missing entry also gives the
                // not-found text.
                ObjectDictionaryItem item = _odService.LoadItem(index, subIndex);
                if (item != null)
                {
                    return $"{item} ({item.DataType}, {item.Access})";
                }
            }

            return Resources.FormatStr_ConsoleOdNotFoundException;
        }

        public string GetOpenFileName(string initialDir, string fileTypes, string fileExt)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { InitialDirectory = initialDir, Filter = Filter(fileTypes, fileExt) };
            // ShowDialog returns a nullable bool, and anything but true (cancel or closing the
            // dialog) gives an empty string.
            return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
        }

        /// <summary>
        /// A null folder or name becomes empty before the two are joined, and a null dialog result
        /// becomes an empty string.
        /// </summary>
        public string GetSaveFileName(string initialDir, string fileTypes, string fileExt, string fileName) =>
            IocHandler.Instance.ServiceProvider.GetRequiredService<IFileDialogService>()
                .ShowSaveFileDialog(Path.Combine(initialDir ?? string.Empty, fileName ?? string.Empty), Filter(fileTypes, fileExt)) ?? string.Empty;

        /// <summary>
        /// ("Project files", "nprj") gives "Project files (*.nprj)|*.nprj".
        /// </summary>
        private static string Filter(string fileTypes, string fileExt) => $"{fileTypes} (*.{fileExt})|*.{fileExt}";

        #endregion

        #region Systems

        /// <summary>
        /// A new list on each read: changing it does not touch the project, and with no project the
        /// list is empty.
        /// </summary>
        public List<PnDSystem> Systems => _project?.Systems.ToList() ?? new List<PnDSystem>();

        /// <summary>
        /// With no systems, the two Any checks give false and the two All checks give true.
        /// </summary>
        public bool IsAnySystemConnected() => Systems.Any(s => s.SystemDevice?.IsConnectedAny == true);

        public bool IsAnySystemDisconnected() => Systems.Any(s => s.SystemDevice?.IsConnectedAny != true);

        public bool AreAllSystemsConnected() => Systems.All(s => s.SystemDevice?.IsConnectedAny == true);

        public bool AreAllSystemsDisconnected() => Systems.All(s => s.SystemDevice?.IsConnectedAny != true);

        #endregion

        /// <summary>
        /// "C:\p\Drive.nprj" gives "Drive".
        /// </summary>
        public string GetProjectName(string filePath) => Path.GetFileNameWithoutExtension(filePath);

        /// <summary>
        /// Marks the project changed, so the NanoJ project the module entry holds is saved with it.
        /// </summary>
        public void StoreCurrentNanoJProject(NanoJDirectory rootFolder)
        {
            HasChanged = true;
        }

        public void SetUserRole(UserRoles userRole)
        {
            // Applied at once, and stored in the open project so that opening the project again
            // restores it.
            _userLevelService.SetUserRole(userRole);
            if (_project != null)
            {
                _project.ProjectSettings.ProjectUserRole = userRole;
                HasChanged = true;
            }
        }

        /// <summary>
        /// NanoJ runs on a device whose dictionary holds the NanoJ control object.
        /// </summary>
        public bool CheckNanoJAvailable(PnDSystem system) =>
            system?.SystemDevice?.DeviceDictionary?.IsObjectExist(model.od.OdAddress.NanoJControl_x2300_x00.Index, model.od.OdAddress.NanoJControl_x2300_x00.SubIndex) == true;

        /// <summary>
        /// Adds one system per selection, read from its template's file (a blank system for the
        /// blank template), named as chosen, with the template's control overrides applied for the
        /// chosen controller and motor. A new project is opened first when asked.
        /// </summary>
        public async Task<TemplateCreationResult> CreateFromTemplateAsync(Dictionary<string, TemplateSelectionInfo> templateSelectionInfo, string projectName, bool isNewProject = true)
        {
            // Both services are resolved on each call; GetRequiredService throws if either is not
            // registered.
            var templates = IocHandler.Instance.ServiceProvider.GetRequiredService<SystemTemplatesService>();
            var overrides = IocHandler.Instance.ServiceProvider.GetRequiredService<SystemTemplateOverrideService>();
            // With isNewProject false and a project already open, the systems are added to that
            // project.
            if (isNewProject || _project == null)
            {
                NewProject();
                _project.Name = projectName;
            }

            var reports = new List<SystemOverrideReport>();
            foreach (TemplateSelectionInfo selection in templateSelectionInfo.Values)
            {
                // A selection without a template uses the blank template.
                string templateId = selection.SelectedTemplate?.TemplateId ?? SystemTemplatesService.BlankTemplateId;
                PnDSystem system = templateId == SystemTemplatesService.BlankTemplateId ? new PnDSystem() : ReadTemplateSystem(templates.GetTemplateFileBase64(templateId));
                system.Name = selection.SystemName;
                // The cast expects a SystemDataItem and throws for any other data object.
                var dataItem = (model.persistance.tree.SystemDataItem)system.DataObject;
                // Selections are processed one after another; if one fails, the systems added
                // before it stay in the project.
                TemplateOverrideResult result = await overrides.ApplyOverridesAsync(dataItem, templates.GetControlOverrides(templateId),
                    selection.ControllerDeviceName, selection.MotorDeviceName);
                // The item the overrides worked on is assigned back to the system before the
                // system joins the project.
                system.DataObject = dataItem;
                AddSystem(system);
                reports.Add(new SystemOverrideReport(system.Name, result));
            }

            return new TemplateCreationResult(reports);
        }

        private PnDSystem ReadTemplateSystem(string fileBase64)
        {
            // The temporary folder is created when missing, and a new Guid gives each call its own
            // file name.
            Directory.CreateDirectory(AppConfig.Paths.TemporaryFilesFolder);
            string file = Path.Combine(AppConfig.Paths.TemporaryFilesFolder, Guid.NewGuid() + ".json");
            try
            {
                File.WriteAllBytes(file, Convert.FromBase64String(fileBase64));
                return DbManager.ImportFromFile<PnDSystem>(file);
            }
            finally
            {
                // The file is deleted even when decoding or importing fails. File.Delete does not
                // throw for a missing file, so an invalid base64 string still surfaces as the
                // FormatException from decoding.
                File.Delete(file);
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
