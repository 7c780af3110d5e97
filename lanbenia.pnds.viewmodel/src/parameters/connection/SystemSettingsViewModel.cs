using System;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Nlc;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.ui;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.services.nanolib.service.iface;
using lanbenia.techbase.validation;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.parameters.connection
{
     public sealed class SystemSettingsViewModel : ObservableRecipient, IDisposable
     {
          private readonly ICommService _commService;
          private readonly IProjectService projectService;
          private readonly IOscilloscopeService _oscilloscopeService;
          private readonly ProjectBusSettingsViewModel projectBusSettingsViewModel;
          private readonly lanbenia.wpfbase.dialogs.IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<lanbenia.wpfbase.dialogs.IDialogMessage>();
          private bool _isStartedProcessCommunication;
          private PnDSystem?  currentSystem;

          public SystemSettingsViewModel(IProjectService projectService, UIControlService uiControlService)
          {
               // The fields are still unset when Dispose runs here, so every null check in it
               // fails and nothing is unhooked; the call only matters if Dispose later
               // unsubscribes handlers.
               Dispose();

               IsActive = true;
               this.projectService = projectService;
               this.projectService.PropertyChanged += OnProjectPropertyChanged;

               // CurrentSystem must be non-null when this view model is created, otherwise the
               // next line throws; later code tolerates a null system only after a project change
               // sets it.
               currentSystem = projectService.CurrentSystem!;
               // This subscription is moved to each new system in OnProjectPropertyChanged, so the
               // handler stays attached to exactly one SystemDevice.
               currentSystem.SystemDevice.PropertyChanged += OnSystemPropertyChanged;

               UIControlService = uiControlService;
               UIControlService.PropertyChanged += SetEnableDisableControlsState;

               // Get communication service for NMT commands
               _commService = IocHandler.Instance.ServiceProvider.GetRequiredService<ICommService>();
               // Only IsAdapterConnected changes on the comm service refresh the NMT buttons;
               // other property changes are ignored.
               _commService.PropertyChanged += CommService_PropertyChanged;

               // Subscribe to oscilloscope service to refresh toolbar button state
               _oscilloscopeService = IocHandler.Instance.ServiceProvider.GetRequiredService<IOscilloscopeService>();
               _oscilloscopeService.OscilloscopeStarted += OscilloscopeService_StateChanged;
               _oscilloscopeService.OscilloscopeStopped += OscilloscopeService_StateChanged;

               // use a private instance of ProjectBusSettingsViewModel to refresh the links in the project service
               projectBusSettingsViewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<ProjectBusSettingsViewModel>();
          }

          /// <summary>
          /// Unsubscribes from every event source so the services do not keep this instance alive;
          /// the null checks allow a call before construction has finished.
          /// </summary>
          public void Dispose()
          {
               if (projectService != null)
               {
                    projectService.PropertyChanged -= OnProjectPropertyChanged;
               }

               if (currentSystem?.SystemDevice != null)
               {
                    currentSystem.SystemDevice.PropertyChanged -= OnSystemPropertyChanged;
               }

               if (UIControlService != null)
               {
                    UIControlService.PropertyChanged -= SetEnableDisableControlsState;
               }

               if (_commService != null)
               {
                    _commService.PropertyChanged -= CommService_PropertyChanged;
               }

               if (_oscilloscopeService != null)
               {
                    _oscilloscopeService.OscilloscopeStarted -= OscilloscopeService_StateChanged;
                    _oscilloscopeService.OscilloscopeStopped -= OscilloscopeService_StateChanged;
               }
          }

          #region Oscilloscope Service Event Handlers
          /// <summary>
          /// Starting or stopping the oscilloscope can change whether connect or disconnect is
          /// allowed, so the binding is re-read.
          /// </summary>
          private void OscilloscopeService_StateChanged()
          {
               OnPropertyChanged(nameof(ConnectDisconnectEnabled));
          }
          #endregion

          #region CommService Event Handlers

          /// <summary>
          /// Handles CommService property changes
          /// </summary>
          private void CommService_PropertyChanged(object sender, PropertyChangedEventArgs e)
          {
               if (e.PropertyName == nameof(ICommService.IsAdapterConnected))
               {
                    UpdateCanNmtStartStopButtons();
               }
          }

          /// <summary>
          /// Updates CanNmtStart and CanNmtStop button states
          /// Uses SystemDevice.GetBusDeviceState() for immediate device state query
          /// </summary>
          private void UpdateCanNmtStartStopButtons()
          {
               // Query device state using SystemDevice.GetBusDeviceState() for immediate update
               // Wrapped in try/catch to handle communication errors
               if (currentSystem?.SystemDevice != null && currentSystem.SystemDevice.IsConnectedAny)
               {
                    // Only a device reporting exactly "OPERATIONAL" counts as started; any other
                    // state string, including pre-operational or stopped, enables Start.
                    try
                    {
                         // Call GetBusDeviceState() on SystemDevice directly for immediate query
                         string deviceState = currentSystem.SystemDevice.GetBusDeviceState();
                         // Update CanNmtStart state - CanNmtStop will be calculated as inverse
                         _isStartedProcessCommunication = deviceState == "OPERATIONAL";
                    }
                    catch (PnDCommException)
                    {
                         // If a communication exception occurs (timeout, communication error, etc.)
                         // treat the process communication as not started
                         _isStartedProcessCommunication = false;
                    }
               }
               else
               {
                    // If there's no connected device, treat the process communication as not started
                    _isStartedProcessCommunication = false;
               }

               // Both are raised together because CanNmtStart and CanNmtStop read the same flag
               // with opposite sense.
               OnPropertyChanged(nameof(CanNmtStart));
               OnPropertyChanged(nameof(CanNmtStop));
          }

          #endregion

          #region Properties
          /// <summary>
          /// Indicates if connect or disconnect is possible for the currently selected system device.
          /// </summary>
          public bool ConnectDisconnectEnabled
          {
               get
               {
                    // Evaluated on each read; bindings only refresh when ConnectDisconnectEnabled
                    // is raised, which happens on system, UI control, oscilloscope and connection
                    // state changes.
                    return projectService.CanConnectOrDisconnectAdapter();
               }
          }

          /// <summary>
          /// Returns the caption of the connection button dependent of the current system state.
          /// </summary>
          public string ConnectionButonCaption
          {
               get
               {
                    if (projectService.CurrentSystem != null)
                    {
                         // ConnectedFirmware and ConnectedAny both show Disconnect; any state not
                         // listed falls through to the Connect caption below.
                         switch (projectService.CurrentSystem.SystemDevice.SystemConnectionState)
                         {
                              case SystemConnectionState.Disconnected:
                                   return lanbenia.pnds.viewmodel.Properties.Resources.SystemSettingsViewModel_ConnectionButonCaption_Connect;
                              case SystemConnectionState.Connecting:
                                   return lanbenia.pnds.viewmodel.Properties.Resources.SystemSettingsViewModel_ConnectionButonCaption_Connecting___;
                              case SystemConnectionState.ConnectedToFirmware:
                                   return lanbenia.pnds.viewmodel.Properties.Resources.SystemSettingsViewModel_ConnectionButonCaption_Disconnect;
                              case SystemConnectionState.ConnectedToBootloader:
                                   return lanbenia.pnds.viewmodel.Properties.Resources.SystemSettingsViewModel_ConnectionButonCaption_Disconnect;
                              case SystemConnectionState.Disconnecting:
                                   return lanbenia.pnds.viewmodel.Properties.Resources.SystemSettingsViewModel_ConnectionButonCaption_Disconnecting___;
                         }
                    }
                    return lanbenia.pnds.viewmodel.Properties.Resources.SystemSettingsViewModel_ConnectionButonCaption_Connect;
               }
          }

          /// <summary>
          /// Gets a boolean indicating if the current system is connected.
          /// </summary>
          public bool IsSystemConnected
          {
               get
               {
                    return currentSystem?.SystemDevice.IsConnectedAny ?? false;
               }
          }

          /// <summary>
          /// Gets a boolean indicating if the current system can be changed to another system via the tree or tool menus.
          /// </summary>
          public bool IsChangeSystemEnabled
          {
               get
               {
                    // With no project loaded, changing the system is disabled.
                    return projectService.Project == null ? false : projectService.Project.State  != ProjectState.Activity;
               }
          }

          /// <summary>
          /// Gets or sets the device id for the currently selected system device.
          /// </summary>
          public string? DeviceAddress
          {
               get
               {
                    return currentSystem?.SystemDevice.Id.BusId;
               }
               set
               {
                    // The setter assumes a current system exists; the device links are refreshed
                    // after the ID change so they match the new bus ID.
                    projectService.ChangeSystemID(currentSystem!, value);
                    projectBusSettingsViewModel.RefreshSystemToDeviceLinks();
                    OnPropertyChanged(nameof(DeviceAddress));
               }
          }

          /// <summary>
          /// Gets or sets the device id (the MAC address of the device) for the currently selected system device.
          /// </summary>
          public string DeviceSecondaryAddress
          {
               get { return currentSystem?.SystemDevice.Id.SecondaryBusId; }
               set
               {
                    // No null check here, unlike the getter, so setting this with no current
                    // system throws.
                    currentSystem.SystemDevice.Id.SecondaryBusId = value;
                    OnPropertyChanged(nameof(DeviceSecondaryAddress));
                    OnPropertyChanged(nameof(IsValidDeviceSecondaryAddress));
               }
          }

          /// <summary>
          /// Gets a boolean indicating if the current secondary address (for ethernet bus) is valid or not.
          /// </summary>
          public bool IsValidDeviceSecondaryAddress
          {
               get
               {
                    // The localized "not specified" placeholder is accepted as valid so an unset
                    // MAC does not show a validation error; comparison is against the resource
                    // text in the current culture.
                    if(currentSystem == null || currentSystem.SystemDevice.Id.SecondaryBusId == lanbenia.pnds.core.Properties.Resources.common_Not_specified)
                    {
                         return true;
                    }
                    else
                    {
                         return HardwareConnectionValidator.IsValidMAC(currentSystem.SystemDevice.Id.SecondaryBusId);
                    }
               }
          }

          /// <summary>
          /// Gets a boolean indicating, if the main address of the device, linked with the system is editable.
          /// Editing is only allowed until the device is connected and busy.
          /// </summary>
          public bool CanEditMainAddress
          {
               get
               {
                    if (currentSystem?.SystemDevice == null)
                    {
                         return false;
                    }
                    // Editing needs both a disconnected device and a project not in the Connected
                    // state.
                    return currentSystem.SystemDevice.IsDisconnected && IsChangeSystemEnabled;
               }
          }

          /// <summary>
          /// Gets a boolean indicating, if the secondary address (MAC address for a ethernet device) 
          /// of the device, linked with the system is editable.
          /// Editing is only allowed until the device is connected and busy.
          /// </summary>
          public bool CanEditSecondaryAddress
          {
               get
               {
                    if (currentSystem?.SystemDevice == null)
                    {
                         return false;
                    }
                    return currentSystem.SystemDevice.IsDisconnected && IsChangeSystemEnabled;
               }
          }

          public bool IsCANopenDevice
          {
               get
               {
                    if (currentSystem == null) { return false; }
                    return currentSystem.SystemDevice.Id.BusType == BusType.CAN_BUS;
               }
          }

          /// <summary>
          /// Gets a boolean indicating, if the device, linked with the system is currently connected.
          /// </summary>
          public bool CanGetDataFromDevice
          {
               get
               {
                    if (currentSystem?.SystemDevice == null)
                    {
                         return false;
                    }
                    // Firmware connection is required, not just any connection, for reading data
                    // and for the NMT buttons.
                    return currentSystem.SystemDevice.IsConnectedFirmware;
               }
          }

          /// <summary>
          /// Gets a boolean indicating if the CANopen network can be started.
          /// </summary>
          public bool CanNmtStart
          {
               get
               {
                    // The started flag is a cached value refreshed by UpdateCanNmtStartStopButtons
                    // and set after NMT commands, not queried on every read.
                    return IsCANopenDevice && CanGetDataFromDevice && !_isStartedProcessCommunication;
               }
          }

          /// <summary>
          /// Gets a boolean indicating if the CANopen network can be stopped.
          /// </summary>
          public bool CanNmtStop
          {
               get
               {
                    return IsCANopenDevice && CanGetDataFromDevice && _isStartedProcessCommunication;
               }
          }

          /// <summary>
          /// Gets a boolean indicating if the device address should be enabled. 
          /// If no device linked, than no editing should be possible.
          /// </summary>
          public bool IsSecondaryAddressEnable
          {
               get
               {
                    return
                        currentSystem?.SystemDevice.Id.BusType == BusType.MODBUS_TCP ||
                        currentSystem?.SystemDevice.Id.BusType == BusType.RESTFUL ||
                        currentSystem?.SystemDevice.Id.BusType == BusType.PROFINET;
               }
          }

          public string DeviceAddressLabel
          {
               get
               {
                    // Uses the project-wide bus type, not the bus type of the current system's
                    // device id.
                    switch (projectService.BusType)
                    {
                         case BusType.CAN_BUS:
                              return lanbenia.pnds.viewmodel.Properties.Resources.SystemSettingsViewModel_DeviceAddressLabel_Linked_Node_ID;
                         case BusType.USB:
                              return lanbenia.pnds.viewmodel.Properties.Resources.SystemSettingsViewModel_DeviceAddressLabel_Linked_Port;
                         case BusType.MODBUS_RTU:
                              return lanbenia.pnds.viewmodel.Properties.Resources.SystemSettingsViewModel_DeviceAddressLabel_Linked_Address;
                         case BusType.MODBUS_TCP:
                              return lanbenia.pnds.viewmodel.Properties.Resources.SystemSettingsViewModel_DeviceAddressLabel_Linked_IP_Address;
                         case BusType.RESTFUL:
                              return lanbenia.pnds.viewmodel.Properties.Resources.SystemSettingsViewModel_DeviceAddressLabel_Linked_IP_Address;
                         case BusType.PROFINET:
                              return lanbenia.pnds.viewmodel.Properties.Resources.SystemSettingsViewModel_DeviceAddressLabel_Linked_IP_Address;
                         case BusType.UNKNOWN:
                              return lanbenia.pnds.core.Properties.Resources.common_UNKNOWN_;
                         default:
                              return lanbenia.pnds.viewmodel.Properties.Resources.SystemSettingsViewModel_DeviceAddressLabel_Linked_Address;
                    }
               }
          }

          public string DeviceSecondaryAddressLabel
          {
               get
               {
                    switch (projectService.BusType)
                    {
                         case BusType.CAN_BUS:
                              return string.Empty;
                         case BusType.USB:
                              return string.Empty;
                         case BusType.MODBUS_RTU:
                              return string.Empty;
                         case BusType.MODBUS_TCP:
                              return lanbenia.pnds.core.Properties.Resources.common_MAC;
                         case BusType.RESTFUL:
                              return lanbenia.pnds.core.Properties.Resources.common_MAC;
                         case BusType.PROFINET:
                              return lanbenia.pnds.core.Properties.Resources.common_MAC;
                         case BusType.UNKNOWN:
                              return string.Empty;
                         default:
                              return string.Empty;
                    }
               }
          }

          public string SelectedBusType
          {
               get
               {
                    return projectService.BusType.AsString();
               }
          }
          #endregion

          #region Commands

          /// <summary>
          /// Gets the command to send the CANopen network start command.
          /// </summary>
          public RelayCommand NmtStartCommand
          {
               // A new command instance is created on every read, so each binding gets its own
               // command without CanExecute wiring; enablement comes from CanNmtStart and
               // CanNmtStop.
               get => new RelayCommand(NmtStart);
          }

          /// <summary>
          /// Gets the command to send the CANopen network Stop command.
          /// </summary>
          public RelayCommand NmtStopCommand
          {
               get => new RelayCommand(NmtStop);
          }

          /// <summary>
          /// Gets the command to connect and disconnect the selected system device.
          /// </summary>
          public RelayCommand<object> SystemConnectCommand
          {
               get => new RelayCommand<object>(OnSystemConnect);
          }
          #endregion

          #region UI-Controller

          /// <summary>
          /// Public and shaped as a PropertyChanged handler so it can be attached to
          /// UIControlService and also called directly.
          /// </summary>
          public void SetEnableDisableControlsState(object? sender, PropertyChangedEventArgs? e)
          {
               // Updates View's bindings
               OnPropertyChanged(nameof(IsChangeSystemEnabled));
               OnPropertyChanged(nameof(ConnectDisconnectEnabled));
          }

          private UIControlService UIControlService { get; set; }
          #endregion

          #region CommandImpl

          /// <summary>
          /// Start the CANopen network using the communication service
          /// </summary>
          private void NmtStart()
          {
               // Nothing happens unless the adapter is connected and the selected bus is CAN; no
               // message is shown in that case.
               if (_commService.IsAdapterConnected && _commService.SelectedBusType == BusType.CAN_BUS)
               {
                    try
                    {
                         var nmtService = new CanOpenNmtService();
                         var req = nmtService.START;
                         // Setting the flag after this call means a throw leaves the previous
                         // button state and only the error dialog is shown.
                         _commService.SetBusDevicesState(req);

                         // Update button states immediately after sending NMT start so the buttons reflect the state change.
                         _isStartedProcessCommunication = true;
                         OnPropertyChanged(nameof(CanNmtStart));
                         OnPropertyChanged(nameof(CanNmtStop));

                         _dialogMessageService.ShowInfo(lanbenia.pnds.viewmodel.Properties.Resources.MainViewModel_NmtStart_The_devices_were_started_using_network_command_, "Start CANopen Process Communication");
                    }
                    catch (Exception ex)
                    {
                         _dialogMessageService.ShowError(string.Format(lanbenia.pnds.viewmodel.Properties.Resources.MainViewModel_NmtStart_, ex.Message), "Unexpected error");
                    }
               }
          }

          /// <summary>
          /// Stop the CANopen network using the communication service
          /// </summary>
          private void NmtStop()
          {
               if (_commService.IsAdapterConnected && _commService.SelectedBusType == BusType.CAN_BUS)
               {
                    try
                    {
                         var nmtService = new CanOpenNmtService();
                         // Stop sends pre-operational rather than a stopped state, which matches
                         // UpdateCanNmtStartStopButtons treating any non-operational state as not
                         // started.
                         var req = nmtService.PRE_OPERATIONAL;
                         _commService.SetBusDevicesState(req);

                         // Update button states immediately after sending NMT stop so the buttons reflect the state change.
                         _isStartedProcessCommunication = false;
                         OnPropertyChanged(nameof(CanNmtStart));
                         OnPropertyChanged(nameof(CanNmtStop));

                         _dialogMessageService.ShowInfo(lanbenia.pnds.viewmodel.Properties.Resources.MainViewModel_NmtStop_The_devices_were_stopped_using_network_command_, "Stop CANopen Process Communication");
                    }
                    catch (Exception ex)
                    {
                         _dialogMessageService.ShowError(string.Format(lanbenia.pnds.viewmodel.Properties.Resources.MainViewModel_NmtStart_, ex.Message), "Unexpected error");
                    }
               }
          }

          /// <summary>
          /// Starts the connection or disconnect process for the currently selected system device.
          /// </summary>
          private void OnSystemConnect(object? sender)
          {
               // Double check for disabled button. Especially when using shortcuts.
               if (!ConnectDisconnectEnabled)
               {
                    // The binding is refreshed so a button left enabled by stale state becomes
                    // disabled again.
                    OnPropertyChanged(nameof(ConnectDisconnectEnabled));
                    return;
               }

               if (currentSystem?.SystemDevice != null)
               {
                    // Stale error messages are cleared before a disconnect; ConnectSystem is
                    // called for both connect and disconnect.
                    if (currentSystem.SystemDevice.IsConnectedAny == true)
                    {
                         WeakReferenceMessenger.Default.Send<ErrorMessage>(new ErrorMessage { Clear = true });
                    }
                    projectService.ConnectSystem(currentSystem);
               }
          }
          #endregion

          #region Private methods and event handler

          private void OnProjectPropertyChanged(object? sender, PropertyChangedEventArgs e)
          {
               if (e.PropertyName == nameof(IProjectService.CurrentSystem))
               {
                    if (currentSystem != null && currentSystem.SystemDevice != null)
                    {
                         currentSystem.SystemDevice.PropertyChanged -= OnSystemPropertyChanged;
                    }

                    // May become null; all dependent getters guard against that.
                    currentSystem = projectService.CurrentSystem;

                    if (currentSystem != null && currentSystem.SystemDevice != null)
                    {
                         currentSystem.SystemDevice.PropertyChanged += OnSystemPropertyChanged;
                    }

                    // Update NMT Start/Stop buttons when system changes
                    UpdateCanNmtStartStopButtons();

                    OnPropertyChanged(nameof(DeviceAddress));
                    OnPropertyChanged(nameof(DeviceSecondaryAddress));
                    OnPropertyChanged(nameof(IsValidDeviceSecondaryAddress));
                    OnPropertyChanged(nameof(SelectedBusType));
                    OnPropertyChanged(nameof(ConnectDisconnectEnabled));
                    OnPropertyChanged(nameof(ConnectionButonCaption));
                    OnPropertyChanged(nameof(IsSystemConnected));
                    OnPropertyChanged(nameof(IsSecondaryAddressEnable));
                    OnPropertyChanged(nameof(CanEditMainAddress));
                    OnPropertyChanged(nameof(CanEditSecondaryAddress));
               }
          }

          private void OnSystemPropertyChanged(object? sender, PropertyChangedEventArgs e)
          {
               // Compared by string because the property is on the SystemDevice type, not this
               // class.
               if (e.PropertyName == "SystemConnectionState")
               {
                    // Update NMT Start/Stop buttons when connection state changes
                    UpdateCanNmtStartStopButtons();

                    OnPropertyChanged(nameof(ConnectDisconnectEnabled));
                    OnPropertyChanged(nameof(ConnectionButonCaption));
                    OnPropertyChanged(nameof(IsSystemConnected));
                    OnPropertyChanged(nameof(DeviceAddress));
                    OnPropertyChanged(nameof(DeviceSecondaryAddress));
                    OnPropertyChanged(nameof(CanEditMainAddress));
                    OnPropertyChanged(nameof(CanEditSecondaryAddress));
               }
          }
          #endregion
     }
}
