/*
 * Coordinates project loading and the hardware connection by combining a project service, a
 * communication service and an object dictionary service. OpenConnection and CloseConnection drive
 * the adapter and set each system's state. Property-change handlers pass changes from the
 * communication service, the project service and the current project on as change notifications
 * for IsConnected, AdapterName, InterfaceName and CanConnect. Loading a project opens it through
 * the project service and feeds the current system's stored object dictionary into the dictionary
 * service and the system. It then announces the file to the recent-files list unless the file lies
 * under the templates folder.
 */
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.core;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.files;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.project.messages;
using lanbenia.wpfbase.messages;
using lanbenia.pnds.service.Properties;
using lanbenia.pnds.service.tree;
using lanbenia.services.nanolib.service.iface;
using lanbenia.techbase.filesystem;
using Serilog;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;

namespace lanbenia.pnds.service.project
{
    public class PnDService : IPnDService, INotifyPropertyChanged
    {
        /// <summary>
        /// Folder of the running assembly, evaluated once when the instance is built.
        /// </summary>
        public string PnDSPath { get; } = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        private readonly IProjectService _projectService;

        private readonly ICommService _commService;

        private readonly IObjectDictionaryService _odService;

        /// <summary>
        /// Project whose PropertyChanged is currently subscribed, kept so the handler can be
        /// removed from it when the project service switches projects.
        /// </summary>
        private PnDProject? currentProject;

        public PnDService(IProjectService projectService, ICommService commService, IObjectDictionaryService odService)
        {
            _projectService = projectService;
            _commService = commService;
            _odService = odService;
            _commService.PropertyChanged += CommServicePropertyChanged;
            _projectService.PropertyChanged += ProjectServicePropertyChanged;
        }

        public IProjectService ProjectService { get { return _projectService; } }

        public ICommService CommService { get { return _commService; } }

        public string AdapterName
        {
            get
            {
                // Both names fall back to an empty string while disconnected, so Adapter is only
                // read while connected.
                if (!IsConnected)
                    return string.Empty;
                return _commService.Adapter.Name;
            }
        }

        public string InterfaceName
        {
            get
            {
                if (!IsConnected)
                    return string.Empty;
                return _commService.Adapter.AdapterType.ToString();
            }
        }


        public bool IsConnected
        {
            get { return _commService.IsAdapterConnected; }
        }


        public bool CanConnect
        {
            get
            {
                // True only when HasProject is set and the project is null or not in the Activity
                // state; for example, HasProject true with State Activity gives false.
                return (this.ProjectService.Project == null || this.ProjectService.Project.State != ProjectState.Activity) &&
                    this.ProjectService.HasProject;
            }
        }


        public event PropertyChangedEventHandler? PropertyChanged;


        /// <summary>
        /// Disconnects the adapter and raises HardwareConnectionStateChanged. Throws if any system
        /// is in a state other than Stopped, Disconnected or Undefined (never connected, or its
        /// device disconnected), and in that case disconnects nothing.
        /// </summary>
        public void CloseConnection()
        {
            if (this.ProjectService.Project != null && this.ProjectService.Project.Systems.Any())
            {
                // Any system in another state blocks the disconnect; for example, one Stopped
                // system plus one in any other state throws before DisconnectAdapter runs.
                if (this.ProjectService.Project.Systems.FirstOrDefault(obj => obj.State != SystemState.Stopped && obj.State != SystemState.Disconnected && obj.State != SystemState.Undefined) != null)
                {
                    throw new InvalidOperationException(Resources.PnDService_CloseConnection_Please_Wait_or_Stop_all_running_preocesses_and_diconnect_devices_and_adapter_);
                }
            }
            CommService.DisconnectAdapter();
            // Raised on every call that gets past the state check.
            OnHardwareConnectionStateChanged();
        }

        /// <summary>
        /// Open conection to devices on a Interface
        /// </summary>
        public void OpenConnection()
        {
            // Acts as a toggle: when disconnected it tries to connect, and when connected it
            // closes the connection and marks every system Disconnected.
            if (!IsConnected)
            {
                try
                {
                    // With no adapter selected, this branch only scans and selects one; the
                    // adapter is not connected until OpenConnection runs again.
                    if (CommService.Adapter == null)
                    {
                        CommService.ScanAdapters();
                        if (_commService.Adapters.Count == 0)
                        {
                            throw new CommunicationException("No adapters found");
                        }


                        // if no adapter is selected or no adapter is matching the selected adapter, select the first one
                        if (CommService.Adapters.Count > 0 && !CommService.Adapters.Contains(CommService.Adapter))
                        {
                            CommService.SelectAdapter(CommService.Adapters[0]);
                        }
                    }
                    else
                    {
                        // we have to reset existing auto connect state here
                        var test = this.ProjectService.Project!.Systems;
                        // Project! assumes a loaded project; a null project here throws into the
                        // catch below.
                        foreach (var sys in test)
                        {
                            sys.SystemDevice.AutoConnect = false;
                        }
                        CommService.ConnectSelectedAdapter();
                        if (CommService.IsAdapterConnected)
                        {
                            var systems = this.ProjectService.Project!.Systems;
                            foreach (var system in systems)
                            {
                                // A system whose device reports any connection starts as Stopped,
                                // otherwise as Disconnected, and CloseConnection accepts both of
                                // these states.
                                SystemState systemState = SystemState.Disconnected;
                                if (system.SystemDevice.IsConnectedAny)
                                    systemState = SystemState.Stopped;

                                system.SetSystemState(systemState);
                            }
                        }
                        else
                            throw new CommunicationException("The adapter cannot be connected. Please check the logs for communication errors.");
                    }
                    // Reached after either branch, so listeners are notified even when an adapter
                    // was only selected.
                    OnHardwareConnectionStateChanged();
                }
                catch
                {
                    // Any failure, including the CommunicationException thrown above, tears the
                    // connection down before the exception is rethrown.
                    CloseConnection();
                    throw;
                }
            }
            else
            {
                // CloseConnection throws if a system is still active, and in that case the states
                // below are not reset.
                CloseConnection();
                foreach (var system in this.ProjectService.Project!.Systems)
                {
                    system.SetSystemState(SystemState.Disconnected);
                }
            }
        }


        private void ProjectServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IProjectService.HasProject))
            {
                OnPropertyChanged(nameof(CanConnect));
            }

            if (e.PropertyName == nameof(IProjectService.Project))
            {
                // The previous project is unsubscribed first, so a replaced project no longer
                // triggers CanConnect or connection-state notifications.
                if (currentProject != null)
                {
                    currentProject.PropertyChanged -= CurrentProjectPropertyChanged;
                }

                currentProject = this.ProjectService.Project;

                if (currentProject != null)
                {
                    currentProject.PropertyChanged += CurrentProjectPropertyChanged;
                }

                OnPropertyChanged(nameof(CanConnect));
            }
        }


        private void CurrentProjectPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only State changes matter here: CanConnect reads State, and listeners of
            // HardwareConnectionStateChanged are told as well.
            if (e.PropertyName == nameof(PnDProject.State))
            {
                OnPropertyChanged(nameof(CanConnect));
                OnHardwareConnectionStateChanged();
            }
        }

        private void CommServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // AdapterName and InterfaceName depend on both IsConnected and Adapter, so a change to
            // either one re-announces them.
            if (e.PropertyName == nameof(ICommService.IsAdapterConnected))
            {
                OnPropertyChanged(nameof(IsConnected));
                OnPropertyChanged(nameof(AdapterName));
                OnPropertyChanged(nameof(InterfaceName));
            }

            if (e.PropertyName == nameof(ICommService.Adapter))
            {
                OnPropertyChanged(nameof(AdapterName));
                OnPropertyChanged(nameof(InterfaceName));
            }
        }


        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Callers pass the name explicitly with nameof; otherwise CallerMemberName would
            // supply the calling member's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public void LoadProject(string fileName)
        {
            // The project is loaded first, so a failing load leaves DefaultProjectFolder
            // unchanged.
            LoadPndProject(fileName);

            this.ProjectService.DefaultProjectFolder = Path.GetDirectoryName(fileName);
        }

        /// <summary>
        /// Load a Project from recent file list.
        /// </summary>
        public void LoadLastProject()
        {
            string lastProjectFile = "";
            if (string.IsNullOrEmpty(lastProjectFile))
                return;

            lastProjectFile = FileSystemFunctions.GetAbsolutePath(null, lastProjectFile);

            if (!string.IsNullOrEmpty(lastProjectFile))
            {
                if (!File.Exists(lastProjectFile))
                    return;

                try
                {
                    LoadPndProject(lastProjectFile);
                }
                catch (NotSupportedException nse)
                {
                    throw new NotSupportedException(nse.Message);
                }
            }
        }

        /// <summary>
        /// Load a PnD project
        /// </summary>  

        private void LoadPndProject(string fileName)
        {
            // The steps below read the opened project back through ProjectService.CurrentSystem
            // and Project rather than through the returned object.
            PnDProject project = this.ProjectService.OpenProjectFromFile(fileName);
            if (project.CurrentSystem != null)
            {
                var objectDicitionaryString = project.CurrentSystem.GetObjectDicitionaryAsString();
                // A blank stored dictionary skips the raw load, but UpdateOdXml still runs for the
                // current system.
                if (!string.IsNullOrWhiteSpace(objectDicitionaryString))
                {
                    LoadRawObjectDictionary(objectDicitionaryString, "OD.xml");
                }

                _odService.UpdateOdXml(_projectService.CurrentSystem!);
            }

            // Walks up from the file path and stops when an ancestor's parent is the templates
            // folder; for example, Templates/a/x.nprj matches when di reaches Templates/a, and
            // such files stay off the recent-files list.
            DirectoryInfo templateDir = new DirectoryInfo(AppConfig.Paths.TemplatesFolder);
            DirectoryInfo notesdir = new DirectoryInfo(fileName);

            bool templateFile = false;

            for (DirectoryInfo di = notesdir; di.Parent != null; di = di.Parent)
            {
                if (di.Parent.FullName == templateDir.FullName)
                {
                    templateFile = true;
                    break;
                }
            }
            if (!templateFile)
            {
                var file = new NprjFile();
                file.FilePath = fileName;
                file.ProjectName = this.ProjectService.Project!.Name;
                // Sent through the default weak-reference messenger to whichever recipients are
                // registered for UpdateRecentFilesMessage.
                WeakReferenceMessenger.Default.Send(new UpdateRecentFilesMessage(file));
            }
        }

        private void LoadRawObjectDictionary(string fileContent, string filetitle)
        {
            try
            {
                // Read errors are logged and swallowed, and the steps below still run with the
                // same content.
                _odService.ReadRaw(fileContent, _projectService.CurrentSystem!);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error loading OD.xml");
            }

            if (_projectService != null)
            {
                // The system is marked as matching, given the raw text and file name, and then its
                // data entries are checked against the device's dictionary.
                _projectService.CurrentSystem!.IsDeviceMatchOD = true;

                _projectService?.CurrentSystem.SystemDevice.SetObjectDictionary(fileContent, true);
                _projectService?.CurrentSystem!.SetObjectDicitionary(fileContent, Path.GetFileName(filetitle));
                _projectService?.CurrentSystem!.DataEntriesToODCheck(_projectService?.CurrentSystem.SystemDevice.DeviceDictionary);
            }
        }

        public event EventHandler? HardwareConnectionStateChanged;

        private void OnHardwareConnectionStateChanged()
        {
            // Handlers run synchronously on the caller's thread before the triggering method
            // returns.
            if (HardwareConnectionStateChanged != null)
            {
                HardwareConnectionStateChanged(this, EventArgs.Empty);
            }
        }
    }
}
