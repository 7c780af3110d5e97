/*
 * Displays identity and version details of the current system's connected device and checks
 * whether the loaded object dictionary fits that device. It also lists the device's configuration
 * files fetched for its name and firmware, and lets the user load, remove or cloud-fetch an object
 * dictionary. Data comes from the project service's current system. Project-service, comm-service
 * and device events, plus a messenger notification, all go through ReloadValues, which rereads the
 * cached device fields and raises change notifications for the bound properties. The constructor
 * subscribes to those events. Later system switches move the device and system subscriptions
 * through SubscribeToCurrentSystem, so handlers stay attached only to the latest system and
 * device.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.core;
using lanbenia.pnds.model.od;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.files;
using lanbenia.pnds.service.files.objects;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.techbase.filesystem;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;
using lanbenia.wpfbase.utils;
using Serilog;

namespace lanbenia.pnds.viewmodel.modules.version
{
    /// <summary>
    /// Lanbenia.PNDS.ViewModel.VersionViewModel
    /// </summary>
    public class VersionViewModel : ObservableRecipient, IDialogRequestClose
    {
        #region private fields
        private readonly IProjectService _projectService;
        private readonly ICommService _commService;
        private readonly IObjectDictionaryService _odService;
        /// <summary>
        /// Backs OdLoading, which stays true while a cloud object dictionary fetch is running.
        /// </summary>
        private bool _odLoading;
        private ObservableCollection<SpsConfigViewModel> _configFiles = [];
        private readonly IDialogMessage _dialogMessageService;
        /// <summary>
        /// Fetches configuration files for a device name and firmware version;
        /// LoadSpsConfigurations calls its Cancel when no device is connected.
        /// </summary>
        private SpsConfigurationLoader _spsConfigurationLoader;
        /// <summary>
        /// The system and device these handlers are attached to, stored so SubscribeToCurrentSystem
        /// can detach them after the project service has switched to a different system.
        /// </summary>
        private PnDSystem _subscribedSystem;
        private ISystemDevice _subscribedDevice;
        #endregion

        #region public fields

        /// <summary>
        /// Raw loading flag; the public IsSpsFilesLoading getter only reports it while a device is
        /// connected, but NoSpsFilesAvailable reads this field directly.
        /// </summary>
        private bool _IsSpsFilesLoading;
        private byte _versionValidationColor;

        #endregion
        #region props

        /// <summary>
        /// Reads true only when the flag is set and the current device is connected in any mode, so
        /// a disconnect hides the loading state without clearing the flag. The setter also notifies
        /// the two properties derived from it.
        /// </summary>
        public bool IsSpsFilesLoading
        {
            get
            {
                if (_IsSpsFilesLoading && currentSystem?.SystemDevice != null && currentSystem.SystemDevice.IsConnectedAny) return true;
                return false;
            }
            set
            {
                _IsSpsFilesLoading = value;
                OnPropertyChanged(nameof(IsSpsFilesLoading));
                OnPropertyChanged(nameof(NoSpsFilesAvailable));
                OnPropertyChanged(nameof(ListLoadedAndVisible));
            }
        }
        public ObservableCollection<SpsConfigViewModel> SpsConfigurations
        {
            get => _configFiles;
            set
            {
                _configFiles = value;
                OnPropertyChanged(nameof(SpsConfigurations));
            }
        }
        /// <summary>
        /// Reading this getter also raises a change notification for ListLoadedAndVisible, so the
        /// list visibility is re-evaluated whenever the connection state is bound.
        /// </summary>
        public bool DeviceConnected
        {
            get
            {
                OnPropertyChanged(nameof(ListLoadedAndVisible));
                if (currentSystem?.SystemDevice == null) return false;

                return currentSystem.SystemDevice.IsConnectedAny;
            }
        }
        /// <summary>
        /// True only when a device is connected, nothing is loading and at least one configuration
        /// exists, so exactly one of the loading, empty or list views applies for a connected
        /// device.
        /// </summary>
        public bool ListLoadedAndVisible
        {
            get
            {
                if (currentSystem?.SystemDevice != null && currentSystem.SystemDevice.IsConnectedAny &&
                !IsSpsFilesLoading && !NoSpsFilesAvailable) return true;

                return false;
            }
        }
        /// <summary>
        /// True for a connected device whose load has finished with a null or empty list; without a
        /// current system or device it stays false.
        /// </summary>
        public bool NoSpsFilesAvailable
        {
            get
            {
                if (!_IsSpsFilesLoading && (_configFiles == null || _configFiles.Count == 0))
                {
                    if (currentSystem is not null && currentSystem.SystemDevice is not null)
                    {
                        return currentSystem.SystemDevice.IsConnectedAny;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Every device-related property reads through this, so a null project service or no
        /// current system makes them fall back to empty or false values.
        /// </summary>
        private PnDSystem currentSystem => _projectService?.CurrentSystem;

        /// <summary>
        /// Each read of these command properties builds a new RelayCommand around the same handler.
        /// </summary>
        public RelayCommand ChangeOdFileCommand => new(OnChangeOdFileCommand);

        public RelayCommand RemoveOdFileCommand => new(OnRemoveOdFileCommand);

        public RelayCommand LoadOdFromCloudCommand => new(OnLoadOdFromCloudCommand);

        /// <summary>
        /// True only when the whole chain from system to device dictionary exists and the
        /// dictionary is flagged as custom.
        /// </summary>
        public bool IsCustomOdLoaded => currentSystem is not null && currentSystem.SystemDevice is not null && currentSystem.SystemDevice.DeviceDictionary is not null && currentSystem.SystemDevice.DeviceDictionary.IsCustomOD;

        public RelayCommand CopyOdVersionToClipboardCommand => new(OnCopyOdVersionToClipboardCommand);

        /// <summary>
        /// The copy handlers below all skip null or empty text and copy through the Windows Forms
        /// clipboard.
        /// </summary>
        private void OnCopyOdVersionToClipboardCommand()
        {
            if (string.IsNullOrEmpty(ObjectDictionaryVersion))
                return;

            System.Windows.Forms.Clipboard.SetText(ObjectDictionaryVersion);
        }

        public RelayCommand CopySerialNumberToClipboardCommand => new(OnCopySerialNumberToClipboardCommand);

        private void OnCopySerialNumberToClipboardCommand()
        {
            if (string.IsNullOrEmpty(ManufacturerSerialNumber))
                return;

            System.Windows.Forms.Clipboard.SetText(ManufacturerSerialNumber);
        }

        public RelayCommand CopyManufacturerSWVersionToClipboardCommand => new(OnCopyManufacturerSWVersionToClipboardCommand);

        private void OnCopyManufacturerSWVersionToClipboardCommand()
        {
            if (string.IsNullOrEmpty(ManufacturerSWVersion))
                return;

            System.Windows.Forms.Clipboard.SetText(ManufacturerSWVersion);
        }

        public RelayCommand CopyManufacturerHWVersionToClipboardCommand => new(OnCopyManufacturerHWVersionToClipboardCommand);

        private void OnCopyManufacturerHWVersionToClipboardCommand()
        {
            if (string.IsNullOrEmpty(ManufacturerHWVersion))
                return;

            System.Windows.Forms.Clipboard.SetText(ManufacturerHWVersion);
        }

        public RelayCommand CopyManufacturerDeviceNameToClipboardCommand => new(OnCopyManufacturerDeviceNameToClipboardCommand);

        private void OnCopyManufacturerDeviceNameToClipboardCommand()
        {
            if (string.IsNullOrEmpty(ManufacturerDeviceName))
                return;

            System.Windows.Forms.Clipboard.SetText(ManufacturerDeviceName);
        }

        /// <summary>
        /// Colour code set only as a side effect of reading OdCompatibilityText: 0 no device or
        /// error state, 1 common dictionary, 2 mismatch, 3 valid. SetProperty notifies only when
        /// the code changes.
        /// </summary>
        public byte VersionValidatedColor
        {
            get => _versionValidationColor;
            private set => SetProperty(ref _versionValidationColor, value);
        }

        public bool IsOdCompatible => true; // true is set to avoid the orange color, temporarily no compability should be checked as the CheckSubobjects is active again

        /// <summary>
        /// The object dictionary may be changed without a system, or when the system is
        /// Disconnected or in Error. The cloud button below allows only the first two cases.
        /// </summary>
        public bool IsButtonChangeOdAvailable
        {
            get
            {
                return currentSystem == null || (currentSystem is not null && (currentSystem.State == model.enums.SystemState.Disconnected || currentSystem.State == model.enums.SystemState.Error));
            }
        }

        public bool IsEnabledCloudUpdateButton => currentSystem == null || (currentSystem is not null && currentSystem.State == model.enums.SystemState.Disconnected);

        /// <summary>
        /// Checks run in a fixed order and the first failure wins. For example, a custom dictionary
        /// whose supported devices include the device name but whose product code defaults lack the
        /// device's code gives colour 2 and the product-code text, and the software version is
        /// never checked.
        /// </summary>
        public string OdCompatibilityText
        {
            get
            {
                if (currentSystem == null || currentSystem.State == model.enums.SystemState.Error)
                {
                    VersionValidatedColor = 0;

                    return lanbenia.pnds.viewmodel.Properties.Resources.VersionViewModel_OdCompatibilityText_No_device_connected;
                }

                // A dictionary that is not custom is reported as the common one without any
                // matching against the device.
                if (!IsCustomOdLoaded)
                {
                    VersionValidatedColor = 1;
                    return lanbenia.pnds.viewmodel.Properties.Resources.VersionViewModel_OdCompatibilityText_Common_OD;
                }
                if (!DeviceNameMatch())
                {
                    VersionValidatedColor = 2;
                    return lanbenia.pnds.viewmodel.Properties.Resources.VersionViewModel_OdCompatibilityText_Invalid_OD;
                }
                if (!ProductCodeMatch())
                {
                    VersionValidatedColor = 2;
                    return lanbenia.pnds.viewmodel.Properties.Resources.VersionViewModel_OdCompatibilityText_Invalid_OD_Product_code;
                }
                if (!SoftwareVersionMatch())
                {
                    VersionValidatedColor = 2;
                    return lanbenia.pnds.viewmodel.Properties.Resources.VersionViewModel_OdCompatibilityText_Invalid_OD_Software_Version;
                }

                VersionValidatedColor = 3;
                return lanbenia.pnds.viewmodel.Properties.Resources.VersionViewModel_OdCompatibilityText_Valid_OD;
            }


        }

        /// <summary>
        /// Compares the SoftwareVersion cached by ReadDeviceInformation with the dictionary's
        /// default values for the manufacturer software version entry. Those defaults are keyed by
        /// device name.
        /// </summary>
        private bool SoftwareVersionMatch()
        {
            if (!ObjectDictionaryAccessable) return false;

            var defaultValues = currentSystem.SystemDevice.DeviceDictionary.GetDefaultValues(OdAddress.ManufacturerSoftwareVersion_x100A_x00);
            // A single entry with a null or empty key is treated as applying to any device, so its
            // value is checked directly instead of being looked up by DeviceName.
            if (defaultValues.Count == 1 && string.IsNullOrEmpty(defaultValues.First().Key))
                return defaultValues.First().Value.Contains(SoftwareVersion);

            // Otherwise the device's own entry must exist and contain the version; an unknown
            // device name gives false.
            return defaultValues.ContainsKey(DeviceName) && defaultValues[DeviceName].Contains(SoftwareVersion);
        }

        /// <summary>
        /// Same lookup as SoftwareVersionMatch, but against the product code defaults, with the
        /// cached integer ProductCode turned into a string.
        /// </summary>
        private bool ProductCodeMatch()
        {
            if (!ObjectDictionaryAccessable) return false;

            var defaultValues = currentSystem.SystemDevice.DeviceDictionary.GetDefaultValues(OdAddress.ProductCode__x1018_x02);
            if (defaultValues.Count == 1 && string.IsNullOrEmpty(defaultValues.First().Key))
                return defaultValues.First().Value.Contains(ProductCode.ToString());

            return defaultValues.ContainsKey(DeviceName) && defaultValues[DeviceName].Contains(ProductCode.ToString());
        }

        /// <summary>
        /// Guard used by the three match methods so they can dereference the dictionary chain
        /// without null checks.
        /// </summary>
        private bool ObjectDictionaryAccessable => currentSystem?.SystemDevice != null && currentSystem.SystemDevice.DeviceDictionary != null;
        /// <summary>
        /// Linear scan of the dictionary's supported device names for an exact, case-sensitive
        /// match with the cached DeviceName.
        /// </summary>
        private bool DeviceNameMatch()
        {
            if (!ObjectDictionaryAccessable) return false;

            foreach (string deviceName in currentSystem.SystemDevice.DeviceDictionary.GetSupportedDevices())
                if (deviceName == DeviceName) return true;

            return false;
        }

        public bool IsConnected => currentSystem?.SystemDevice != null && currentSystem.SystemDevice.IsConnectedAny;

        public string ManufacturerDeviceName

        {
            get
            {
                if (IsConnected)
                {

                    // Formats the device name together with ManufacturerCode, which is the
                    // device's product code as text.
                    return string.Format(lanbenia.pnds.viewmodel.Properties.Resources.VersionViewModel_ManufacturerDeviceName__0_____1_, currentSystem.SystemDevice.DeviceName, ManufacturerCode);
                }

                return string.Empty;
            }
        }

        public string ManufacturerHWVersion
        {
            get
            {
                if (!IsConnected || !currentSystem.SystemDevice.IsConnectedAny) return string.Empty;

                return currentSystem.SystemDevice.HardwareVersion;
            }
        }

        public string ManufacturerSWVersion
        {
            get
            {
                // The firmware build id is shown only in the Connected state. A device connected
                // in another mode, such as bootloader, gives an empty string here, and so does the
                // firmware version used for the cloud lookups.
                if (!IsConnected || currentSystem.SystemDevice.ConnectionState != Nlc.DeviceConnectionStateInfo.Connected) return string.Empty;

                return currentSystem.SystemDevice.FirmwareBuildId;
            }
        }

        public string ManufacturerSerialNumber
        {
            get
            {
                // Any exception from reading the serial number is swallowed and shown as an empty
                // string.
                try
                {
                    return IsConnected && currentSystem.SystemDevice.ConnectionState == Nlc.DeviceConnectionStateInfo.Connected ? currentSystem.SystemDevice.SerialNumber : string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public string ManufacturerCode
        {
            get
            {
                if (!IsConnected) return string.Empty;
                return currentSystem.SystemDevice.ProductCode.ToString();
            }
        }

        /// <summary>
        /// Combines the dictionary's supported product codes and software versions, or uses
        /// whichever one is non-empty. It then puts each semicolon-separated part on its own line.
        /// </summary>
        public string ObjectDictionaryVersion
        {
            get
            {
                string productCodesString = string.Empty;

                if (currentSystem?.SystemDevice is not null && currentSystem.SystemDevice.DeviceDictionary is not null)
                {
                    var productCodes = currentSystem?.SystemDevice?.DeviceDictionary?.GetSupportedProductCodesAsString();
                    var softwareVersions = currentSystem?.SystemDevice?.DeviceDictionary?.GetSupportedSoftwareVersionsAsString();

                    if (!string.IsNullOrEmpty(productCodes) && !string.IsNullOrEmpty(softwareVersions))
                        productCodesString = string.Format(lanbenia.pnds.viewmodel.Properties.Resources.VersionViewModel_ObjectDictionaryVersion__0____1_, productCodes, softwareVersions);
                    else if (!string.IsNullOrEmpty(productCodes) && string.IsNullOrEmpty(softwareVersions))
                        productCodesString = productCodes;
                    else if (string.IsNullOrEmpty(productCodes) && !string.IsNullOrEmpty(softwareVersions))
                        productCodesString = softwareVersions;
                    else
                        productCodesString = string.Empty;
                }
                // Example: a combined string of "A; B" becomes "A" and "B" on separate
                // CRLF-separated lines. With no dictionary the empty string splits into one empty
                // part and the result is empty.
                return string.Join("\r\n", productCodesString.Split(";").Select(s => s.Trim()));
            }
        }

        #endregion

        #region ctor.

        /// <summary>
        /// The order matters: the loader must exist before LoadSpsConfigurations, which may call
        /// its Cancel, and ReadDeviceInformation fills the cached fields that the match methods
        /// read.
        /// </summary>
        public VersionViewModel(ICommService commService, IProjectService projectService, IObjectDictionaryService odService)
        {
            // Activates the ObservableRecipient so its messenger-related activation takes effect.
            IsActive = true;

            // With either service missing the constructor stops here. The services, loader and
            // dialog fields then stay unset, and the properties fall back to their no-system
            // values.
            if (commService is null || projectService is null)
                return;

            // bind to adapter service
            _commService = commService;
            // Unsubscribing before subscribing keeps the handler from being attached twice to the
            // same service.
            _commService.PropertyChanged -= OnCommServicePropertyChanged;
            _commService.PropertyChanged += OnCommServicePropertyChanged;

            // bind to project service
            _projectService = projectService;
            _projectService.PropertyChanged -= OnProjectServicePropertyChanged;
            _projectService.PropertyChanged += OnProjectServicePropertyChanged;
            SubscribeToCurrentSystem();
            // Every NotificationMessage reaches this recipient; RefreshVersionTabInfoMessage
            // filters on the notification text.
            WeakReferenceMessenger.Default.Register<NotificationMessage>(this,
                (recipient, message) =>
                {
                    RefreshVersionTabInfoMessage(message);
                });

            _odService = odService;
            _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();


            // The loader and the dialog service are resolved from the application-wide container
            // rather than injected.
            _spsConfigurationLoader = new SpsConfigurationLoader(IocHandler.Instance.ServiceProvider.GetRequiredService<ICloudAssetService>());
            LoadSpsConfigurations();

            // first time load
            ReadDeviceInformation();
        }

        #endregion
        #region events

        /// <summary>
        /// retreive if a close request was requested 
        /// </summary>
        public event EventHandler<DialogCloseRequestEventArgs> CloseRequested;

        #endregion

        #region private functions

        /// <summary>
        /// Reacts to a change of the current system or of its connected flag. Nothing happens
        /// unless the current system has a device.
        /// </summary>
        private void OnProjectServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var isSystemChanged = e.PropertyName == nameof(_projectService.CurrentSystem);
            // Despite its name this only says that the current system has a device; it is not
            // compared with the previous one.
            var isDeviceReplaced = _projectService.CurrentSystem?.SystemDevice != null;
            var isConnectionChanged = isSystemChanged || e.PropertyName == nameof(_projectService.IsCurrentSystemConnected);

            if (isDeviceReplaced && isConnectionChanged)
            {
                SubscribeToCurrentSystem();
                ReloadValues();

                // Configuration files depend on the device identity, so they are reloaded only
                // when the whole system changes, not when only its connected flag changes.
                if (isSystemChanged)
                {
                    LoadSpsConfigurations();
                }
            }
        }

        /// <summary>
        /// Detaches from the previously stored system and device before attaching to the current
        /// ones, so at most one of each raises events into this view model.
        /// </summary>
        private void SubscribeToCurrentSystem()
        {
            if (_subscribedDevice != null)
            {
                _subscribedDevice.ConnectionStateChanged -= SystemDevice_ConnectionStateChanged;
            }

            if (_subscribedSystem != null)
            {
                _subscribedSystem.PropertyChanged -= OnCurrentSystemPropertyChanged;
            }

            _subscribedSystem = currentSystem;
            _subscribedDevice = currentSystem?.SystemDevice;

            if (_subscribedDevice != null)
            {
                _subscribedDevice.ConnectionStateChanged += SystemDevice_ConnectionStateChanged;
            }

            if (_subscribedSystem != null)
            {
                _subscribedSystem.PropertyChanged += OnCurrentSystemPropertyChanged;
            }
        }

        /// <summary>
        /// A connection change can alter every device value, so the cached identity, the
        /// configuration list and all bound values are refreshed in turn.
        /// </summary>
        private void SystemDevice_ConnectionStateChanged(object sender, SystemConnectionChangedEventArgs e)
        {
            ReadDeviceInformation();
            LoadSpsConfigurations();
            ReloadValues();
        }

        /// <summary>
        /// Fills the DeviceName, ProductCode and SoftwareVersion cache used by the match methods.
        /// In firmware mode all three come from the device; in bootloader mode only the name does.
        /// </summary>
        private void ReadDeviceInformation()
        {
            if (currentSystem?.SystemDevice is not null)
            {
                if (currentSystem.SystemDevice.IsConnectedFirmware)
                {
                    DeviceName = currentSystem.SystemDevice.DeviceName;
                    ProductCode = (int)currentSystem.SystemDevice.ProductCode; // might be limited by capacity of int
                    SoftwareVersion = currentSystem.SystemDevice.FirmwareBuildId;
                }
                else if (currentSystem.SystemDevice.IsConnectedBootloader)
                {
                    DeviceName = currentSystem.SystemDevice.DeviceName;
                    ProductCode = 0;
                    SoftwareVersion = string.Empty;
                }
            }
            else
            {
                // Only a missing device clears the cache. A device that is present but connected
                // in neither firmware nor bootloader mode leaves the previous values in place.
                DeviceName = string.Empty;
                ProductCode = 0;
                SoftwareVersion = string.Empty;
            }
        }
        #region Sps files functions

        /// <summary>
        /// Starts a configuration list refresh: it sets the loading flag, empties the list and
        /// notifies the connection property, which in turn notifies list visibility, so the UI
        /// shows the loading state at once.
        /// </summary>
        private void LoadSpsConfigurations()
        {
            IsSpsFilesLoading = true;

            SpsConfigurations = [];

            OnPropertyChanged(nameof(DeviceConnected));

            var device = currentSystem?.SystemDevice;
            // Without a connected device any running load is cancelled and the loading flag is
            // cleared, which leaves the empty list and no loading indicator.
            if (device is null || !device.IsConnectedAny)
            {
                _spsConfigurationLoader.Cancel();
                IsSpsFilesLoading = false;
                return;
            }
            var deviceName = device.DeviceName;
            // Strips the firmware prefix, so a build id of "FIR-v1.2.3" becomes "1.2.3"; an empty
            // build id stays empty.
            var firmwareVersion = ManufacturerSWVersion.Replace("FIR-v", "");

            // Kick off background load and return immediately
            LoadSpsConfigurationsAsync(deviceName, firmwareVersion);

        }

        /// <summary>
        /// Called without awaiting, so it runs on after LoadSpsConfigurations returns. Its failures
        /// are caught and logged here and do not reach the caller.
        /// </summary>
        private async Task LoadSpsConfigurationsAsync(string deviceName, string firmwareVersion)
        {

            try
            {
                var files = await _spsConfigurationLoader.LoadAsync(deviceName, firmwareVersion)
                                                        .ConfigureAwait(false);
                // ConfigureAwait(false) lets the continuation run off the UI thread, so collection
                // and flag updates must go through the WPF dispatcher below.
                if (files == null) return;

                // Marshal only the UI update back to the UI thread.

                WpfApplicationInvoker.Invoke(() =>
                {
                    // Replaces the whole collection, not its items, so the SpsConfigurations
                    // change notification rebinds the list.
                    SpsConfigurations = new ObservableCollection<SpsConfigViewModel>(
                     files.Select(s => new SpsConfigViewModel(s))
                     );
                    IsSpsFilesLoading = false;
                });
            }
            catch (Exception ex)
            {
                // Logs the failure and clears the loading flag on the UI thread, so the empty-list
                // state can appear.
                Log.Error(ex, "Error loading PLC configurations of {DeviceName}", deviceName);
                WpfApplicationInvoker.Invoke(() => IsSpsFilesLoading = false);
            }
        }

        #endregion
        /// <summary>
        /// Only a State change matters here, because the change-OD availability and custom-OD flag
        /// depend on it.
        /// </summary>
        private void OnCurrentSystemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PnDSystem.State))
            {
                OnPropertyChanged(nameof(IsButtonChangeOdAvailable));
                OnPropertyChanged(nameof(IsCustomOdLoaded));
            }
        }

        /// <summary>
        /// An adapter connect or disconnect refreshes all displayed values without reloading
        /// configuration files.
        /// </summary>
        private void OnCommServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_commService.IsAdapterConnected))
            {
                ReloadValues();
            }
        }
        /// <summary>
        /// Rereads the cached identity first so the match methods see current data. It then
        /// notifies every displayed property, and bindings that reread OdCompatibilityText update
        /// the colour code as a side effect.
        /// </summary>
        private void ReloadValues()
        {
            ReadDeviceInformation();
            OnPropertyChanged(nameof(ManufacturerDeviceName));
            OnPropertyChanged(nameof(ManufacturerHWVersion));
            OnPropertyChanged(nameof(ManufacturerSWVersion));
            OnPropertyChanged(nameof(ManufacturerSerialNumber));
            OnPropertyChanged(nameof(ManufacturerCode));
            OnPropertyChanged(nameof(ObjectDictionaryVersion));
            // The colour code sent in the status message is whatever the last OdCompatibilityText
            // read produced, because nothing else sets it.
            OnPropertyChanged(nameof(VersionValidatedColor));
            OnPropertyChanged(nameof(IsOdCompatible));
            OnPropertyChanged(nameof(OdCompatibilityText));
            OnPropertyChanged(nameof(IsCustomOdLoaded));
            // needed for the statusbar
            OnPropertyChanged(nameof(IsButtonChangeOdAvailable));
            // needed for the statusbar
            WeakReferenceMessenger.Default.Send(new NotificationMessage<OdXmlStatusMessage>(new OdXmlStatusMessage(VersionValidatedColor), nameof(VersionValidatedColor)));
        }
        /// <summary>
        /// Starts in the user's Documents folder unless a remembered dictionary folder is stored
        /// and still exists.
        /// </summary>
        private void OnChangeOdFileCommand()
        {
            using var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = lanbenia.pnds.viewmodel.Properties.Resources.VersionViewModel_OnChangeOdFileCommand_Object_dicitionary_file___xml,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };
            var recent = IocHandler.Instance.ServiceProvider.GetRequiredService<RecentProjectsManagementService>();
            var lastdir = recent.OdXmlPath;
            if (!string.IsNullOrEmpty(lastdir) && Directory.Exists(lastdir))
                openFileDialog.InitialDirectory = lastdir;

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The mismatch flag is cleared before loading; LoadRawObjectDictionary sets it
                // back to true only if parsing succeeds.
                if (currentSystem is null) return;
                currentSystem.IsDeviceMatchOD = false;
                var sXml = File.ReadAllText(openFileDialog.FileName);
                LoadRawObjectDictionary(sXml, openFileDialog.FileName);
                // The dictionary file is updated even when loading failed. The chosen folder is
                // remembered for the next dialog either way.
                _odService.UpdateOdXml(_projectService.CurrentSystem);
                // save path after loading
                var localdir = Path.GetDirectoryName(openFileDialog.FileName);
                recent.OdXmlPath = localdir;
            }


        }
        /// <summary>
        /// Parses the XML through the dictionary service first. A parse exception shows an error
        /// and returns before the system, device or project change flag are touched.
        /// </summary>
        private void LoadRawObjectDictionary(string fileContent, string filetitle)
        {
            try
            {
                _odService.ReadRaw(fileContent, _projectService.CurrentSystem);
            }
            catch (Exception ex)
            {
                _dialogMessageService.ShowError(ex.Message, "Error loading OD.xml");
                return;
            }
            // After a successful parse the content is applied to the device and to the system,
            // with the file name used as the system's dictionary name. The data entries are then
            // rechecked against the new device dictionary.
            currentSystem.IsDeviceMatchOD = true;

            currentSystem.SystemDevice.SetObjectDictionary(fileContent, true);
            // needed to set the ODName of PnDs
            currentSystem.SetObjectDicitionary(fileContent, System.IO.Path.GetFileName(filetitle));
            // needed to check if dataentries exist in objectdictionary
            currentSystem.DataEntriesToODCheck(currentSystem.SystemDevice.DeviceDictionary);
            // Marks the project as modified so the new dictionary association is saved.
            _projectService.HasChanged = true;

            ReloadValues();

        }
        /// <summary>
        /// Clears the dictionary on the device and the system name, rechecks data entries against
        /// the resulting device dictionary, marks the project modified and refreshes the display.
        /// Only then is the dictionary file updated.
        /// </summary>
        private void OnRemoveOdFileCommand()
        {
            currentSystem.SystemDevice.SetObjectDictionary(null, false);
            // needed to reset the ODName of PnDs
            currentSystem.SetObjectDicitionary(string.Empty, string.Empty);


            // needed to check if dataentries exist in objectdictionary
            currentSystem.DataEntriesToODCheck(currentSystem.SystemDevice.DeviceDictionary);
            _projectService.HasChanged = true;

            ReloadValues();
            _odService.UpdateOdXml(_projectService.CurrentSystem);
        }

        /// <summary>
        /// Fetches the dictionary matching the device name and stripped firmware version from the
        /// cloud asset service. It loads it like a chosen file named "OD_" plus the device name
        /// plus ".xml".
        /// </summary>
        private void OnLoadOdFromCloudCommand()
        {

            // The async lambda runs on a thread-pool thread and the returned task is discarded, so
            // the command returns at once.
            _ = Task.Factory.StartNew(async () =>
            {
                var assetLoader = IocHandler.Instance.ServiceProvider.GetRequiredService<ICloudAssetService>();
                if (currentSystem.SystemDevice.IsConnectedAny)
                {
                    try
                    {
                        OdLoading = true;
                        // The firmware version is derived the same way as for configuration
                        // loading, so outside the Connected state it is empty.
                        var assetInfo = await assetLoader.LoadAsset(currentSystem.SystemDevice.DeviceName, ManufacturerSWVersion.Replace("FIR-v", ""));
                        if (assetInfo?.ObjectDictionary is not null)
                        {
                            // reset od and save from cloud
                            var od = XmlFunctions.SaveToString(assetInfo.ObjectDictionary);
                            LoadRawObjectDictionary(od, "OD_" + currentSystem.SystemDevice.DeviceName + ".xml");
                            // The fetched XML is written to the common dictionary path only when
                            // updating the dictionary file reports success.
                            if (_odService.UpdateOdXml(_projectService.CurrentSystem))
                            {
                                await File.WriteAllTextAsync(AppConfig.Paths.CommonOdFilePath, od);
                            }
                        }
                        else
                        {
                            // Inform the user that the object dictionary could not be found in the cloud
                            _dialogMessageService.ShowError(string.Format(Properties.Resources.ucVersion_NoODFound, currentSystem.SystemDevice.DeviceName), Properties.Resources.CloudLoad);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error loading OD from cloud");
                    }
                    finally
                    {
                        // Cleared in finally so the loading indicator ends on success, on a
                        // missing asset and on failure.
                        OdLoading = false;
                    }
                }
                else
                {
                    _dialogMessageService.ShowError(Properties.Resources.ucVersion_NotConnected, Properties.Resources.CloudLoad);
                }
            });
        }


        /// <summary>
        /// The setter notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public bool OdLoading
        {
            get => _odLoading;
            set
            {
                _odLoading = value;
                OnPropertyChanged(nameof(OdLoading));
            }
        }

        #endregion
        /// <summary>
        /// Identity cache written only by ReadDeviceInformation and compared against the object
        /// dictionary by the match methods.
        /// </summary>
        private string DeviceName;
        private int ProductCode = 0;
        private string SoftwareVersion;

        /// <summary>
        /// receiving messenger message.
        /// </summary>
        /// <param name="notificationMessage">
        /// type of galasoft NotificationMessage
        /// </param>
        private void RefreshVersionTabInfoMessage(NotificationMessage notificationMessage)
        {
            // Only this exact notification text triggers a refresh. The refresh also renotifies
            // the cloud button, which ReloadValues does not cover.
            if (notificationMessage.Notification == "RefreshVersionTabInfoMessage")
            {
                ReloadValues();

                OnPropertyChanged(nameof(IsEnabledCloudUpdateButton));
            }
        }
    }
}
