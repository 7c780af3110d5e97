/*
 * Backs the bus settings panel: it lets the user choose the bus type, adapter, baud rate and
 * parity, scan for adapters and devices, link project systems to scanned devices, configure
 * Profinet devices and run a local DHCP server for network adapters. The project service holds the
 * persisted settings and the comm service holds the adapter, the scan state and the scanned
 * devices. The view model mostly mirrors them, turning their change events into its own property
 * notifications. The constructor subscribes to every service event, so Dispose must be called to
 * detach these handlers before the instance is dropped. The DHCP handlers are attached only while
 * the server is started from this view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.service.project;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.project.comm;
using lanbenia.pnds.service.project.dhcp;
using lanbenia.pnds.service.project.messages;
using lanbenia.pnds.service.ui;
using lanbenia.services.nanolib.enums;
using lanbenia.services.nanolib.service.iface;
using lanbenia.services.nanolib.service.impl;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.pnds.service;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.viewmodel.application.visibility;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;
using lanbenia.techbase.translation;
using lanbenia.techbase.validation;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.moduleentries;

namespace lanbenia.pnds.viewmodel.parameters.connection
{
    public sealed class ProjectBusSettingsViewModel : ObservableRecipient, IRecipient<ProjectServiceMessage>, IDisposable
    {
        private readonly IDhcpServerService _DHCPServerService;
        private readonly IDialogMessage     _dialogMessageService;
        private readonly IOscilloscopeService _oscilloscopeService;
        /// <summary>
        /// Decides from the comm service state which bus controls may be edited, using the strategy
        /// set in the constructor. Every Is*Enabled value and both scan checks are read through it.
        /// </summary>
        private readonly BusSettingsEditabilityContext _busSettingsEditabilityContext;
       
        private bool   _isProfineDevicesBoxVisible;
        private bool _isBusTypeEnabled;
        private bool _isAdaptersEnabled;
        private bool _isBaudRateEnabled;
        private bool _isSystemLinksEnabled;
        private bool _isScanButonEnabled;
        /// <summary>
        /// Holds the enum values of the current bus type's baud rate enum, in the same order as
        /// SupportedBaudRates, so that a list position from the UI maps to one enum value.
        /// </summary>
        private Array _enumValues;
        /// <summary>
        /// True only while ProjectServicePropertyChanged rebuilds the baud rate lists. During that
        /// window SelectedBaudrate reads 0 and ignores writes, so a binding cannot push an index
        /// that belongs to the old list.
        /// </summary>
        private bool _updatingSupportedBaudRates;


        /// <summary>
        /// Set only for the duration of the synchronous adapter scan in OnScanBusCommand, so that
        /// adapter list changes during the scan are not written back to the comm service through
        /// AdapterEntry.
        /// </summary>
        private bool _scanningAdapters;
        
        private ObservableCollection<SystemToDeviceLink> _devices = new ObservableCollection<SystemToDeviceLink>();

        private ObservableCollection<ProfinetDevice> _profinetDevices = new ObservableCollection<ProfinetDevice>();
        private ProfinetDevice                       _selectedProfinetDevice;
        private string                               _profinetDeviceName;
        private string                               _profinetDeviceIpAddress;
        private string                               _profinetDeviceNetworkMask;
        private string                               _profinetDeviceGateway;
        private bool _isCanBusGroupBoxVisible = true;
        /// <summary>
        /// Starts collapsed. It becomes visible only when a scan finishes with no devices, and is
        /// collapsed again when a scan starts or the adapter connection changes.
        /// </summary>
        private Visibility                                  _isNoDevisesFound = Visibility.Collapsed;

        // DHCP Server ------------------

        private bool   _isAllowedDhcpConfig;
        private string _dhcpServerIpAddress;
        private string _dhcpSubnetMask;
        private string _dhcpFirstIp;
        private string _dhcpLastIp;
        private bool   _isListeningToDHCP;
        /// <summary>
        /// Grows by one line per DHCP packet report. It is emptied each time the server is started
        /// from here.
        /// </summary>
        private string _dhcpServerConsoleText = string.Empty;

        #region LifeTime

        public ProjectBusSettingsViewModel(IPnDService pndService, UIControlService uiControlService, IOscilloscopeService oscilloscopeService)
        {
            // Runs before any service is stored. At this point only the empty Devices collection
            // exists, so the call detaches nothing.
            Dispose();
            // Activating the recipient registers it with the messenger, so Receive starts getting
            // ProjectServiceMessage instances from this point on.
            IsActive = true;
            _oscilloscopeService = oscilloscopeService;
            _DHCPServerService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDhcpServerService>();
            _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
            PnDService = pndService;
            CommService    = pndService.CommService;
            ProjectService = pndService.ProjectService;
            AdapterEntry   = CommService.Adapter;
            // The collection is a snapshot of the project's links. Property handlers are attached
            // to its items only later, by RefreshLinks.
            Devices        = new ObservableCollection<SystemToDeviceLink>(ProjectService.SystemToDeviceLinks.ToList());

            ProjectService.PropertyChanged += ProjectServicePropertyChanged;
            CommService.PropertyChanged                 += CommServicePropertyChanged;
            CommService.ScanBusProgressUpdated          += OnScanningProgress;
            CommService.ScanFinished                    += OnScanFinished;
            CommService.ScanStarted                     += OnScanStarted;
            CommService.ScanBusProgressUpdated          += OnScanningProgress;
            CommService.ScannedDevices.CollectionChanged += OnScannedDeviceChanged;
            CommService.SystemDeviceConnectionStateUpdated += CommServiceSystemDeviceConnectionStateUpdated;
            // The handler is removed before it is added, so it stays attached at most once.
            PnDService.PropertyChanged                     -= ProjectCommServicePropertyChanged;
            PnDService.PropertyChanged                     += ProjectCommServicePropertyChanged;

            _busSettingsEditabilityContext = new BusSettingsEditabilityContext(CommService);
            _busSettingsEditabilityContext.SetEditabilityStrategy(new StandardBusSettingsEditabilityStrategy());


            UiControlService = uiControlService;
            UiControlService.PropertyChanged -= SetEnableDisableControlsState;
            UiControlService.PropertyChanged += SetEnableDisableControlsState;

            // The initial enabled states come from the same checks that
            // SetEnableDisableControlsState repeats on every UI control change.
            IsBusTypeEnabled = _busSettingsEditabilityContext.CheckBusTypeEditability();
            IsAdaptersEnabled = _busSettingsEditabilityContext.CheckAdaptersEditability();
            IsBaudRateEnabled = _busSettingsEditabilityContext.CheckBaudRateEditability();
            IsSystemLinksEnabled = _busSettingsEditabilityContext.CheckSystemLinksEditability();

            // Must run before RestoreProjectBusSettings, because SelectedBaudrate reads
            // SupportedBaudRates and _enumValues, which are null until this call fills them.
            UpdateSupportedBaudRates();

            ScanProgress = 0;
            SupportedParities = Enum.GetValues(typeof(ModbusRtuParity))
                .Cast<ModbusRtuParity>()
                .Select(x => x.ToString())
                .ToList();

            // Applies the bus type, adapter, baud rate and parity stored in the open project, if
            // any, through the public setters, so each setter's side effects run as well.
            RestoreProjectBusSettings();
            // The oscilloscope service is optional. When present, its start and stop events
            // re-evaluate both the connect and scan buttons, since those depend on whether the
            // adapter may be connected or disconnected.
            if (_oscilloscopeService != null)
            {
                _oscilloscopeService.OscilloscopeStarted += OscilloscopeService_StateChanged;
                _oscilloscopeService.OscilloscopeStopped += OscilloscopeService_StateChanged;
            }
        }
        /// <summary>
        /// Detaches each handler the constructor attached, plus the link handlers added by
        /// RefreshLinks on the current Devices items. Every service is checked for null, so a
        /// partly built instance can be disposed.
        /// </summary>
        public void Dispose()
        {
            if (Devices != null)
            {
                foreach (var device in Devices)
                {
                    device.PropertyChanged -= SystemToDeviceLinkPropertyChanged;
                }
            }
            
                
            if (ProjectService != null)
            {
                ProjectService.PropertyChanged -= ProjectServicePropertyChanged;
            }

            if (CommService != null)
            {
                CommService.PropertyChanged                 -= CommServicePropertyChanged;
                CommService.ScanBusProgressUpdated          -= OnScanningProgress;
                CommService.ScanFinished                    -= OnScanFinished;
                CommService.ScanStarted                     -= OnScanStarted;
                CommService.ScanBusProgressUpdated          -= OnScanningProgress;
                CommService.ScannedDevices.CollectionChanged -= OnScannedDeviceChanged;
                CommService.SystemDeviceConnectionStateUpdated -= CommServiceSystemDeviceConnectionStateUpdated;
            }
            if (PnDService != null)
            {
                PnDService.PropertyChanged -= ProjectCommServicePropertyChanged;
            }

            if (UiControlService != null)
                UiControlService.PropertyChanged -= SetEnableDisableControlsState;
            if (_oscilloscopeService != null)
            {
                _oscilloscopeService.OscilloscopeStarted -= OscilloscopeService_StateChanged;
                _oscilloscopeService.OscilloscopeStopped -= OscilloscopeService_StateChanged;
            }
        }
        /// <summary>
        /// Only raises notifications. The bound getters re-query
        /// ProjectService.CanConnectOrDisconnectAdapter, whose answer can change while the
        /// oscilloscope runs.
        /// </summary>
        private void OscilloscopeService_StateChanged()
        {
            OnPropertyChanged(nameof(IsConnectButtonEnabled));
            OnPropertyChanged(nameof(IsScanButonEnabled));
        }
        #endregion

        #region Bus Commands
        
        private void ProjectCommServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IPnDService.IsConnected))
            {
                OnPropertyChanged(nameof(ProjectBusSettingsViewModel.IsAdapterConnected));
            }
        }
        /// <summary>
        /// Finds the links whose linked system owns the device that raised the event, by comparing
        /// references, and copies the new connection state onto them. Links without a linked system
        /// compare against null and match only a null sender.
        /// </summary>
        private void CommServiceSystemDeviceConnectionStateUpdated(object sender, SystemConnectionState systemConnectionState)
        {
            foreach (var link in Devices)
            {
                // The sender is cast to ISystemDevice, so a sender of any other type becomes null.
                if (sender as ISystemDevice == link.LinkedSystem?.SystemDevice)
                {
                    link.ConnectionState = systemConnectionState;
                }
            }
        }
        /// <summary>
        /// Each command property builds a new RelayCommand on every read, bound to one of the
        /// handlers below.
        /// </summary>
        public RelayCommand ScanBusCommand => new RelayCommand(OnScanBusCommand);
        public RelayCommand ScanDevicesCommand => new RelayCommand(OnScanDevicesCommand);
        public RelayCommand<object> SystemConnectCommand => new RelayCommand<object>(OnSystemConnectCommand);
        public RelayCommand ProjectConnectCommand => new RelayCommand(OnProjectConnectCommand);
        public RelayCommand ProfinetResetToFactory => new RelayCommand(OnProfinetResetToFactory);
        public RelayCommand ProfinetDeviceBlink => new RelayCommand(OnProfinetDeviceBlink);
        public RelayCommand ProfinetDeviceSaveProperties => new RelayCommand(OnProfinetDeviceSaveProperties);
        public Visibility IsNoDevisesFound
        {
            get => _isNoDevisesFound;
            set
            {
                _isNoDevisesFound = value;
                OnPropertyChanged(nameof(IsNoDevisesFound));
            }
        }


        /// <summary>
        /// Returns null while the adapters are being scanned, so bindings see no selection until
        /// the scan ends and the adapter is reassigned.
        /// </summary>
        public IBusAdapter AdapterEntry
        {
            // We disable the UI relaying to the service while we scan the bus to avoid side effects
            get => _scanningAdapters ? null : CommService.Adapter;
            // Selecting a network adapter that supports DHCP stops any running DHCP server and
            // reloads the server address, mask and pool from the adapter's interface, because the
            // old values belong to the previous adapter.
            set
            {
                if (!_scanningAdapters)
                {
                    CommService.SelectAdapter(value);
                }
                if (IsSupportedDhcpConfig)
                {
                    _DHCPServerService.StopDHCPServer();
                    OnLoadAdapterSettings();
                }
                // The notification is raised even when the scan flag blocked the write, so the
                // view rereads the comm service's actual adapter.
                OnPropertyChanged(nameof(AdapterEntry));
            }
        }



        public bool IsModbusRtuSelected
        {
            get { return ProjectService.BusType == BusType.MODBUS_RTU; }
        }
        public bool IsBusTypeEnabled { get { return _isBusTypeEnabled; } set { _isBusTypeEnabled = value; OnPropertyChanged(nameof(IsBusTypeEnabled)); } }
        public bool IsBaudRateRequired
        {
            get { return ProjectService.BusType == BusType.CAN_BUS || ProjectService.BusType == BusType.MODBUS_RTU; }
        }

        public bool IsAdaptersEnabled { get { return _isAdaptersEnabled; } set { _isAdaptersEnabled = value; OnPropertyChanged(nameof(IsAdaptersEnabled)); } }
        public bool IsAdapterConnected { get { return PnDService.IsConnected; } }
        public bool IsBaudRateEnabled { get { return _isBaudRateEnabled; } set { _isBaudRateEnabled = value; OnPropertyChanged(nameof(IsBaudRateEnabled)); } }
        public bool IsSystemLinksEnabled { get { return _isSystemLinksEnabled; } set { _isSystemLinksEnabled = value; OnPropertyChanged(nameof(IsSystemLinksEnabled)); } }

        /// <summary>
        /// Delegates to the project service on each read. Callers raise a notification for this
        /// property whenever a state that might change the answer has moved.
        /// </summary>
        public bool IsConnectButtonEnabled { get { return ProjectService.CanConnectOrDisconnectAdapter(); } }

        public bool IsScanButonEnabled
        {
            // All three conditions must hold: the flag set from system update states, the scan
            // devices editability check and the project service's connect check. Setting the flag
            // alone does not enable the button.
            get { return _isScanButonEnabled && CanScanDevicesCommand() && ProjectService.CanConnectOrDisconnectAdapter(); }
            set { SetProperty(ref _isScanButonEnabled, value, nameof(IsScanButonEnabled)); }
        }
        

        /// <summary>
        /// Exposed as a string for the combo box. The setter parses it back with Enum.Parse, so a
        /// text that is no ModbusRtuParity member throws.
        /// </summary>
        public string ModbusRtuParity
        {
            get
            {
                return ProjectService.ModbusRtuParity.ToString();
            }
            set
            {
                ProjectService.ModbusRtuParity = (ModbusRtuParity)Enum.Parse(typeof(ModbusRtuParity), value);
            }
        }

        /// <summary>
        /// Works with list positions rather than rates. The getter finds the current rate's display
        /// text in SupportedBaudRates, and the setter turns a position into an enum through
        /// _enumValues. For example, position 2 selects the third member of the current baud rate
        /// enum. Bus types other than CAN and Modbus RTU read as -1, and writes to them are
        /// ignored.
        /// </summary>
        public int SelectedBaudrate
        {
            get
            {
                if (_updatingSupportedBaudRates)
                {
                    return 0;
                }
                if (ProjectService.BusType == BusType.CAN_BUS)
                {
                    // IndexOf returns -1 when the stored rate's text is not in the list, which a
                    // selector treats as no selection.
                    return SupportedBaudRates.IndexOf(ProjectService.CanBusBaudrate.GetAsString());
                }
                else if (ProjectService.BusType == BusType.MODBUS_RTU)
                {
                    return SupportedBaudRates.IndexOf(ProjectService.ModbusRtuBaudrate.GetAsString());
                }
                else
                {
                    return -1;
                }
            }
            set
            {
                if (_updatingSupportedBaudRates)
                {
                    return;
                }
                if (ProjectService.BusType == BusType.CAN_BUS)
                {
                    ProjectService.CanBusBaudrate = (CanBusBaudrate)_enumValues.GetValue(value);
                }
                else if (ProjectService.BusType == BusType.MODBUS_RTU)
                {
                    ProjectService.ModbusRtuBaudrate = (ModbusRtuBaudrate)_enumValues.GetValue(value);
                }
            }
        }

        /// <summary>
        /// Text is looked up through the translation source each time it is read, so it follows the
        /// current language and the connection state.
        /// </summary>
        public string ConnectButtonText => CommService.IsAdapterConnected
                                               ? TranslationSource.Instance[
                                                   "ProjectBusSettingsViewModel_ConnectButtonText_Disconnect_adapter"]
                                               : TranslationSource.Instance[
                                                   "ProjectBusSettingsViewModel_ConnectButtonText_Connect_to_adapter"];
        public List<string> SupportedBaudRates { get; private set; }
        public List<string> SupportedParities { get; private set; }
        public UIControlService UiControlService { get; set; }
        public ObservableCollection<SystemToDeviceLink> Devices
        {
            get { return _devices; }
            set
            {
                _devices = value;
                OnPropertyChanged(nameof(Devices));
            }
        }
        // Profinet Devices -------------------------------
        public ObservableCollection<ProfinetDevice> ProfinetDevices
        {
            get { return _profinetDevices; }
            set
            {
                _profinetDevices = value;
                OnPropertyChanged(nameof(ProfinetDevices));
            }
        }
        /// <summary>
        /// Selecting a device copies its name and addresses into the editable fields. Clearing the
        /// selection leaves the last values in those fields.
        /// </summary>
        public ProfinetDevice SelectedProfinetDevice
        {
            get { return _selectedProfinetDevice; }
            set
            {
                _selectedProfinetDevice = value;
                OnPropertyChanged(nameof(SelectedProfinetDevice));
                OnPropertyChanged(nameof(HaveSelectedProfinetDevice));
                OnPropertyChanged(nameof(ProfinetDeviceSaveEnabled));
                if (_selectedProfinetDevice != null)
                {
                    ProfinetDeviceName = _selectedProfinetDevice.DeviceName;
                    ProfinetDeviceIpAddress = _selectedProfinetDevice.IpAddress;
                    ProfinetDeviceNetworkMask = _selectedProfinetDevice.NetworkMask;
                    ProfinetDeviceGateway = _selectedProfinetDevice.Gateway;
                }
            }
        }
        /// <summary>
        /// Each address is parsed only to check it. Any parse exception, including one on a null
        /// field, makes the result false, and with valid addresses the result still needs a
        /// selected device.
        /// </summary>
        public bool ProfinetDeviceSaveEnabled
        {
            get
            {
                try
                {
                    BusAddressConverter.IpStringToUint(ProfinetDeviceIpAddress);
                    BusAddressConverter.IpStringToUint(ProfinetDeviceNetworkMask);
                    BusAddressConverter.IpStringToUint(ProfinetDeviceGateway);
                    return HaveSelectedProfinetDevice;
                }
                catch
                {
                    return false;
                }
            }
        }
        public bool HaveSelectedProfinetDevice
        {
            get { return _selectedProfinetDevice != null; }
        }
        public string ProfinetDeviceName
        {
            get { return _profinetDeviceName; }
            set
            {
                _profinetDeviceName = value;
                OnPropertyChanged(nameof(ProfinetDeviceName));
            }
        }
        public string ProfinetDeviceIpAddress
        {
            get { return _profinetDeviceIpAddress; }
            set
            {
                _profinetDeviceIpAddress = value;
                OnPropertyChanged(nameof(ProfinetDeviceIpAddress));
                OnPropertyChanged(nameof(ProfinetDeviceSaveEnabled));
            }
        }
        public string ProfinetDeviceNetworkMask
        {
            get { return _profinetDeviceNetworkMask; }
            set
            {
                _profinetDeviceNetworkMask = value;
                OnPropertyChanged(nameof(ProfinetDeviceNetworkMask));
                OnPropertyChanged(nameof(ProfinetDeviceSaveEnabled));
            }
        }
        public string ProfinetDeviceGateway
        {
            get { return _profinetDeviceGateway; }
            set
            {
                _profinetDeviceGateway = value;
                OnPropertyChanged(nameof(ProfinetDeviceGateway));
                OnPropertyChanged(nameof(ProfinetDeviceSaveEnabled));
            }
        }
        public RelayCommand LoadProfinetDefaultCommand => new RelayCommand(OnLoadProfinetDefault);
        /// <summary>
        /// Fills the Profinet fields from the first IPv4 address of the interface the DHCP service
        /// finds. The host's own address becomes the device gateway and its mask the device mask.
        /// The device address is derived from that gateway, and when GetIpFromProfinetGateway gives
        /// nothing, the gateway text with its last octet removed is used.
        /// </summary>
        private void OnLoadProfinetDefault()
        {
            var deviceInterface = _DHCPServerService.FindNetworkInterface();
            // When no interface is found, the fields keep their current values.
            if (deviceInterface != null)
            {
                var ipv4Address = deviceInterface.GetIPProperties().UnicastAddresses
                    .FirstOrDefault(u => u.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                ProfinetDeviceName = "lanbenia-drive";
                ProfinetDeviceGateway = ipv4Address?.Address.ToString() ?? string.Empty;
                ProfinetDeviceNetworkMask = ipv4Address?.IPv4Mask?.ToString() ?? string.Empty;
                
                var ipGateway = DhcpConfigurationsValidator.GetIpFromProfinetGateway(ProfinetDeviceGateway);
                if (!string.IsNullOrEmpty(ipGateway))
                {
                    ProfinetDeviceIpAddress = ipGateway;
                    return;
                }
                ProfinetDeviceIpAddress = DhcpConfigurationsValidator.RemoveLastOctetFromIPv4(ProfinetDeviceGateway);
            }
        }
        public bool IsSupportedDhcpConfig
        {
            get 
            {
                if (CommService?.Adapter != null)
                {
                    var adaptadorType = CommService.Adapter.AdapterType;
                    // The DHCP controls apply only to adapters of type RESTFUL or MODBUS_TCP. Every
                    // other adapter, and a null adapter, reports false.
                    if (adaptadorType == BusType.RESTFUL || adaptadorType == BusType.MODBUS_TCP)
                    {
                        return true;
                    }
                }
                return false; 
            }
        }
        /// <summary>
        /// The stored flag is read through IsSupportedDhcpConfig, so switching to an adapter
        /// without DHCP support reports false without changing the flag. Writes are dropped when
        /// DHCP is not supported, and turning the option off stops the server.
        /// </summary>
        public bool IsAllowedDhcpConfig
        {
            get { return _isAllowedDhcpConfig && IsSupportedDhcpConfig; }
            set
            {
                if (IsSupportedDhcpConfig)
                {
                    _isAllowedDhcpConfig = value;
                    OnPropertyChanged(nameof(IsAllowedDhcpConfig));
                    if (!_isAllowedDhcpConfig)
                    {
                        _DHCPServerService.StopDHCPServer();
                    }
                }
            }
        }
        /// <summary>
        /// Setting the server address also re-raises the pool checks, because each pool end is
        /// invalid when it equals the server address.
        /// </summary>
        public string DhcpServerIpAddress
        {
            get { return _dhcpServerIpAddress; }
            set
            {
                _dhcpServerIpAddress = value;
                OnPropertyChanged(nameof(DhcpServerIpAddress));
                OnPropertyChanged(nameof(IsValidDhcpServerIpAddress));
                OnPropertyChanged(nameof(IsValidDhcpFirstIp));
                OnPropertyChanged(nameof(IsValidDhcpLastIp));
            }
        }

        public bool IsValidDhcpServerIpAddress
        {
            get
            {
                // An empty field counts as valid, so a cleared form is not flagged as an error.
                return DhcpConfigurationsValidator.IsValidDhcpServerIp(DhcpServerIpAddress) || string.IsNullOrEmpty(DhcpServerIpAddress);
            }
        }
        public string DhcpSubnetMask
        {
            get { return _dhcpSubnetMask; }
            set
            {
                _dhcpSubnetMask = value;
                OnPropertyChanged(nameof(DhcpSubnetMask));
                OnPropertyChanged(nameof(IsValidDhcpSubnetMask));
            }
        }

        public bool IsValidDhcpSubnetMask
        {
            get
            {
                return DhcpConfigurationsValidator.IsValidDhcpSubnetMask(DhcpSubnetMask) || string.IsNullOrEmpty(DhcpSubnetMask);
            }
        }
        public string DhcpFirstIp
        {
            get { return _dhcpFirstIp; }
            set
            {
                _dhcpFirstIp = value;
                OnPropertyChanged(nameof(DhcpFirstIp));
                OnPropertyChanged(nameof(IsValidDhcpFirstIp));
                OnPropertyChanged(nameof(IsValidDhcpLastIp));
            }
        }
        /// <summary>
        /// Empty is valid. Otherwise the first address must differ from the server address and form
        /// a valid range with the last address. For example, when both fields hold the same text as
        /// the server address, the result is false whatever the range check returns.
        /// </summary>
        public bool IsValidDhcpFirstIp
        {
            get
            {
                var isEqualIpFirst = DhcpServerIpAddress == DhcpFirstIp;
                return string.IsNullOrEmpty(DhcpFirstIp) || (!isEqualIpFirst && DhcpConfigurationsValidator.IsValidRangeIPv4(DhcpFirstIp, DhcpLastIp));
            }
        }
        /// <summary>
        /// Changing the last address re-raises both range checks, because each of them reads both
        /// ends.
        /// </summary>
        public string DhcpLastIp
        {
            get { return _dhcpLastIp; }
            set
            {
                _dhcpLastIp = value;
                OnPropertyChanged(nameof(DhcpLastIp));
                OnPropertyChanged(nameof(IsValidDhcpFirstIp));
                OnPropertyChanged(nameof(IsValidDhcpLastIp));
            }
        }
        public bool IsValidDhcpLastIp
        {
            get
            {
                var isEqualIpLast = DhcpServerIpAddress == DhcpLastIp;
                return string.IsNullOrEmpty(DhcpLastIp) || (!isEqualIpLast && DhcpConfigurationsValidator.IsValidRangeIPv4(DhcpFirstIp, DhcpLastIp));
            }
        }

        public RelayCommand LoadAdapterSettingsCommand => new RelayCommand(OnLoadAdapterSettings);
        /// <summary>
        /// Does nothing while the server is listening, so the running configuration shown in the
        /// form is not overwritten. It takes the first IPv4 unicast address of the interface as the
        /// server address and uses its mask. When an address exists, the pool comes from
        /// GetIpRangeDHCP. A null range leaves the pool fields as they were. When no interface is
        /// found, only the address and mask are cleared.
        /// </summary>
        private void OnLoadAdapterSettings()
        {
            if (IsListeningToDHCP)
            {
                return;
            }

            var deviceInterface = _DHCPServerService.FindNetworkInterface();
            if (deviceInterface != null)
            {
                var ipv4Address = deviceInterface.GetIPProperties().UnicastAddresses
                    .FirstOrDefault(u => u.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                DhcpServerIpAddress = ipv4Address?.Address.ToString() ?? string.Empty;
                DhcpSubnetMask =  ipv4Address?.IPv4Mask?.ToString() ?? string.Empty;
                if (!string.IsNullOrEmpty(DhcpServerIpAddress))
                {
                    var rangeDhcp = DhcpConfigurationsValidator.GetIpRangeDHCP(DhcpServerIpAddress);
                    if (rangeDhcp != null)
                    {
                        DhcpFirstIp = rangeDhcp.First();
                        DhcpLastIp = rangeDhcp.Last();
                    }
                }
            }
            else
            {
                DhcpServerIpAddress = string.Empty;
                DhcpSubnetMask = string.Empty;
            }

        }
        public RelayCommand ListenToDhcpCommand => new RelayCommand(OnListenToDhcp);
        /// <summary>
        /// Works as a toggle: the current running state of the service, not IsListeningToDHCP,
        /// decides whether the server is stopped or started.
        /// </summary>
        private void OnListenToDhcp()
        {
            if (_DHCPServerService.IsRunningDHCPServer)
            {
                StopCustomDhcpServer();
                return;
            }
            StartCustomDhcpServer();
        }
        /// <summary>
        /// Invalid range, mask or server address makes it return silently, with the console already
        /// cleared. Handlers are removed before being added, so repeated starts do not double them.
        /// The configuration is written to the service before StartDHCPServer, which reads it.
        /// </summary>
        private void StartCustomDhcpServer()
        {
            if (!_DHCPServerService.IsRunningDHCPServer)
            {
                DhcpServerConsoleText = string.Empty;

                if (!DhcpConfigurationsValidator.IsValidRangeIPv4(DhcpFirstIp, DhcpLastIp) ||
                    !DhcpConfigurationsValidator.IsValidDhcpSubnetMask(DhcpSubnetMask) ||
                    !DhcpConfigurationsValidator.IsValidDhcpServerIp(DhcpServerIpAddress))
                {
                    return;
                }

                _DHCPServerService.PropertyChanged -= DHCPServerService_PropertyChanged;
                _DHCPServerService.PropertyChanged += DHCPServerService_PropertyChanged;

                _DHCPServerService.ServerIP = DhcpServerIpAddress;
                _DHCPServerService.SubnetMask = DhcpSubnetMask;
                _DHCPServerService.PoolStart = DhcpFirstIp;
                _DHCPServerService.PoolEnd = DhcpLastIp;
                _DHCPServerService.PacketsDHCP -= DHCPServerService_PacketsDHCP;
                _DHCPServerService.PacketsDHCP += DHCPServerService_PacketsDHCP;
                _DHCPServerService.StartDHCPServer();
            }
        }
        /// <summary>
        /// Handlers are detached last, so any property notifications the service raises while its
        /// fields are emptied still reach DHCPServerService_PropertyChanged.
        /// </summary>
        private void StopCustomDhcpServer()
        {
            if (_DHCPServerService.IsRunningDHCPServer)
            {
                _DHCPServerService.StopDHCPServer();
                _DHCPServerService.ServerIP = string.Empty;
                _DHCPServerService.SubnetMask = string.Empty;
                _DHCPServerService.PoolStart = string.Empty;
                _DHCPServerService.PoolEnd = string.Empty;
                _DHCPServerService.PacketsDHCP -= DHCPServerService_PacketsDHCP;
                _DHCPServerService.PropertyChanged -= DHCPServerService_PropertyChanged;
            }
        }
        public string DhcpServerConsoleText
        {
            get { return _dhcpServerConsoleText; }
            private set
            {
                _dhcpServerConsoleText = value;
                OnPropertyChanged(nameof(DhcpServerConsoleText));
            }
        }

        /// <summary>
        /// Joins packet reports with a newline. The first report after a clear is stored without a
        /// leading separator.
        /// </summary>
        private void DHCPServerService_PacketsDHCP(string dhcpPacketInfo)
        {
            if (!string.IsNullOrEmpty(_dhcpServerConsoleText))
            {
                DhcpServerConsoleText = _dhcpServerConsoleText + "\n" + dhcpPacketInfo;
                return;
            }
            DhcpServerConsoleText = dhcpPacketInfo;
        }
        /// <summary>
        /// Mirrors the service state into this view model. Only a sender of the concrete
        /// DhcpServerService type is handled, and each property name maps to one field, so
        /// IsListeningToDHCP follows the server's running state.
        /// </summary>
        private void DHCPServerService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var dhcpServerService = sender as DhcpServerService;
            if (dhcpServerService != null)
            {
                if (e.PropertyName == nameof(dhcpServerService.IsRunningDHCPServer))
                    IsListeningToDHCP = dhcpServerService.IsRunningDHCPServer;
                else if (e.PropertyName == nameof(dhcpServerService.ServerIP))
                    DhcpServerIpAddress = dhcpServerService.ServerIP;
                else if (e.PropertyName == nameof(dhcpServerService.SubnetMask))
                    DhcpSubnetMask = dhcpServerService.SubnetMask;
                else if (e.PropertyName == nameof(dhcpServerService.PoolStart))
                    DhcpFirstIp = dhcpServerService.PoolStart;
                else if (e.PropertyName == nameof(dhcpServerService.PoolEnd))
                    DhcpLastIp = dhcpServerService.PoolEnd;
            }
        }

        /// <summary>
        /// The setter is private: the value changes only through the DHCP service's notifications,
        /// and the button caption is refreshed with it.
        /// </summary>
        public bool IsListeningToDHCP
        {
            get { return _isListeningToDHCP; }
            private set
            {
                _isListeningToDHCP = value;
                OnPropertyChanged(nameof(IsListeningToDHCP));
                OnPropertyChanged(nameof(CaptionStartStopDHCP));
            }
        }

        public string CaptionStartStopDHCP
        {
            get { return _isListeningToDHCP ? Resources.DhcpServer_Stop : Resources.DhcpServer_Start; }
        }
        public ReadOnlyObservableCollection<IBusAdapter> AdapterEntries => CommService.Adapters;

        public string SelectedBusType
        {
            get
            {
                return ProjectService.BusType.AsString();
            }

            // Parses the text into the project's bus type. When a project is open and its stored
            // fieldbus definition differs, that definition is updated, the project is marked
            // changed and the current adapter is applied again through AdapterEntry. The Profinet
            // box and DHCP state are updated after that, and any running DHCP server is stopped
            // because its settings may not fit the new bus.
            set
            {
                ProjectService.BusType = value.FromString();
                if (ProjectService.Project != null)
                {
                    if (ProjectService.Project.FieldbusDefinition !=
                        ProjectService.BusType.AsString())
                    {
                        ProjectService.Project.FieldbusDefinition = ProjectService.BusType.AsString();
                        ProjectService.HasChanged = true;
                        AdapterEntry = CommService.Adapter;
                    }
                }
                
                IsProfineDevicesBoxVisible = ProjectService.BusType == BusType.PROFINET;
                OnPropertyChanged(nameof(IsSupportedDhcpConfig));
                OnPropertyChanged(nameof(IsAllowedDhcpConfig));
                if (_DHCPServerService.IsRunningDHCPServer)
                {
                    _DHCPServerService.StopDHCPServer();
                }
                
            }
        }

        public IEnumerable<string> BusTypeValues
        {
            // UNKNOWN is left out, so the user cannot pick it, although BusIdString still has a
            // label for it.
            get { return Enum.GetValues(typeof(BusType)).Cast<BusType>().Where(x=>x!=BusType.UNKNOWN).Select(x => BusTypeTypeExtension.AsString(x)); }
        }
        public bool Scanning
        {
            get { return CommService.Scanning; }
        }

        public bool IsCanBusGroupBoxVisible
        {
            get => _isCanBusGroupBoxVisible;
            set
            {
                _isCanBusGroupBoxVisible = value;
                OnPropertyChanged(nameof(IsCanBusGroupBoxVisible));
            }
        }
        public bool IsProfineDevicesBoxVisible
        {
            // Shown only when the bus is Profinet and the adapter is connected, which is why an
            // adapter connection change re-raises this property.
            get { return _isProfineDevicesBoxVisible && CommService.IsAdapterConnected; }
            set
            {
                _isProfineDevicesBoxVisible = value;
                OnPropertyChanged(nameof(IsProfineDevicesBoxVisible));
            }
        }

        public string BusIdString
        {
            get 
            {
                switch (ProjectService.BusType)
                {
                    case BusType.CAN_BUS:
                        return Resources.ProjectBusSettingsViewModel_BusIdString_Node_ID;
                    case BusType.MODBUS_RTU:
                        return lanbenia.pnds.core.Properties.Resources.common_Address;
                    case BusType.ETHERCAT:
                        return Resources.ProjectBusSettingsViewModel_BusIdString_Location;
                    case BusType.RESTFUL:
                        return lanbenia.pnds.core.Properties.Resources.common_IpAddress;
                    case BusType.MODBUS_TCP:
                        return lanbenia.pnds.core.Properties.Resources.common_IpAddress;
                    case BusType.PROFINET:
                        return lanbenia.pnds.core.Properties.Resources.common_IpAddress;
                    case BusType.UNKNOWN:
                        return lanbenia.pnds.core.Properties.Resources.common_UNKNOWN_;
                    default:
                        return Resources.ProjectBusSettingsViewModel_BusIdString_ID;
                }
            }
        }

        public int ScanProgress { get; private set; }
        #endregion

        #region Service handlers

        private ICommService CommService { get; set; }
        private IProjectService ProjectService { get; set; }
        private IPnDService PnDService { get; set; }

        /// <summary>
        /// Handles a user changing which project system a scanned device link points to.
        /// ConnectionState changes are ignored, since this class sets that property itself. Any
        /// other link already using the same system index is disconnected, reset to index 0 and
        /// given an unspecified bus id, so each system is linked to at most one device. Links left
        /// at index 0 are shown as disconnected. Finally the selected system is linked to this
        /// device.
        /// </summary>
        public void SystemToDeviceLinkPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SystemToDeviceLink.ConnectionState))
            {
                return;
            }
            var linkSelected = sender as SystemToDeviceLink;
            if (linkSelected != null)
            {
                foreach (var systemToDeviceLink in Devices)
                {
                    // A link counts as a clash only when it is another link with the same index,
                    // is not the None entry and has a linked system.
                    if(( systemToDeviceLink != sender && 
                         systemToDeviceLink.SystemIndex == linkSelected.SystemIndex && 
                         systemToDeviceLink.SystemName != lanbenia.pnds.core.Properties.Resources.common_None && 
                         systemToDeviceLink.LinkedSystem!=null ) )
                    {
                        systemToDeviceLink.LinkedSystem.SystemDevice.DisconnectSync();
                        systemToDeviceLink.SystemIndex = 0;
                        if (systemToDeviceLink.LinkedSystem != null)
                        {
                            systemToDeviceLink.LinkedSystem.SystemDevice.Id.BusId= lanbenia.pnds.core.Properties.Resources.common_Not_specified;
                        }
                    }
                    else if (systemToDeviceLink.SystemIndex == 0 && systemToDeviceLink.SystemName != lanbenia.pnds.core.Properties.Resources.common_No_device_connected)
                    {
                        systemToDeviceLink.ConnectionState = SystemConnectionState.Disconnected;
                    }
                }

                
                // Index 0 means no system, so index k maps to AvailableSystems[k - 1]. For
                // example, index 2 links AvailableSystems[1], and index 0 links null.
                var linkedSystem = linkSelected.SystemIndex  > 0 ? linkSelected.AvailableSystems[linkSelected.SystemIndex - 1] : null;
                linkSelected.LinkSystemToDevice(linkedSystem, linkSelected);
            }
        }

        /// <summary>
        /// Runs on every UI control service property change, whatever its name, and recomputes
        /// every editability flag. The scan button is disabled while any project system is in the
        /// SystemUpdating state.
        /// </summary>
        public void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e)
        {
            IsBusTypeEnabled = _busSettingsEditabilityContext.CheckBusTypeEditability();
            IsAdaptersEnabled = _busSettingsEditabilityContext.CheckAdaptersEditability();
            IsBaudRateEnabled = _busSettingsEditabilityContext.CheckBaudRateEditability();
            IsSystemLinksEnabled = _busSettingsEditabilityContext.CheckSystemLinksEditability();

            var isUpdating = false;
            if (ProjectService.Project?.Systems!=null)
            {
                foreach (var s in ProjectService.Project.Systems)
                {
                    isUpdating = isUpdating || s.State == SystemState.SystemUpdating;
                }
            }
            IsScanButonEnabled = !isUpdating;
            OnPropertyChanged(nameof(CanScanBusCommand));
            OnPropertyChanged(nameof(IsConnectButtonEnabled));
        }

        /// <summary>
        /// Replaces the collection without attaching link handlers or copying connection states.
        /// RefreshLinks does both.
        /// </summary>
        public void RefreshSystemToDeviceLinks()
        {
            Devices = new ObservableCollection<SystemToDeviceLink>(ProjectService.SystemToDeviceLinks.ToList());
        }

        /// <summary>
        /// Rebuilds Devices from the project's links, attaches the link handler once per item
        /// (removed before it is added) and copies each linked device's current connection state
        /// onto its link.
        /// </summary>
        public void RefreshLinks()
        {
            Devices = new ObservableCollection<SystemToDeviceLink>(ProjectService.SystemToDeviceLinks); 
            foreach (var x in Devices)
            {
                x.PropertyChanged -= SystemToDeviceLinkPropertyChanged;
                x.PropertyChanged += SystemToDeviceLinkPropertyChanged;
                if (x.LinkedSystem!=null && x.LinkedSystem.SystemDevice!=null)
                { 
                    x.ConnectionState =x.LinkedSystem.SystemDevice.SystemConnectionState;
                }
            }
        }

        /// <summary>
        /// Both lists are built from the same Enum.GetValues call on the same enum type, so
        /// position i in SupportedBaudRates names the value at position i in _enumValues. Bus types
        /// without a baud rate get two empty lists.
        /// </summary>
        private void UpdateSupportedBaudRates()
        {
            _enumValues = ProjectService.BusType switch
            {
                BusType.CAN_BUS => Enum.GetValues(typeof(CanBusBaudrate)),
                BusType.MODBUS_RTU => Enum.GetValues(typeof(ModbusRtuBaudrate)),
                _ => Array.Empty<Enum>()
            };

            SupportedBaudRates = ProjectService.BusType switch
            {
                BusType.CAN_BUS => Enum.GetValues(typeof(CanBusBaudrate))
                    .OfType<CanBusBaudrate>()
                    .Select(x => x.GetAsString())
                    .ToList(),

                BusType.MODBUS_RTU => Enum.GetValues(typeof(ModbusRtuBaudrate))
                    .OfType<ModbusRtuBaudrate>()
                    .Select(x => x.GetAsString())
                    .ToList(),

                _ => new List<string>()
            };
        }

        /// <summary>
        /// On a bus type change, the flag makes SelectedBaudrate read 0 while the lists are
        /// swapped. The flag is then cleared and SelectedBaudrate is raised again, so the view
        /// picks up the real position in the new list. A change of the project object reloads every
        /// stored bus setting.
        /// </summary>
        private void ProjectServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProjectService.BusType))
            {
                _updatingSupportedBaudRates = true;
                OnPropertyChanged(nameof(SelectedBaudrate));
                UpdateSupportedBaudRates();
                OnPropertyChanged(nameof(SupportedBaudRates));
                IsCanBusGroupBoxVisible = ProjectService.BusType != BusType.UNKNOWN;
                _updatingSupportedBaudRates = false;

                OnPropertyChanged(nameof(SelectedBusType));
                OnPropertyChanged(nameof(SelectedBaudrate));
                OnPropertyChanged(nameof(IsModbusRtuSelected));
                OnPropertyChanged(nameof(IsBaudRateRequired));
                OnPropertyChanged(nameof(BusIdString));
            }
            else if (e.PropertyName == nameof(ProjectService.CanBusBaudrate) || e.PropertyName == nameof(ProjectService.ModbusRtuBaudrate))
            {
                OnPropertyChanged(nameof(SelectedBaudrate));
            }
            else if (e.PropertyName == nameof(ProjectService.ModbusRtuParity))
            {
                OnPropertyChanged(nameof(ModbusRtuParity));
            }
            else if (e.PropertyName == nameof(ProjectService.Project))
            {
                RestoreProjectBusSettings();
            }
        }

        /// <summary>
        /// Adapter scanning is synchronous. The scan flag is raised only around it, then the comm
        /// service's current adapter is selected again and pushed through AdapterEntry, so the
        /// adapter setter's DHCP reload runs. A failure while reselecting is logged as a warning.
        /// </summary>
        private void OnScanBusCommand()
        {
            _scanningAdapters = true;
            CommService.ScanAdapters();
            _scanningAdapters = false;

            try
            {
                CommService.SelectAdapter(CommService.Adapter);
                AdapterEntry = CommService.Adapter;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ScanBusCommand");
            }
            OnPropertyChanged(nameof(IsConnectButtonEnabled));
        }

        public bool CanScanBusCommand
        {
            get { return _busSettingsEditabilityContext.CheckScanAdaptersEditability(); }
        }

        /// <summary>
        /// Marks the application busy and runs the scan toggle on a background task. When the
        /// adapter is connected and no scan runs, every project system is disconnected and its
        /// complex module entries are made read-only before the device scan starts. A second call
        /// while a scan runs stops the scan. With no adapter connected the task does nothing.
        /// </summary>
        private void OnScanDevicesCommand()
        {
            WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "ApplicationBusy"));
            Task.Factory.StartNew(() => 
            {
                try
                {
                if (CommService.IsAdapterConnected)
                {
                    if (!CommService.Scanning)
                    {
                        ProjectService.Project.Systems.AsEnumerable().ToList().ForEach(s =>
                        {
                            s.SystemDevice.DisconnectSync();
                            s.GetAllItems().OfType<ComplexModuleEntry>().ToList().ForEach(i => { i.IsEditable = false; });
                        });
                        CommService.ScanBusDevicesStart();
                    }
                    else
                    {
                        CommService.ScanBusDevicesStop();
                    }
                }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "ScanDevicesCommand");
                }
                finally
                {
                // The busy flag is cleared when the task finishes starting or stopping, not when
                // the scan itself completes. The task is not awaited, so an exception thrown
                // inside it is logged here and the busy flag is still cleared.
                WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(false, "ApplicationBusy"));
                }
            });
        }

        /// <summary>
        /// When connecting is not allowed, it only re-raises the button state so the view can
        /// disable it. Errors are cleared when the current system is already connected.
        /// OpenConnection failures of the two caught exception types are logged and shown as
        /// warnings; any other exception passes to the caller. In both outcomes the
        /// connection-dependent properties are raised afterwards.
        /// </summary>
        private void OnProjectConnectCommand()
        {
            if (!IsConnectButtonEnabled)
            {
                OnPropertyChanged(nameof(IsConnectButtonEnabled));
                return;
            }
            
            if(ProjectService.IsCurrentSystemConnected)
            {
                WeakReferenceMessenger.Default.Send(new ErrorMessage { Clear = true });
            }

            try
            {
                PnDService.OpenConnection();
            }
            catch (InvalidOperationException ex)
            {
                Log.Error(ex, "Invalid Operation");
                _dialogMessageService.ShowWarning(ex.Message, "Invalid Operation");
            }
            catch (CommunicationException ex)
            {
                Log.Error(ex, "Communication Error");
                _dialogMessageService.ShowWarning(ex.Message, "Communication Error");
            }
            OnPropertyChanged(nameof(IsAdapterConnected));
            OnPropertyChanged(nameof(ConnectButtonText));
            OnPropertyChanged(nameof(IsConnectButtonEnabled));
            OnPropertyChanged(nameof(IsScanButonEnabled));
            OnPropertyChanged(nameof(CanScanBusCommand));
        }

        /// <summary>
        /// Any change to the scanned device collection rebuilds all links, rather than applying the
        /// single change.
        /// </summary>
        private void OnScannedDeviceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshLinks();
        }

        private void OnScanningProgress(object sender, ProgressChangedEventArgs e)
        {
            ScanProgress = e.ProgressPercentage;
            OnPropertyChanged(nameof(ScanProgress));
        }
        /// <summary>
        /// Rebuilds the wrapper list from the Profinet adapter's device list and tries to restore
        /// the previous selection by MAC address. When that device is gone, First throws and the
        /// selection is cleared. With no previous selection, nothing is selected.
        /// </summary>
        private void UpdateProfinetDevices()
        {
            // Remeber old device
            string oldMac = null;
            if (_selectedProfinetDevice != null)
            {
                oldMac = _selectedProfinetDevice.MacAddress;
            }

            var newProfinetDevices = (CommService.Adapter as BusAdapterProfinet).ProfinetDevices;
            var profinetDevices = new ObservableCollection<ProfinetDevice>();
            foreach (var Profinet in newProfinetDevices)
            {
                profinetDevices.Add(new ProfinetDevice(Profinet));
            }
            ProfinetDevices = profinetDevices;

            // Try to select old device
            if (oldMac != null)
            {
                try
                {
                    SelectedProfinetDevice = ProfinetDevices.ToList().First(x => x.MacAddress == oldMac);
                }
                catch
                {
                    SelectedProfinetDevice = null;
                }
            }
        }
        /// <summary>
        /// The empty-result indicator uses the link list, not the scanned device list. Profinet
        /// device data is refreshed only when the comm service reports Profinet as its bus type.
        /// </summary>
        private void OnScanFinished()
        {
            IsNoDevisesFound = Devices.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            if (CommService.SelectedBusType == BusType.PROFINET)
            {
                UpdateProfinetDevices();
            }
        }


        private void OnScanStarted()
        {
            IsNoDevisesFound = Visibility.Collapsed;
        }

        /// <summary>
        /// Resets the selected device, rescans the Profinet network and rebuilds the list, which
        /// keeps or clears the selection by MAC address.
        /// </summary>
        private void OnProfinetResetToFactory()
        {
            if (_selectedProfinetDevice != null)
            {
                (CommService.Adapter as BusAdapterProfinet).ResetProfinetDevice(_selectedProfinetDevice.NlcProfinetDevice);
                (CommService.Adapter as BusAdapterProfinet).ScanProfinetDevices();
                UpdateProfinetDevices();
            }
        }
        private void OnProfinetDeviceBlink()
        {
            if (_selectedProfinetDevice != null)
            {
                (CommService.Adapter as BusAdapterProfinet).BlinkProfinetDevice(_selectedProfinetDevice.NlcProfinetDevice);
            }
        }
        /// <summary>
        /// Writes the edited name and parsed addresses into the selected device's native record,
        /// sends it to the adapter with SetupProfinetDevice, then rescans and rebuilds the list. A
        /// parse or adapter failure is logged, and the fields already written to the native record
        /// keep their new values.
        /// </summary>
        private void OnProfinetDeviceSaveProperties()
        {
            if (_selectedProfinetDevice != null)
            {
                try
                {
                    var newPropertiesDevice       = _selectedProfinetDevice.NlcProfinetDevice;
                    newPropertiesDevice.deviceName = ProfinetDeviceName;
                    newPropertiesDevice.ipAddress = BusAddressConverter.IpStringToUint(ProfinetDeviceIpAddress);
                    newPropertiesDevice.netMask = BusAddressConverter.IpStringToUint(ProfinetDeviceNetworkMask);
                    newPropertiesDevice.defaultGateway = BusAddressConverter.IpStringToUint(ProfinetDeviceGateway);
                    (CommService.Adapter as BusAdapterProfinet).SetupProfinetDevice(_selectedProfinetDevice.NlcProfinetDevice,true);
                    (CommService.Adapter as BusAdapterProfinet).ScanProfinetDevices();
                    UpdateProfinetDevices();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Save Profinet Properties");
                }
            }
        }

        /// <summary>
        /// Maps comm service changes onto the properties derived from them. A change in the adapter
        /// connection also hides the no-devices indicator.
        /// </summary>
        private void CommServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(CommService.Scanning):
                    OnPropertyChanged(nameof(Scanning));
                    break;
                case nameof(CommService.Adapter):
                    OnPropertyChanged(nameof(AdapterEntry));
                    break;
                case nameof(CommService.IsAdapterConnected):
                    OnPropertyChanged(nameof(ConnectButtonText));
                    OnPropertyChanged(nameof(IsScanButonEnabled));
                    OnPropertyChanged(nameof(IsProfineDevicesBoxVisible));
                    IsNoDevisesFound = Visibility.Collapsed;
                    break;
            }
        }

        private bool CanScanDevicesCommand()
        {
            return _busSettingsEditabilityContext.CheckScanDevicesEditability();
        }

        /// <summary>
        /// The command parameter is expected to be a SystemToDeviceLink; anything else, or a link
        /// without a system, is ignored. Errors are cleared before a system that is already
        /// connected is passed to ConnectSystem. When connecting is not allowed, the button state
        /// is only re-raised.
        /// </summary>
        private void OnSystemConnectCommand(object sender)
        {
            var system = (sender as SystemToDeviceLink)?.LinkedSystem;
            if (system != null)
            {
                if(ProjectService.CanConnectOrDisconnectAdapter())
                {
                    if (system.SystemDevice.IsConnectedAny)
                    {
                        WeakReferenceMessenger.Default.Send(new ErrorMessage { Clear = true });
                    }
                    ProjectService.ConnectSystem(system);
                }
                else
                {
                    OnPropertyChanged(nameof(IsConnectButtonEnabled));
                }
            }
            
        }

        /// <summary>
        /// Reads the project's stored communication settings. An empty settings list falls back to
        /// the CAN bus. The bus type is applied before the baud rate, because SelectedBaudrate's
        /// setter chooses its enum from the current bus type. An adapter name that matches no
        /// adapter sets AdapterEntry to null.
        /// </summary>
        private void RestoreProjectBusSettings()
        {
            if (ProjectService.Project != null)
            {
                if(ProjectService.Project?.CommunicationsSettings!=null)
                {
                    if (ProjectService.Project.CommunicationsSettings.Properties.Count > 0)
                    {
                        SelectedBusType = ProjectService.Project.CommunicationsSettings["Bus type"];
                        AdapterEntry =
                            CommService.Adapters.FirstOrDefault(
                                a => a.Name == ProjectService.Project.CommunicationsSettings["Adapter name"]);
                        // The stored baud rate name, or a resource default when it is absent, is
                        // parsed as a CanBusBaudrate. Its numeric value is passed to
                        // SelectedBaudrate, whose setter treats the number as a position in
                        // _enumValues.
                        SelectedBaudrate = (int)Enum.Parse(typeof(CanBusBaudrate),
                            ProjectService.Project.CommunicationsSettings["Baudrate"] ??
                            Resources.ProjectBusSettingsViewModel_RestoreProjectBusSettings_Baudrate_1M);
                        ModbusRtuParity = ProjectService.Project.CommunicationsSettings["Parity"];
                    }
                    else
                    {
                        SelectedBusType = BusType.CAN_BUS.AsString();
                    }
                }
                
            }
        }

        /// <summary>
        /// Handles two project messages: clearing the device links, and writing the settings shown
        /// in the view back to the project service. Other message types are ignored.
        /// </summary>
        public void Receive(ProjectServiceMessage message)
        {
            if (message.MessageType == ProjectServiceMessageType.ClearDevice)
            {
                Devices.Clear();
            }
            else if (message.MessageType == ProjectServiceMessageType.ResetCommunicationSettings)
            {
                // The baud rate is passed as the text of the selected list position, not as the
                // rate's display text. A missing adapter is stored under the no-adapter resource
                // text.
                ProjectService.SetCanBusAdapterSettings(
                    AdapterEntry != null ? AdapterEntry.Name : Resources.ProjectService_UpdateProjectCanBusSettings_No_adapter_connected,
                    SelectedBusType,
                    SelectedBaudrate.ToString(),
                    ModbusRtuParity);
            }
        }
        #endregion
    }
}
