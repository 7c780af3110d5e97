using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.files;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.project.comm;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.model.console;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.parameters.complex.nanoj;
using lanbenia.pnds.model.startup.guided;
using lanbenia.services.nanolib.enums;
using lanbenia.services.nanolib.service.iface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.project
{
    /// <summary>
    /// Handlers receive the system together with its new state, so they need no second lookup.
    /// </summary>
    public delegate void SystemConnectionStateHandler(PnDSystem system, SystemState state);
    public delegate void SystemAddedHandler(PnDSystem system);
    public delegate void SystemRemovedHandler(PnDSystem system);
    /// <summary>
    /// Raised before a system is removed, while it is still in the project; SystemRemoved follows
    /// afterwards.
    /// </summary>
    public delegate void SystemRemovingHandler(PnDSystem system);
    public delegate void SystemChangedHandler(PnDSystem system);
    /// <summary>
    /// Carries only the property name; handlers must look up the affected system themselves.
    /// </summary>
    public delegate void SystemPropertiesHandler(string systemPropertyName);
    public delegate void ProjectLoadedHandler();
    /// <summary>
    /// Raised before the project closes, so subscribers can let go of systems while they still
    /// exist.
    /// </summary>
    public delegate void ProjectClosingHandler();
    /// <summary>
    /// Reports progress as a current count out of a maximum, for example 3 of 10.
    /// </summary>
    public delegate void TaskProgressOdMonitorEventHandler(int currentProgress, int maxProgress);
    /// <summary>
    /// Exposes all methods related to the MVVM project.
    /// </summary>
    public interface IProjectService : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raised for each system whose connection state changes, with the system and its new
        /// state.
        /// </summary>
        event SystemConnectionStateHandler SystemConnectionStateChanged;

        event SystemAddedHandler SystemAdded;

        event SystemRemovedHandler SystemRemoved;

        event SystemRemovingHandler SystemRemoving;

        event SystemChangedHandler SystemChanged;

        event SystemPropertiesHandler SystemPropertiesUpdated;

        event ProjectLoadedHandler ProjectLoaded;

        event ProjectClosingHandler ProjectClosing;

        event NanoJStatusChangedHandler NanoJStatusChanged;

        #region Project related methods

        #region Properties
        /// <summary>
        /// False when no project is loaded; members that work on Project depend on it.
        /// </summary>
        public bool HasProject { get; }
        /// <summary>
        /// Indicates whether the project has been changed since the last save / load
        /// </summary>
        public bool HasChanged { get; set; }
        /// <summary>
        /// Indicates whether the project (or any system) has any unhandled errors
        /// </summary>
        public bool HasErrors { get; }
        /// <summary>
        /// Indicates whether the project (or any system) has any unhandled warnings
        /// </summary>
        public bool HasWarnings { get; }

        /// <summary>
        /// Mirrors the flag of the same name on IPersistenceService.
        /// </summary>
        public bool IsProjectMigrated { get; set; }

        public bool IsNewProject { get; set; }

        /// <summary>
        /// Assignable, so the persistence backend can be swapped at run time.
        /// </summary>
        public IPersistenceService DbManager { get; set; }

        public PnDProject Project { get; set; }

        /// <summary>
        /// Assigns new <see cref="PnDProject"/> to <see cref="Project"/>
        /// </summary>
        /// <param name="prj">The new project instance</param>
        public void ChangeProject(PnDProject prj);

        #endregion

        #region Project communication methods

        /// <summary>
        /// Whether the adapter can be connected or disconnected in the current state, so the UI can
        /// enable the command.
        /// </summary>
        public bool CanConnectOrDisconnectAdapter();

        /// <summary>
        /// The same check as above, for a single device system.
        /// </summary>
        public bool CanConnectOrDisconnectDevice(PnDSystem pndSystem);

        #endregion

        #region Current system handling

        ICommService CommService { get; }
        /// <summary>
        /// The system that per-system members such as CurrentSystemErrorCode and
        /// IsCurrentSystemConnected refer to.
        /// </summary>
        public PnDSystem CurrentSystem { get; set; }

        /// <summary>
        /// Looks up a system by its guid within the current project.
        /// </summary>
        public PnDSystem GetSystemByGuid(Guid guid);

        /// <summary>
        /// Finds the system a nanolib log line belongs to.
        /// </summary>
        public PnDSystem GetSystemFromLogMessage(string nanolibLogMessage);

        /// <summary>
        /// A 16-bit error code for the current system.
        /// </summary>
        public ushort CurrentSystemErrorCode { get; }

        public int CurrentSystemNanoJStatus { get; }

        public bool IsCurrentSystemConnected { get; }

        #endregion

        #region Current module handling

        /// <summary>
        /// The modules group currently selected in the workspace.
        /// </summary>
        public PnDModulesGroup CurrentModuleGroup { get; set; }

        public PnDModule CurrentModule { get; set; }

        public NanoJComplexParameterModuleEntry CurrentNanoJModuleEntry { get; set; }
        #endregion

        #region Project path settings
        /// <summary>
        /// The project name as file name
        /// </summary>
        public string ProjectNameAsFileName { get; }

        /// <summary>
        /// The project's file name.
        /// </summary>
        public string ProjectFileName { get; set; }

        /// <summary>
        /// The currently used project folder. This folder is the same as project file place or the folder the user intends to store the project file in.
        /// </summary>
        public string DefaultProjectFolder { get; set; }

        /// <summary>
        /// The directory with the nanoJ files of the controller
        /// </summary>
        public string DefaultNanoJFolder { get; set; }

        #endregion
        #endregion //Project related methods

        #region CAN bus related settings

        /// <summary>
        /// Bus type and baud rate settings for the whole project; UpdateProjectCanBusSettings
        /// applies them.
        /// </summary>
        public BusType BusType { get; set; }
        public CanBusBaudrate CanBusBaudrate { get; set; }
        public ModbusRtuBaudrate ModbusRtuBaudrate { get; set; }
        public ModbusRtuParity ModbusRtuParity { get; set; }
        /// <summary>
        /// Links between project systems and devices on the bus; get-only, so callers cannot
        /// replace the collection itself.
        /// </summary>
        public ICollection<SystemToDeviceLink> SystemToDeviceLinks { get; }
        #endregion

        #region Object Dictionary settings

        /// <summary>
        /// Defines, which object dictionary should actually be used for the current project.
        /// Current state for workspace OD: is only overwritten by the service download xml file, when a system or project is opened
        /// </summary>
        public string ObjectDictionary { get; }

        /// <summary>
        /// Provides byte-array representation of the <see cref="ObjectDictionary"/> which is defined for the current project.
        /// </summary>
        public byte[] ObjectDictionaryBytes { get; }

        /// <summary>
        /// new core object dictionary class from service project
        /// </summary>
        public ObjectDictionary GlobalObjectDictionary { get; }

        #endregion

        #region Save / Load / clear project
        /// <summary>
        /// Loads the project.
        /// </summary>
        /// <param name="fileName">The file containing the project.</param>
        /// <returns>The loaded project</returns>
        public PnDProject OpenProjectFromFile(string fileName);

        /// <summary>
        /// Loads a <see cref="PnDSystem"/> from the specified file.
        /// </summary>
        /// <param name="fileName">The file containing the system.</param>
        public void OpenSystemFromFile(string fileName);

        /// <summary>
        /// Loads a <see cref="PnDModulesGroup"/> from the specified file
        /// </summary>
        /// <param name="fileName">The file from which the <see cref="PnDModulesGroup"/> will be loaded</param>
        /// <returns>The loaded <see cref=" PnDModulesGroup"/></returns>
        public PnDModulesGroup OpenModulesGroupFromFile(string fileName);

        /// <summary>
        /// Loads a <see cref="PnDModule"/> from the specified file
        /// </summary>
        /// <param name="fileName">The file from which the <see cref="PnDModule"/> will be loaded</param>
        /// <returns>The loaded <see cref=" PnDModule"/></returns>
        public PnDModule OpenModuleFromFile(string fileName);

        /// <summary>
        /// Loads a <see cref="PnDMonitoringModule"/> from the specified file
        /// </summary>
        /// <param name="fileName">The file from which the <see cref="PnDMonitoringModule"/> will be loaded</param>
        /// <returns>The loaded <see cref=" PnDMonitoringModule"/></returns>
        public PnDMonitoringModule OpenMonitoringModuleFromFile(string fileName);

        /// <summary>
        /// Loads a <see cref="PnDPropertiesGroup"/> from the specified file
        /// </summary>
        /// <param name="fileName">The file from which the <see cref="PnDPropertiesGroup"/> will be loaded</param>
        /// <returns>The loaded <see cref=" PnDPropertiesGroup"/></returns>
        public PnDPropertiesGroup OpenPropertiesGroupFromFile(string fileName);

        /// <summary>
        /// Saves the project structure into a file.
        /// </summary>
        /// <param name="fileName">The file where the project will be saved.</param>
        public void SaveToFile(string fileName);
        /// <summary>
        /// Saves the <see cref="PnDSystem"/> structure into a file.
        /// </summary>
        /// <param name="fileName">The file to which the <see cref="PnDSystem"/> will be saved.</param>
        public void SaveSystemToFile(string fileName);

        /// <summary>
        /// Saves the <see cref="PnDModulesGroup"/> structure into a file.
        /// </summary>
        /// <param name="fileName">The file to which the <see cref="PnDModulesGroup"/> will be saved.</param>
        /// <param name="modulesGroup">The <see cref="PnDModulesGroup"/> which will be saved to file</param>
        public void SaveModulesGroupToFile(string fileName, PnDModulesGroup modulesGroup);

        /// <summary>
        /// Saves the <see cref="PnDModule"/> structure into a file.
        /// </summary>
        /// <param name="fileName">The file to which the <see cref="PnDModule"/> will be saved.</param>
        /// <param name="module">The <see cref="PnDModule"/> which will be saved to file</param>
        public void SaveModuleToFile(string fileName, PnDModule module);

        /// <summary>
        /// Saves the <see cref="PnDMonitoringModule"/> structure into a file.
        /// </summary>
        /// <param name="fileName">The file to which the <see cref="PnDMonitoringModule"/> will be saved.</param>
        /// <param name="module">The <see cref="PnDMonitoringModule"/> which will be saved to file</param>
        public void SaveMonitoringModuleToFile(string fileName, PnDMonitoringModule module);

        /// <summary>
        /// Saves the <see cref="PnDPropertiesGroup"/> structure into a file.
        /// </summary>
        /// <param name="fileName">The file to which the <see cref="PnDPropertiesGroup"/> will be saved.</param>
        /// <param name="group">The <see cref="PnDPropertiesGroup"/> which will be saved to file</param>
        public void SavePropertiesGroupToFile(string fileName, PnDPropertiesGroup group);

        /// <summary>
        /// Clears the current MVVM project.
        /// </summary>
        public void CloseProject();

        /// <summary>
        /// Clears the current project and creates a new MVVM project.
        /// </summary>
        public void NewProject();
        #endregion Save / Load / clear project

        #region Remove project elements
        /// <summary>
        /// Removes the <see cref="PnDPropertiesGroup"/> from a project.
        /// </summary>
        /// <param name="group">Controls group to remove.</param>
        public void RemovePropertiesGroupGroup(PnDPropertiesGroup group);

        /// <summary>
        /// Removes a UI entry from a module.
        /// </summary>
        /// <param name="moduleEntry">The UI entry to remove.</param>
        public void RemoveModuleEntry(ModuleEntry moduleEntry);
        #endregion Add remove functions

        #region System management methods
        /// <summary>
        /// Appends a new <see cref="PnDSystem"/> to the <see cref="PnDProject"/>
        /// </summary>
        public void AddSystem(PnDSystem system);

        /// <summary>
        /// Inserts a new <see cref="PnDSystem"/> at a specified position in the <see cref="PnDProject"/>
        /// </summary>
        /// <param name="index">The position at which to insert the new <see cref="PnDSystem"/></param>
        /// <param name="system">The new <see cref="PnDSystem"/></param>
        public void InsertSystem(int index, PnDSystem system);

        /// <summary>
        /// Removes the specified <see cref="PnDSystem"/> from the <see cref="PnDProject"/>
        /// </summary>
        /// <param name="system">The <see cref="PnDSystem"/> to remove</param>
        public void RemoveSystem(PnDSystem system);
        /// <summary>
        /// Updates the specified <see cref="PnDSystem"/> with a new name
        /// </summary>
        /// <param name="targetSystem">The <see cref="PnDSystem"/> to update</param>
        /// <param name="targetName">The new name to be used</param>
        public void UpdateSystemName(PnDSystem targetSystem, string targetName);
        /// <summary>
        /// Tries connecting to the specified <see cref="PnDSystem"/>
        /// </summary>
        /// <param name="system">The <see cref="PnDSystem"/> to connect to</param>
        public void ConnectSystem(PnDSystem system);

        /// <summary>
        /// Adds a modules group at the end of the system's groups; InsertModulesGroup places one at
        /// a given position.
        /// </summary>
        public void AddModulesGroup(PnDSystem system, PnDModulesGroup group);

        public void InsertModulesGroup(int index, PnDSystem system, PnDModulesGroup group);

        /// <summary>
        /// Removes the group together with its place in the tree.
        /// </summary>
        public void RemoveModulesGroup(PnDModulesGroup group);

        public void RemoveModule(PnDModule pndModule);

        /// <summary>
        /// Two overloads: one adds the module to a system, the other to a modules group.
        /// </summary>
        public void AddModules(PnDSystem system, PnDModule pndModule);

        public void AddModules(PnDModulesGroup modulesGroup, PnDModule pndModule);

        /// <summary>
        /// Inserts a module at the given position in its parent.
        /// </summary>
        public void InsertModule(int index, PnDSystem system, PnDModule pndModule);

        public void InsertModule(int index, PnDModulesGroup modulesGroup, PnDModule pndModule);

        /// <summary>
        /// Inserts a controls group into a module at the given position.
        /// </summary>
        public void InsertControlsGroup(int index, PnDModule pndModule, PnDPropertiesGroup pndControlsGroup);

        public void AddControlsGroup(PnDModule pndModule, PnDPropertiesGroup group);

        /// <summary>
        /// Finds the system that owns a data entry anywhere in the tree.
        /// </summary>
        public PnDSystem GetSystem(DataEntryBase dataEntry);

        /// <summary>
        /// Removes an actual value data entry from the given system.
        /// </summary>
        public void RemoveActualValue(PnDSystem system, DataEntryBase dataEntry);

        /// <summary>
        /// Changes the id of a system considering the controller's id limits.
        /// This is the preferred method to change the id of a system, as it would check whether the id is free.
        /// </summary>
        /// <param name="system">The system which id should be changed</param>
        /// <param name="newID">The new id for the system</param>
        /// <returns>A Boolean value which could be true if the change was successful, or false if the id was taken or for some other reason.</returns>
        public bool ChangeSystemID(PnDSystem system, string newID);

        # endregion

        #region CAN bus related settings
        /// <summary>
        /// Pushes the BusType and baud rate properties out to the project's systems.
        /// </summary>
        public void UpdateProjectCanBusSettings();
        #endregion

        #region nanoj
        /// <summary>
        /// Sends a text command to the system with the given id and returns the controller's reply.
        /// </summary>
        public ConsoleResponse ExecuteControllerCommand(string systemID, string textCommand);

        /// <summary>
        /// Reads one object dictionary item from the device; false when the read fails.
        /// </summary>
        public bool ReadValueFromDevice(ControllerObject odItem, ISystemDevice systemDevice);

        /// <summary>
        /// Writes one object dictionary item to the device; false when the write fails.
        /// </summary>
        public bool WriteValueToDevice(ControllerObject odItem, ISystemDevice systemDevice);
        #endregion

        #region Errors and Warnings handling
        /// <summary>
        /// Checks all monitors
        /// </summary>
        /// <returns>Returns a string with detailed information about any error found</returns>
        public string CheckAllMonitors();

        /// <summary>
        /// Turns a NanoJ error code into readable text.
        /// </summary>
        public string CheckTheNanoJError(uint errorCode);

        /// <summary>
        /// Checks the given system for errors and reports any it finds.
        /// </summary>
        public void CheckAndReportErrors(PnDSystem pndSystem);
        #endregion

        #region help and shortcut helper methods
        /// <summary>
        /// Builds help text from the words of a console command.
        /// </summary>
        public string GetHelpInfo(List<string> commandParameters);

        /// <summary>
        /// Asks the user for a file to open; fileTypes is the filter and fileExt the default
        /// extension.
        /// </summary>
        public string GetOpenFileName(string initialDir, string fileTypes, string fileExt);

        /// <summary>
        /// Asks the user for a file to save to, with fileName as the suggested name.
        /// </summary>
        public string GetSaveFileName(string initialDir, string fileTypes, string fileExt, string fileName);
        #endregion

        #region ui model methods

        /// <summary>
        /// All systems in the current project.
        /// </summary>
        public List<PnDSystem> Systems { get; }
        /// <summary>
        /// These four tests differ: with a mix of connected and disconnected systems, both Any
        /// tests are true and both All tests are false.
        /// </summary>
        public bool IsAnySystemConnected();
        public bool IsAnySystemDisconnected();
        public bool AreAllSystemsConnected();
        public bool AreAllSystemsDisconnected();
        #endregion
        #region Unit methods
        /// <summary>
        /// Keeps the bus settings, as the bus settings panel shows them, in the project's
        /// communication settings.
        /// </summary>
        public void SetCanBusAdapterSettings(string adapter, string bustype, string baudrate, string mtuparity);
        #endregion

        /// <summary>
        /// Works out a project name from the path of a project file.
        /// </summary>
        public string GetProjectName(string filePath);
        /// <summary>
        /// Sets the NanoJ project which is currently active at the moment, so that the NanoJ monitor module could access it.
        /// It should reset the project as well at the common ObjectDictionary for symboladdres.
        /// </summary> 
        /// <param name="rootFolder">The root folder of the NanoJ project</param> 
        public void StoreCurrentNanoJProject(NanoJDirectory rootFolder);

        /// <summary>
        /// Informs the workspace lifetime of connection state changes for any unit / system in the workspace
        /// </summary>
        public event SystemConnectionChangedEventHandler ConnectionStateChanged;

        /// <summary>
        /// Informs the workspace lifetime for the state of the global editing service.
        /// </summary>
        public event EventHandler UnitStateChanged;

        #region Roles
        /// <summary>
        /// Sets the role for the user of the application
        /// </summary>
        /// <param name="userRole">The new role for the user</param>
        public void SetUserRole(UserRoles userRole);
        #endregion

        #region NanoJ

        /// <summary>
        /// Whether NanoJ can be used on the given system.
        /// </summary>
        bool CheckNanoJAvailable(PnDSystem system);
        #endregion
        #region Project Templates

        /// <summary>
        /// Creates a project or workspace from the selected templates. This method should be used by PnDAppStartup only
        /// </summary>
        Task<TemplateCreationResult> CreateFromTemplateAsync(Dictionary<string, TemplateSelectionInfo> templateSelectionInfo, string projectName, bool isNewProject =true);

        #endregion

    }
}
