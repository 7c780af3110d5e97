/*
 * Backs the screen that attaches a firmware file to a firmware-update module entry and flashes it
 * to the connected device. The entry's FwFile and BinFile blobs are loaded from sibling files on
 * disk or from a cloud release list, and they hold the state that the other methods share.
 * UpdateFirmwareData parses the relevant blob with BootloaderCommandsFactory, fills the displayed
 * file data and decides IsDownloadEnabled, so it must run after any blob change. Device and
 * project-service events reload the cloud list and refresh the device fields, and Detach removes
 * those subscriptions. A download runs OnDownloadFirmware, then UpdateFirmwareData, then a
 * confirmation, then FlashFirmware on a worker task, and it ends in EvaluateResult or
 * EvaluateError on the UI dispatcher.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Nlc;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;
using lanbenia.pnds.core;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.pnds.service.bootloader;
using lanbenia.pnds.service.files;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.application;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.application.visibility;
using lanbenia.pnds.viewmodel.application.visibility.strategies;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;
using lanbenia.services.nanolib.service.impl;
using lanbenia.services.nanolib.service.iface;
using lanbenia.techbase.utils;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.utils;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;

namespace lanbenia.pnds.viewmodel.parameters.complex.firmware
{
    public class UCFirmwareUpdateViewModel
        : UCBaseViewModel
    {
        /// <summary>
        /// Resolved from the global container in the field initializer, so it is available before
        /// the constructor body runs.
        /// </summary>
        private readonly IDialogMessage _dialogMessageService = (IDialogMessage)IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
        private readonly IProjectService _projectService;

        #region

        /// <summary>
        /// Decides the button editability flags in SetEnableDisableControlsState. It is assigned
        /// only after UpdateFirmwareData(true) has run in the constructor, so it is null until
        /// then.
        /// </summary>
        private readonly FirmwareUpdateEditabilityContext firmwareUpdateEditabilityContext;
        private readonly PnDSystem pndSystem;
        /// <summary>
        /// Used only to build the extension suffix in the FileName setter. GetAllFirmwareFiles
        /// matches the literal extensions itself.
        /// </summary>
        private readonly string binFileExtension = ".bin";
        private readonly string fwFileExtension = ".fw";

        private bool isEnabledLoadFromFileButton;
        private bool isEnabledRemoveFromProjectButton;
        private bool isEnabledUpdateDeviceButton;
        private bool isEnabledCloudUpdateButton;
        /// <summary>
        /// Holds the result computed by the IsDownloadEnabled setter, which may be false even when
        /// true was assigned.
        /// </summary>
        private bool _isDownloadEnabled;
        private bool isContextMenuEditable;
        private bool isBootloaderFile;

        private bool _processRunning;
        private int currentProgress;

        private string fileName;
        private string fileVersion;
        private string fileProductCodes;
        private string fileHardwareGroups;
        /// <summary>
        /// A byte code bound by the view. This file assigns only 0, 2 and 3, and UpdateFirmwareData
        /// and OnLoadFirmware choose between them from the connection state and the parse result.
        /// </summary>
        private byte fileNameColor;
        private bool _IsIndeterminate;
        /// <summary>
        /// The last cloud release list, or null while a load is running or when the device returned
        /// no assets.
        /// </summary>
        private FirmwareReleaseList _firmwareReleases;
        /// <summary>
        /// Chooses between the full and the condensed release lists. It is reset to false whenever
        /// a new list is set.
        /// </summary>
        private bool _showAllFirmwareReleases;
        /// <summary>
        /// Raw loading flag. The IsFirmwareLoading getter also requires a connected device before
        /// reporting it.
        /// </summary>
        private bool _IsFirmwareLoading = false;

        #endregion

        #region ctor
        public UCFirmwareUpdateViewModel(FirmwareUpdateModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel)
            : base(moduleEntry, parentViewModel)
        {
            // The base constructor must already have set ModuleEntry, because the FileName setter
            // reads the FwFile and BinFile blobs through FirmwareUpdateModuleEntry.
            FileName = Path.GetFileNameWithoutExtension(FirmwareUpdateModuleEntry.FileName);
            FileVersion = FirmwareUpdateModuleEntry.Version;
            // pndSystem must be assigned before UpdateFirmwareData runs below, since that method
            // reads pndSystem.SystemDevice without a null check. The guard on the next line covers
            // only the subscription.
            pndSystem = ModuleEntry.GetPnDSystem();

            if (pndSystem.SystemDevice != null)
            {
                // Drives OnCommServicePropertyChanged, which reparses the attached file when the
                // device connects and disables download when it drops.
                pndSystem.SystemDevice.PropertyChanged += OnCommServicePropertyChanged;
            }

            // init set to true suppresses the error dialogs during construction. A blob that fails
            // to parse is still cleared from the entry.
            UpdateFirmwareData(true);
            firmwareUpdateEditabilityContext = new(ModuleEntry, UserLevelService);
            firmwareUpdateEditabilityContext.SetEditabilityStrategy(new StandardFirmwareUpdateEditabilityStrategy());
            // Initializes the button states from the context just created and from the
            // IsDownloadEnabled value that UpdateFirmwareData set.
            SetEnableDisableControlsState(null, null);

            _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();

            // Removing before adding keeps this instance subscribed exactly once, even if the
            // handler was already attached.
            _projectService.PropertyChanged -= OnProjectServicePropertyChanged;
            _projectService.PropertyChanged += OnProjectServicePropertyChanged;

            // Every connection change of the current system's device reloads the cloud release
            // list through SystemDevice_ConnectionStateChanged.
            if (_projectService?.CurrentSystem?.SystemDevice != null)
            {
                _projectService.CurrentSystem.SystemDevice.ConnectionStateChanged -= SystemDevice_ConnectionStateChanged;
                _projectService.CurrentSystem.SystemDevice.ConnectionStateChanged += SystemDevice_ConnectionStateChanged;
            }
        }

        /// <summary>
        /// When CurrentSystem or IsCurrentSystemConnected changes, this re-attaches the connection
        /// handler to the device of the now-current system. When CurrentModule changes, it reloads
        /// the releases only while this view model is active. Other property names are ignored, as
        /// is everything while there is no current system or device.
        /// </summary>
        private void OnProjectServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_projectService.CurrentSystem != null && _projectService.CurrentSystem.SystemDevice != null)
            {
                if ((e.PropertyName == "CurrentSystem") || (e.PropertyName == "IsCurrentSystemConnected"))
                {
                    if (_projectService.CurrentSystem == null)
                        return;
                    _projectService.CurrentSystem.SystemDevice.ConnectionStateChanged -= SystemDevice_ConnectionStateChanged;
                    _projectService.CurrentSystem.SystemDevice.ConnectionStateChanged += SystemDevice_ConnectionStateChanged;
                }
                else if (e.PropertyName == "CurrentModule")
                {
                    if (IsActive)
                    {
                        LoadFirmwareReleases();
                    }
                }
            }
        }

        /// <summary>
        /// Reloads on both connect and disconnect. On a disconnect, LoadFirmwareReleases leaves the
        /// list empty because its connected check fails.
        /// </summary>
        private void SystemDevice_ConnectionStateChanged(object sender, lanbenia.pnds.service.tree.interfaces.SystemConnectionChangedEventArgs e)
        {
            LoadFirmwareReleases();
        }

        /// <summary>
        /// The list is cleared and the loading flag is set synchronously on the caller's thread.
        /// The cloud query then runs in a task that nobody awaits. With an async lambda, StartNew
        /// returns a Task&lt;Task&gt; whose outer task finishes at the first await.
        /// </summary>
        private void LoadFirmwareReleases()
        {
            IsFirmwareLoading = true;
            SetFirmwareReleases(null);

            Task.Factory.StartNew(async () =>
            {
                try
                {
                var cloudService = IocHandler.Instance.ServiceProvider.GetRequiredService<ICloudAssetService>();
                if (_projectService.CurrentSystem != null && _projectService.CurrentSystem.SystemDevice != null)
                {
                    if (_projectService.CurrentSystem.SystemDevice.IsConnectedAny)
                    {
                        var deviceName = _projectService.CurrentSystem.SystemDevice.DeviceName;
                        var assets = await cloudService.LoadAssets(deviceName);
                        if (assets != null && assets.Count > 0)
                        {
                            var variant = await cloudService.LoadProductVariant(deviceName);
                            // variant may be null, in which case a null default firmware is passed
                            // to FirmwareReleaseList.
                            FirmwareReleaseList releases = new FirmwareReleaseList(assets.Values, variant?.DefaultFirmware);
                            // The new list is applied on the UI thread because it replaces the
                            // bound FirmwareList collection.
                            WpfApplicationInvoker.Invoke(() =>
                            {
                                SetFirmwareReleases(releases);
                            });
                        }
                    }
                }
                }
                catch (Exception ex)
                {
                    // Failures are only logged. The catch does not return, so the loading flag
                    // below is still cleared.
                    Log.Warning(ex, $"FirmwareUpdate {nameof(LoadFirmwareReleases)}");
                }
                // This runs after success, after an empty result and after an exception alike, so
                // the loading indicator never stays on.
                WpfApplicationInvoker.Invoke(() =>
                {
                    //update the overall state
                    IsFirmwareLoading = false;
                });
            });
        }

        /// <summary>
        /// Each new list, including null, starts in the condensed view.
        /// </summary>
        private void SetFirmwareReleases(FirmwareReleaseList releases)
        {
            _firmwareReleases = releases;
            _showAllFirmwareReleases = false;
            UpdateVisibleFirmwareList();
        }

        /// <summary>
        /// Builds a new collection on every call instead of mutating the old one. The FirmwareList
        /// setter then raises the change events for the list-dependent flags, and a null release
        /// list yields an empty collection.
        /// </summary>
        private void UpdateVisibleFirmwareList()
        {
            IEnumerable<FirmwareItemViewModel> newRelases = Enumerable.Empty<FirmwareItemViewModel>();
            if (_firmwareReleases != null)
            {
                newRelases = _showAllFirmwareReleases ? _firmwareReleases.AllReleases : _firmwareReleases.CondensedReleases;
            }
            FirmwareList = new ObservableCollection<FirmwareItemViewModel>(newRelases);
        }

        public bool IsShowAllFirmwareReleasesVisible
        {
            get
            {
                // The expand link shows only while the list is visible, not yet expanded and
                // reporting hidden releases. After OnShowAllFirmwareReleases sets the flag, this
                // returns false.
                if (this.ListLoadedAndVisible && !_showAllFirmwareReleases)
                {
                    return _firmwareReleases?.HasHiddenReleases ?? false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// A new command object is returned on each read.
        /// </summary>
        public RelayCommand ShowAllFirmwareReleasesCommand => new RelayCommand(OnShowAllFirmwareReleases);

        private void OnShowAllFirmwareReleases()
        {
            _showAllFirmwareReleases = true;
            // No separate notification is needed for IsShowAllFirmwareReleasesVisible, because
            // assigning FirmwareList raises it.
            UpdateVisibleFirmwareList();
        }

        public bool IsFirmwareLoading
        {
            // While the device is disconnected this reads false even if a load is still running in
            // the background.
            get { return _IsFirmwareLoading && (_projectService?.CurrentSystem?.SystemDevice?.IsConnectedAny == true); }
            set 
            { 
                this._IsFirmwareLoading = value;
                // The three properties that follow all read IsFirmwareLoading, so they are raised
                // together whenever the flag changes.
                OnPropertyChanged("IsFirmwareLoading");
                OnPropertyChanged("ConnectedNoFirmwareFound");
                OnPropertyChanged("ListLoadedAndVisible");
                OnPropertyChanged("IsShowAllFirmwareReleasesVisible");
            }
        }

        /// <summary>
        /// When the device is connected and not loading, exactly one of ListLoadedAndVisible and
        /// ConnectedNoFirmwareFound is true, decided by the list count. Both are false while
        /// loading or disconnected.
        /// </summary>
        public bool ListLoadedAndVisible
        {
            get
            {
                var connectedAny = _projectService?.CurrentSystem?.SystemDevice?.IsConnectedAny == true;
                var loaded = !IsFirmwareLoading;
                var foundAny = _fwList != null && _fwList.Count > 0;
                return loaded && connectedAny && foundAny;
            }
        }

        public bool ConnectedNoFirmwareFound
        {
            get
            {
                var connectedAny = _projectService?.CurrentSystem?.SystemDevice?.IsConnectedAny == true;
                var loaded = !IsFirmwareLoading;
                var noFoundAny = _fwList == null || _fwList.Count == 0;
                return loaded && connectedAny && noFoundAny;
            }
        }

        /// <summary>
        /// Falls back to "UNKNOWN" when there is no system or device.
        /// </summary>
        public string NoFirmwareAvailable => string.Format(
            Resources.NoFirmwareAvailable,
            pndSystem?.SystemDevice?.DeviceName ?? "UNKNOWN");

        /// <summary>
        /// Starts as an empty collection so the Count checks work before the first load.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<FirmwareItemViewModel> _fwList = new ObservableCollection<FirmwareItemViewModel>();

        public ObservableCollection<FirmwareItemViewModel> FirmwareList
        {
            get
            {
                return _fwList;
            }

            set
            {
                _fwList = value;
                OnPropertyChanged("FirmwareList");
                OnPropertyChanged("ListLoadedAndVisible");
                OnPropertyChanged("ConnectedNoFirmwareFound");
                OnPropertyChanged("IsShowAllFirmwareReleasesVisible");
            }
        }

        #endregion

        #region

        /// <summary>
        /// Reverses the constructor's subscriptions to the device, the project service and the
        /// current system's device before the base detach runs.
        /// </summary>
        public override void Detach()
        {
            if (pndSystem?.SystemDevice != null)
            {
                pndSystem.SystemDevice.PropertyChanged -= OnCommServicePropertyChanged;
            }

            if (_projectService != null)
            {
                _projectService.PropertyChanged -= OnProjectServicePropertyChanged;
                if (_projectService.CurrentSystem != null)
                {
                    _projectService.CurrentSystem.SystemDevice.ConnectionStateChanged -= SystemDevice_ConnectionStateChanged;
                }
            }

            base.Detach();
        }

        /// <summary>
        /// Like the other command properties, this creates a new RelayCommand on each get.
        /// </summary>
        public RelayCommand LoadFirmwareCommand
        {
            get
            {
                return new RelayCommand(OnLoadFirmware);
            }
        }

        public RelayCommand RemoveFirmwareFile
        {
            get
            {
                return new RelayCommand(OnRemoveFirmwareFile);
            }
        }

        public RelayCommand DownloadFirmwareCommand
        {
            get
            {
                return new RelayCommand(OnDownloadFirmware);
            }
        }

        /// <summary>
        /// Unlike most device properties here, this checks for a missing SystemDevice.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return pndSystem.SystemDevice != null && pndSystem.SystemDevice.IsConnectedAny;
            }
        }

        public bool IsEnabledLoadFromFileButton
        {
            get { return isEnabledLoadFromFileButton; }

            set
            {
                isEnabledLoadFromFileButton = value;
                OnPropertyChanged(nameof(IsEnabledLoadFromFileButton));
            }
        }

        public bool IsEnabledRemoveFromProjectButton
        {
            // Removal is also blocked while neither blob holds data, whatever the stored flag
            // says.
            get { return isEnabledRemoveFromProjectButton && FirmwareFileAttached; }

            set
            {
                isEnabledRemoveFromProjectButton = value;
                OnPropertyChanged(nameof(IsEnabledRemoveFromProjectButton));
            }
        }

        /// <summary>
        /// The stored flag is recomputed only in SetEnableDisableControlsState. The
        /// IsDownloadEnabled setter raises this name, but it does not change the stored value.
        /// </summary>
        public bool IsEnabledUpdateDeviceButton
        {
            get { return isEnabledUpdateDeviceButton; }

            set
            {
                isEnabledUpdateDeviceButton = value;
                OnPropertyChanged(nameof(IsEnabledUpdateDeviceButton));
            }
        }

        public bool IsEnabledCloudUpdateButton
        {
            get { return isEnabledCloudUpdateButton; }

            set
            {
                isEnabledCloudUpdateButton = value;
                OnPropertyChanged("IsEnabledCloudUpdateButton");
            }
        }

        public bool IsDownloadEnabled
        {
            get
            {
                return _isDownloadEnabled;
            }
            set
            {
                // The admin gate applies only when the device is connected, BootloaderVersion is
                // below 5 * 65536 (327680) and the RESTFUL bus is selected. In every other case
                // the assigned value is stored unchanged.
                if (pndSystem.SystemDevice.IsConnectedAny && pndSystem.SystemDevice.BootloaderVersion < 5 * 65536)
                {
                    BusType busType = CommService.SelectedBusType;
                    if (busType == BusType.RESTFUL || busType == BusType.RESTFUL)
                    {
                        BusAdapterRestful ba = CommService.Adapter as BusAdapterRestful;
                        try
                        {
                            // Requires an elevated process or the adapter's non-admin bootloader
                            // channel. For example, when true is assigned on RESTFUL with
                            // BootloaderVersion 262144, without elevation and without that
                            // channel, false is stored.
                            _isDownloadEnabled = (IsAdministrator() || ba.IsNonAdminBootloaderComAvailable()) && value;
                        }
                        catch(Exception ex)
                        {
                            Log.Warning(ex, $"FirmwareUpdate {nameof(IsDownloadEnabled)}");
                            // If the adapter check throws, the assigned value is kept, so the
                            // admin gate is skipped rather than blocking the download.
                            _isDownloadEnabled = value;
                        }
                    }
                    else
                    {
                        _isDownloadEnabled = value;
                    }
                }
                else
                {
                    _isDownloadEnabled = value;
                }

                // The button and elevation properties depend on download availability, so they are
                // raised together with it.
                OnPropertyChanged("IsDownloadEnabled");
                OnPropertyChanged("IsEnabledUpdateDeviceButton");
                OnPropertyChanged("IsEnabledRemoveFromProjectButton");
                OnPropertyChanged("IsElevatedRequired");
            }
        }

        /// <summary>
        /// True only when the device is connected on USB or RESTFUL, BootloaderVersion is below
        /// 327680, the adapter lacks the non-admin bootloader channel, and the process is not
        /// elevated.
        /// </summary>
        public bool IsElevatedRequired
        {
            get
            {
                if(pndSystem.SystemDevice.IsConnectedAny)
                {
                    BusType busType = CommService.SelectedBusType;
                    if (busType == BusType.USB || busType == BusType.RESTFUL || busType == BusType.RESTFUL)
                    {
                        if (pndSystem.SystemDevice.BootloaderVersion < 5 * 65536 && !((CommService.Adapter as BusAdapterRestful).IsNonAdminBootloaderComAvailable()))
                        {
                            return !IsAdministrator();
                        }
                    }
                }
                return false;
            }
        }

        public bool IsContextMenuEditable
        {
            get
            {
                return isContextMenuEditable;
            }
            set
            {
                isContextMenuEditable = value;
                OnPropertyChanged(nameof(IsContextMenuEditable));
            }
        }

        public byte FileNameColor
        {
            get
            {
                return fileNameColor;
            }

            set
            {
                fileNameColor = value;
                OnPropertyChanged(nameof(FileNameColor));
            }
        }

        /// <summary>
        /// Can be set from the worker thread in OnDownloadFirmware, so its change notification may
        /// be raised off the UI thread.
        /// </summary>
        public bool ProcessRunning
        {
            get
            {
                return _processRunning;
            }

            set
            {
                _processRunning = value;
                OnPropertyChanged(nameof(ProcessRunning));
            }
        }

        /// <summary>
        /// Written by TransferUpdateHandler from whichever thread the device update invokes it on.
        /// </summary>
        public int CurrentProgress
        {
            get
            {
                return currentProgress;
            }

            set
            {
                currentProgress = value;
                OnPropertyChanged(nameof(CurrentProgress));
            }
        }

        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set
            {
                _IsIndeterminate = value; OnPropertyChanged("IsIndeterminate");
            }
        }

        public string FileName
        {
            get
            {
                return fileName;
            }

            set
            {
                // The extension is stripped first, and a suffix listing the extensions of the
                // non-empty blobs is appended. For example, with value "drive.fw" and both blobs
                // filled, this yields "drive" combined with ".fw, .bin" through the two resource
                // formats.
                fileName = Path.GetFileNameWithoutExtension(value);
                List<string> files = new List<string>();

                // The suffix reflects the blobs present at the time of the call, which is why
                // OnLoadFirmware loads the blobs before setting FileName.
                if (FirmwareUpdateModuleEntry.FwFile != null && FirmwareUpdateModuleEntry.FwFile.Value != null && FirmwareUpdateModuleEntry.FwFile.Value.Length > 0)
                {
                    files.Add(fwFileExtension);
                }

                if (FirmwareUpdateModuleEntry.BinFile != null && FirmwareUpdateModuleEntry.BinFile.Value != null && FirmwareUpdateModuleEntry.BinFile.Value.Length > 0)
                {
                    files.Add(binFileExtension);
                }

                string fileExtensions = string.Empty;

                if (files.Count > 0)
                {
                    for (int i = 0; i < files.Count; i++)
                    {
                        if (i > 0) fileExtensions += ", ";
                        fileExtensions += files[i];
                    }
                    fileExtensions = string.Format(Resources.UCFirmwareUpdateViewModel_FileName___0__, fileExtensions);
                }

                // Even an empty name is passed through the resource format, so the result is the
                // format's own text with empty arguments.
                fileName = string.Format(Resources.UCFirmwareUpdateViewModel_FileName__0___1_, fileName, fileExtensions);
                OnPropertyChanged(nameof(FileName));
            }
        }

        public string DeviceName
        {
            get
            {
                if (!pndSystem.SystemDevice.IsConnectedAny)
                {
                    return string.Empty;
                }

                return pndSystem.SystemDevice.DeviceName;
            }
        }

        public string HardwareVersion
        {
            get 
            {
                if(!pndSystem.SystemDevice.IsConnectedAny)
                { 
                    return string.Empty;
                }

                // Double quotes are removed from the device's hardware version string.
                return pndSystem.SystemDevice.HardwareVersion.Replace("\"", string.Empty); }
        }
        
        public string FileVersion
        {
            get
            {
                return fileVersion;
            }
            set
            {
                fileVersion = value;
                // Raising FirmwareFileAttached here refreshes the attached indicator whenever
                // UpdateFirmwareData rewrites the parsed file data.
                OnPropertyChanged(nameof(FirmwareFileAttached));
                OnPropertyChanged(nameof(FileVersion));
            }
        }

        public string FileProductCodes
        {
            get { return fileProductCodes; }
            set
            {
                fileProductCodes = value;
                OnPropertyChanged(nameof(FirmwareFileAttached));
                OnPropertyChanged(nameof(FileProductCodes));
            }
        }

        public string FileHardwareGroups
        {
            get { return fileHardwareGroups; }
            set
            {
                fileHardwareGroups = value;
                OnPropertyChanged(nameof(FirmwareFileAttached));
                OnPropertyChanged(nameof(FileHardwareGroups));
            }
        }

        /// <summary>
        /// Set by validateFwData. FlashFirmware reads it to choose between UpdateBootloader and
        /// UpdateFirmware.
        /// </summary>
        public bool IsBootloaderFile
        {
            get { return isBootloaderFile; }
            set
            {
                isBootloaderFile = value;
                OnPropertyChanged(nameof(FirmwareFileAttached));
                OnPropertyChanged(nameof(IsBootloaderFile));
            }
        }

        public string DeviceVersion
        {
            get
            {
                string version;
                // In normal mode the firmware build id is shown without quotes. In bootloader mode
                // a resource text for unknown is shown, and in any other state the value is empty.
                switch (pndSystem.SystemDevice.ConnectionState)
                {
                    case DeviceConnectionStateInfo.Connected:
                        version = pndSystem.SystemDevice.FirmwareBuildId.Replace("\"", string.Empty);
                        break;
                    case DeviceConnectionStateInfo.ConnectedBootloader:
                        version = lanbenia.pnds.core.Properties.Resources.common_Unknown;
                        break;
                    default:
                        version = string.Empty;
                        break;
                }

                return version;
            }
        }

        public string DeviceProductCode
        {
            get
            {
                if(!pndSystem.SystemDevice.IsConnectedAny)
                {
                    return string.Empty;
                }

                // Formatted with the invariant culture so the code shows without culture-specific
                // formatting.
                return pndSystem.SystemDevice.ProductCode.ToString(CultureInfo.InvariantCulture);
            }
        }

        public FirmwareUpdateModuleEntry FirmwareUpdateModuleEntry
        {
            // Returns null if ModuleEntry is another type. SetModuleEntry's hard cast keeps other
            // types out.
            get { return ModuleEntry as FirmwareUpdateModuleEntry; }
        }

        public void OnCommServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ConnectionState changes are handled. On connect, the attached file is reparsed
            // with error dialogs enabled. On disconnect, the color is reset and download is
            // disabled, and then all device-facing fields are refreshed.
            if (e.PropertyName == "ConnectionState")
            {
                if (IsConnected)
                {
                    UpdateFirmwareData();
                }
                else
                {
                    FileNameColor = 0;
                    IsDownloadEnabled = false;
                }

                OnPropertyChanged("DeviceName");
                OnPropertyChanged("DeviceVersion");
                OnPropertyChanged("DeviceProductCode");
                OnPropertyChanged("HardwareVersion");
                OnPropertyChanged("FirmwareFileAttached");
            }
        }

        #endregion

        public override void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e)
        {
            // This guard skips the button flags while the editability context doesn't exist yet.
            if (firmwareUpdateEditabilityContext != null)
            {
                // The update button needs both the editability rule and the validated, connected
                // download state.
                IsEnabledUpdateDeviceButton = firmwareUpdateEditabilityContext.CheckUpdateDeviceButtonEditability() && IsDownloadEnabled;

                IsEnabledCloudUpdateButton = firmwareUpdateEditabilityContext.CheckLoadFromCloudEditability();

                IsEnabledLoadFromFileButton = firmwareUpdateEditabilityContext.CheckLoadFromFileButtonEditability();

                IsEnabledRemoveFromProjectButton = firmwareUpdateEditabilityContext.CheckRemoveFromProjectButtonEditability();
            }
            
            // The context menu is locked while FlashFirmware has the system in SystemUpdating.
            IsContextMenuEditable = pndSystem != null && pndSystem.State != SystemState.SystemUpdating;
            base.SetEnableDisableControlsState(sender, e);
            OnPropertyChanged(nameof(FirmwareFileAttached));
        }

        protected override void SetModuleEntry(ModuleEntry newModuleEntry)
        {
            // The cast throws InvalidCastException for any other entry type.
            base.SetModuleEntry((FirmwareUpdateModuleEntry)newModuleEntry);
        }

        /// <summary>
        /// Also records whether the parsed file is a bootloader image. A bootloader file passes
        /// when it lists no hardware groups or the device reports none; otherwise the device's
        /// group must be listed. A firmware file passes only when its product codes include the
        /// device's code; for example, codes {1001, 1002} and device 1002 give true, while an empty
        /// list gives false.
        /// </summary>
        private bool validateFwData(BootloaderCommandsFactory factory)
        {
            if (factory.IsBootloader)
            {
                IsBootloaderFile = true;
                if (factory.HwGroups.Count > 0 && pndSystem.SystemDevice.HardwareGroup.HasValue)
                {
                    return factory.HwGroups.Contains(pndSystem.SystemDevice.HardwareGroup.Value);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                IsBootloaderFile = false;
                return factory.ProductCodes.Count > 0 ? factory.ProductCodes.Contains(pndSystem.SystemDevice.ProductCode) : false;
            }
        }

        private void OnLoadFirmware()
        {
            FileNameColor = 0;
            using OpenFileDialog openFileDialog = new();
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Filter = Resources.UCFirmwareUpdateViewModel_OnLoadFirmware_Firmware_files___fw____fw_Bin_files__bin____bin;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Clears every blob in the entry and then reads the sibling .fw and .bin files
                    // that share the chosen file's base name. This must happen before FileName is
                    // set and before the file is parsed.
                    GetAllFirmwareFiles(openFileDialog.FileName);
                    FirmwareUpdateModuleEntry.FileName = Path.GetFileNameWithoutExtension(openFileDialog.FileName);
                    FileName = Path.GetFileName(FirmwareUpdateModuleEntry.FileName);
                    // The parse result decides the error dialog below. A parse failure has already
                    // shown its own dialog and cleared the displayed fields.
                    bool validFw = UpdateFirmwareData();

                    OnPropertyChanged("IsEnabledUpdateDeviceButton");

                    // Copies the parsed version, which is empty if parsing failed.
                    FirmwareUpdateModuleEntry.Version = FileVersion;

                    ProjectService.HasChanged = true;
                    // These colors override the one UpdateFirmwareData chose. For example, a file
                    // parsed while the device is offline gets 2 there and 3 here, because the
                    // invalid-file error applies only to a connected device.
                    if (pndSystem.SystemDevice.IsConnectedAny && !validFw)
                    {
                        _dialogMessageService.ShowError(Resources.UCFirmwareUpdateViewModel_OnLoadFirmware_, Resources.UCFirmwareUpdateViewModel_OnLoadFirmware_Error_while_processing_the_file);
                        FileNameColor = 2;
                    }
                    else
                    {
                        FileNameColor = 3;
                    }
                }
                catch (Exception ex)
                {
                    Log.Logger.Error(string.Format(StringFormat.String_Format_Message_0, ex.Message),
                                    string.Format(StringFormat.String_Format_Stack_Trace_0, ex.StackTrace));

                    _dialogMessageService.ShowError(Resources.UCFirmwareUpdateViewModel_OnLoadFirmware_Exception_message__ + ex.Message, Resources.UCFirmwareUpdateViewModel_OnLoadFirmware_Error_while_processing_the_file);

                    FileNameColor = 2;
                }
            }
        }

        public ICommand UpdateFirmwareCommand
        {
            get
            {
                // The command parameter is the release item chosen in the list.
                return new RelayCommand<FirmwareItemViewModel>(OnUpdateFirmwareCommand);
            }
        }

        /// <summary>
        /// Copies the chosen cloud release into the entry and reparses it, but doesn't flash. A
        /// Binary of two bytes or fewer is stored as null, so only the .fw blob counts.
        /// </summary>
        private void OnUpdateFirmwareCommand(FirmwareItemViewModel firmware)
        {
            this.FileName = Resources.FirmwareLoadedFromCloud;
            FirmwareUpdateModuleEntry.FileName = Resources.FirmwareLoadedFromCloud;
            FirmwareUpdateModuleEntry.Version = firmware.FirmwareVersion;
            FirmwareUpdateModuleEntry.FwFile.Value = firmware.Firmware;
            FirmwareUpdateModuleEntry.BinFile.Value = (firmware.Binary != null && firmware.Binary.Length > 2) ? firmware.Binary : null;
            FirmwareUpdateModuleEntry.ObjectDictionary = firmware.ObjectDictionary;
            UpdateFirmwareData();
            ProjectService.HasChanged = true;
        }

        /// <summary>
        /// Picks one blob to parse. When connected over USB with BootloaderVersion below 327680,
        /// only BinFile is used; when connected otherwise, FwFile is used. When disconnected, the
        /// first data entry is used if it is non-null and the second otherwise. A blob that fails
        /// to parse is cleared and the error is rethrown to the outer catch, which drops the
        /// factory and shows a dialog unless init is true.
        /// </summary>
        private bool UpdateFirmwareData(bool init = false)
        {
            BootloaderCommandsFactory factory = null;

            if (pndSystem.SystemDevice.IsConnectedAny)
            {
                try
                {
                    // Example: connected over USB with BootloaderVersion 262144 and BinFile null.
                    // The factory stays null and the method takes the "no file" path below, even
                    // if FwFile holds data.
                    if (CommService.SelectedBusType == BusType.USB && pndSystem.SystemDevice.BootloaderVersion < 5 * 65536)
                    {
                        if (FirmwareUpdateModuleEntry.BinFile.Value != null)
                        {
                            // try to create command object, will throw on error
                            try
                            {
                                factory = new BootloaderCommandsFactory();
                                factory.CreateCommands(FirmwareUpdateModuleEntry.BinFile.Value);
                            }
                            catch
                            {
                                FirmwareUpdateModuleEntry.BinFile.Value = null;
                                throw;
                            }
                        }
                    }
                    else if (FirmwareUpdateModuleEntry.FwFile != null && FirmwareUpdateModuleEntry.FwFile.Value != null)
                    {
                        // try to create command object, will throw on error
                        try
                        {
                            factory = new BootloaderCommandsFactory();
                            factory.CreateCommands(FirmwareUpdateModuleEntry.FwFile.Value);
                        }
                        catch
                        {
                            FirmwareUpdateModuleEntry.FwFile.Value = null;
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    factory = null;
                    if (!init)
                    {
                        _dialogMessageService.ShowError(ex.Message, Resources.UCFirmwareUpdateViewModel_UpdateFirmwareData_Error_in_the_firmware_data);
                    }
                }
            }
            else
            {
                // The factory is created before the try so that a blob of the other data entry can
                // still be parsed into it.
                factory = new BootloaderCommandsFactory();
                try
                {
                    if ((ModuleEntry.DataEntries[0] as BlobDataEntry).Value != null)
                    {
                        // try to create command object, will throw on error
                        try
                        {
                            factory.CreateCommands((ModuleEntry.DataEntries[0] as BlobDataEntry).Value);
                        }
                        catch
                        {
                            (ModuleEntry.DataEntries[0] as BlobDataEntry).Value = null;
                            throw;
                        }
                    }
                    else
                    {
                        // try to create command object, will throw on error
                        try
                        {
                            factory.CreateCommands((ModuleEntry.DataEntries[1] as BlobDataEntry).Value);
                        }
                        catch
                        {
                            (ModuleEntry.DataEntries[1] as BlobDataEntry).Value = null;
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    factory = null;
                    if (!init)
                    {
                        _dialogMessageService.ShowError(ex.Message, Resources.UCFirmwareUpdateViewModel_UpdateFirmwareData_Error_in_the_firmware_data);
                    }

                }
            }

            bool validFw = false;
            if (factory != null)
            {
                // Reads the version, product codes and hardware groups out of the parsed commands
                // before they are displayed and validated.
                factory.ReadFirmwareProperties();
                FileVersion = factory.FirmwareVersion;
                FileProductCodes = string.Join(Resources.UCFirmwareUpdateViewModel_UpdateFirmwareData___, factory.ProductCodes);
                FileHardwareGroups = string.Join(Resources.UCFirmwareUpdateViewModel_UpdateFirmwareData___, factory.HwGroups);

                validFw = validateFwData(factory);

                // Only a connected device with a valid file can enable download, and the
                // IsDownloadEnabled setter may still apply its admin gate.
                IsDownloadEnabled = pndSystem.SystemDevice.IsConnectedAny & validFw;
            }
            else
            {
                // Without a parsed file, the display is blanked and the method reports invalid
                // without reaching the color logic below.
                FileName = string.Empty;
                FileVersion = string.Empty;
                FileProductCodes = string.Empty;
                FileHardwareGroups = string.Empty;

                IsDownloadEnabled = false;

                return false;
            }

            // A downloadable file gives 3, a connected device with an unusable file gives 0, and a
            // file parsed while offline gives 2.
            if (IsDownloadEnabled)
            {
                FileNameColor = 3;
            }
            else if (pndSystem.SystemDevice.IsConnectedAny)
            {
                FileNameColor = 0;
            }
            else
            {
                FileNameColor = 2;
            }
            OnPropertyChanged(nameof(FirmwareFileAttached));

            return validFw;
        }

        /// <summary>
        /// Clears every data entry in the module, including entries other than FwFile and BinFile,
        /// because each is cast to BlobDataEntry. It then scans the chosen file's directory. Both
        /// the base-name and the extension comparisons are case-sensitive, so "drive.FW" is not
        /// loaded, even when it is the file that was chosen.
        /// </summary>
        private void GetAllFirmwareFiles(string selectedFile)
        {
            DirectoryInfo directory = new DirectoryInfo(Path.GetDirectoryName(selectedFile));
            List<FileInfo> directoryFiles = directory.GetFiles().ToList();
            ModuleEntry.DataEntries.ForEach(
                    de =>
                    {
                        (de as BlobDataEntry).Value = null;
                    });
            foreach (FileInfo file in directoryFiles)
            {
                if (Path.GetFileNameWithoutExtension(file.Name) == Path.GetFileNameWithoutExtension(selectedFile))
                {
                    switch (Path.GetExtension(file.FullName))
                    {
                        case ".fw":
                            {
                                FirmwareUpdateModuleEntry.FwFile.Value = File.ReadAllBytes(file.FullName);
                            }
                            break;

                        case ".bin":
                            {
                                FirmwareUpdateModuleEntry.BinFile.Value = File.ReadAllBytes(file.FullName);

                            }
                            break;
                    }
                }
            }
        }

        public bool FirmwareFileAttached
        {
            get
            {
                // A zero-length array counts as not attached, the same as null.
                return (FirmwareUpdateModuleEntry.FwFile.Value != null && FirmwareUpdateModuleEntry.FwFile.Value.Length > 0) ||
                        (FirmwareUpdateModuleEntry.BinFile.Value != null && FirmwareUpdateModuleEntry.BinFile.Value.Length > 0);
            }
        }

        /// <summary>
        /// Clears the entry's name, version and both blobs, blanks the displayed fields, disables
        /// download and marks the project changed.
        /// </summary>
        private void OnRemoveFirmwareFile()
        {
            FirmwareUpdateModuleEntry.FileName = string.Empty;
            FirmwareUpdateModuleEntry.Version = string.Empty;
            FirmwareUpdateModuleEntry.FwFile.Value = null;
            FirmwareUpdateModuleEntry.BinFile.Value = null;

            FileName = string.Empty;
            FileVersion = string.Empty;
            FileProductCodes = string.Empty;
            IsDownloadEnabled = false;
            FileNameColor = 0;
            ProjectService.HasChanged = true;
        }

        /// <summary>
        /// Maps transfer events onto the progress bar. Opening and init show an indeterminate bar
        /// at 0, progress copies data directly, and finished sets 100. Other event values leave the
        /// bar unchanged, and every call returns an empty ResultVoid.
        /// </summary>
        private ResultVoid TransferUpdateHandler(object sender, DataTransferInfo info, int data)
        {
            switch (info)
            {
                case DataTransferInfo.FileOpen:
                    CurrentProgress = 0;
                    IsIndeterminate = true;
                    break;

                case DataTransferInfo.Init:
                    CurrentProgress = 0;
                    IsIndeterminate = true;
                    break;

                case DataTransferInfo.Finished:
                    CurrentProgress = 100;
                    IsIndeterminate = false;
                    break;

                case DataTransferInfo.Progress:
                    CurrentProgress = data;
                    IsIndeterminate = false;
                    break;
            }

            return new ResultVoid();
        }

        private void FlashFirmware()
        {
            // Runs on the thread pool so the blocking update, waits and reconnect don't freeze the
            // UI. UI-facing results are posted back through the dispatcher.
            Task.Run(() =>
            {
                // Put first so the context menu locks and the system is marked busy before any
                // transfer begins. EvaluateResult and EvaluateError both return the system to
                // TestModus.
                pndSystem.SetSystemState(FirmwareUpdateModuleEntry, SystemState.SystemUpdating);

                try
                {
                    if (IsBootloaderFile)
                    {
                        UpdateBootloader();
                    }
                    else
                    {
                        UpdateFirmware();
                    }

                    // An object dictionary is applied only after a successful flash, when one came
                    // with the cloud release. Its failures are logged and don't count as a failed
                    // update.
                    if (!string.IsNullOrEmpty(FirmwareUpdateModuleEntry.ObjectDictionary))
                    {
                        try
                        {
                            pndSystem.SystemDevice.SetObjectDictionary(FirmwareUpdateModuleEntry.ObjectDictionary, true);
                            pndSystem.SetObjectDicitionary(FirmwareUpdateModuleEntry.ObjectDictionary, "OD_" + pndSystem.SystemDevice.DeviceName + ".xml");
                            pndSystem.DataEntriesToODCheck(pndSystem.SystemDevice.DeviceDictionary);
                            pndSystem.IsDeviceMatchOD = true;
                        }
                        catch (Exception odex)
                        {
                            Log.Error(odex.Message, "Error loading OD.xml");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A flash failure is reported on the UI thread, and the return skips the
                    // reconnect sequence.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        EvaluateError(ex);
                    }, DispatcherPriority.Send);
                    return;
                }

                // The device gets four seconds after the flash before the link is cycled.
                Thread.Sleep(TimeSpan.FromSeconds(4));

                pndSystem.SystemDevice.DisconnectSync();
                Thread.Sleep(TimeSpan.FromMilliseconds(50));
                pndSystem.SystemDevice.ConnectSync();

                // Polls up to 50 times at 50 ms, about 2.5 seconds in total, for the device to
                // reconnect. The loop stops early if the adapter itself reports disconnected.
                int i = 50;
                while (!pndSystem.SystemDevice.IsConnectedAny && i > 0)
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(50));
                    i--;
                    if (!CommService.IsAdapterConnected)
                    {
                        break;
                    }
                }

                // Posted with Send priority so the result is evaluated ahead of normal UI work.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(EvaluateResult, DispatcherPriority.Send);
            });
        }

        private void UpdateFirmware()
        {

            // Uses the same blob rule as UpdateFirmwareData, so the blob flashed while connected
            // is the one that was parsed and validated there.
            if (CommService.SelectedBusType == BusType.USB && pndSystem.SystemDevice.BootloaderVersion <  5 * 65536)
            {
                pndSystem.SystemDevice.UpdateFirmware(FirmwareUpdateModuleEntry.BinFile.Value, TransferUpdateHandler);
            }
            else
            {
                pndSystem.SystemDevice.UpdateFirmware(FirmwareUpdateModuleEntry.FwFile.Value, TransferUpdateHandler);
            }
        }

        private void UpdateBootloader()
        {
            // Same selection as UpdateFirmware, applied to a bootloader image.
            if (CommService.SelectedBusType == BusType.USB && pndSystem.SystemDevice.BootloaderVersion < 5 * 65536)
            {
                pndSystem.SystemDevice.UpdateBootloader(FirmwareUpdateModuleEntry.BinFile.Value, TransferUpdateHandler);
            }
            else
            {
                pndSystem.SystemDevice.UpdateBootloader(FirmwareUpdateModuleEntry.FwFile.Value, TransferUpdateHandler);
            }
        }

        /// <summary>
        /// Resets progress and the system state, logs the error and shows a message. A protocol
        /// error over USB gets its own resource text in place of the raw exception message.
        /// </summary>
        private void EvaluateError(Exception ex)
        {
            CurrentProgress = 0;

            pndSystem.SetSystemState(FirmwareUpdateModuleEntry, SystemState.TestModus);

            Log.Logger.Error(string.Format(StringFormat.String_Format_Message_0, ex.Message),
                string.Format(StringFormat.String_Format_Stack_Trace_0, ex.StackTrace));

            string message = Resources.UCFirmwareUpdateViewModel_OnLoadFirmware_Exception_message__ + ex.Message;
            if (ex is PnDCommException commException && commException.ErrorCode == NlcErrorCode.ProtocolError && CommService.SelectedBusType == BusType.USB)
            {
                message = Resources.UCFirmwareUpdateViewModel_FlashFirmware_;
            }

            _dialogMessageService.ShowError(message, Resources.UCFirmwareUpdateViewModel_FlashFirmware_Error_during_update);

            ProcessRunning = false;
        }

        /// <summary>
        /// Success is judged only by the adapter still being connected after the reconnect attempt.
        /// ProcessRunning is cleared on both paths.
        /// </summary>
        private void EvaluateResult()
        {
            CurrentProgress = 0;
            ProcessRunning = true;
            

            // Ends the SystemUpdating state that FlashFirmware set.
            pndSystem.SetSystemState(FirmwareUpdateModuleEntry, SystemState.TestModus);

            if (CommService.IsAdapterConnected)
            {
                // DeviceVersion is read after the reconnect, so it shows the build id the device
                // now reports.
                _dialogMessageService.ShowInfo(string.Format(Resources.UCFirmwareUpdateViewModel_FlashFirmware_1, DeviceVersion), "Update process");
                ProcessRunning = false;
            }
            else
            {
                _dialogMessageService.ShowInfo(Resources.UCFirmwareUpdateViewModel_FlashFirmware_Something_went_wrong_with_device_connection__Please_reconnect_and_check_the_software_version_, "Update process");
                ProcessRunning = false;
            }
        }

        /// <summary>
        /// An async void command handler whose whole body runs on a worker thread. The reparse and
        /// the dialogs therefore happen off the UI thread.
        /// </summary>
        private async void OnDownloadFirmware()
        {
            await Task.Run(() =>
                    {
                        if (pndSystem.SystemDevice.IsConnectedAny)
                        {
                            // Stays true until the user declines, or until EvaluateResult or
                            // EvaluateError clears it after a flash.
                            ProcessRunning = true;

                            MainViewModel mainViewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<MainViewModel>();

                            UpdateFirmwareData();

                            if (pndSystem.SystemDevice.ConnectionState == DeviceConnectionStateInfo.Connected)
                            {

                                if (FirmwareList.Any())
                                {
                                    var fwItem = FirmwareList.FirstOrDefault(firmware => firmware.FullFirmwareVersion.Contains(FileVersion));
                                }

                                // The confirmation is asked every time in this state, whatever the
                                // versions. Answering yes starts FlashFirmware, which returns
                                // immediately while the flash continues on its own task.
                                if (_dialogMessageService.ShowQuestion(Resources.UCFirmwareUpdateViewModel_OnDownloadFirmware_Firmware_in_device_is_up_to_date__do_you_want_to_update_, Resources.UCFirmwareUpdateViewModel_OnDownloadFirmware_Version_match))
                                {
                                    FlashFirmware();
                                }
                                else
                                {
                                    // When the user declines, the flow ends without marking the
                                    // project as changed.
                                    if (fileVersion.Contains(DeviceVersion))
                                    {
                                        ProcessRunning = false;
                                        return;
                                    }
                                    ProcessRunning = false;
                                    return;
                                }
                            }
                            else if (pndSystem.SystemDevice.ConnectionState == DeviceConnectionStateInfo.ConnectedBootloader)
                            {
                                // Bootloader mode asks the same confirmation, because
                                // DeviceVersion there is only the unknown text.
                                if (_dialogMessageService.ShowQuestion(Resources.UCFirmwareUpdateViewModel_OnDownloadFirmware_Firmware_in_device_is_up_to_date__do_you_want_to_update_, Resources.UCFirmwareUpdateViewModel_OnDownloadFirmware_Version_match))
                                {
                                    FlashFirmware();
                                }
                                else
                                {
                                    if (fileVersion.Contains(DeviceVersion))
                                    {
                                        ProcessRunning = false;
                                        return;
                                    }
                                    ProcessRunning = false;
                                    return;
                                }
                            }
                            // Reached after a flash has been started, so the project is marked
                            // changed while the update is still running.
                            ProjectService.HasChanged = true;
                        }
                        else
                        {
                            _dialogMessageService.ShowError(Resources.UCFirmwareUpdateViewModel_OnDownloadFirmware_Please_connect_the_device_first_, "Download process");
                        }
                    });
        }

        private static bool IsAdministrator()
        {
            // Checks whether the current Windows identity is in the built-in Administrators role.
            // Under UAC, an administrator's non-elevated process returns false.
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
