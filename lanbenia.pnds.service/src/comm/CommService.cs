/*
 * Manages bus adapters, bus scans and the project's devices, each of which owns its own connection
 * and polling threads. CommService scans adapters through the provider, keeps the visible list
 * filtered to the selected bus type and remembers one chosen adapter per type; after
 * ConnectSelectedAdapter succeeds, a one-second timer reconnects devices marked for auto connect.
 * Each nested SystemDevice connects on a thread of its own, then runs a scheduler thread that
 * queues periodic read collections and an executor thread that performs queued writes first, then
 * high-priority reads, then normal reads. Errors travel back from device threads as CommException
 * events; a lost bus makes CommService disconnect everything on the UI thread and rescan. Most
 * UI-visible changes are posted to the WPF dispatcher, so a running application dispatcher is
 * required.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.core;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.od;
using lanbenia.pnds.service.device.errors;
using lanbenia.pnds.service.files;
using lanbenia.pnds.service.files.objects;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.project.comm;
using lanbenia.pnds.service.Properties;
using lanbenia.pnds.service.settings;
using lanbenia.pnds.service.translate;
using lanbenia.pnds.service.ts;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.services.nanolib.enums;
using lanbenia.services.nanolib.service.iface;
using lanbenia.services.nanolib.service.impl;
using lanbenia.techbase.threading;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace lanbenia.pnds.service.comm
{
    /// <summary>
    /// Implements the service interfaces on one object: change notification for bindings, the bus
    /// type for other services and emergency stop for every device. Most members touch WPF-bound
    /// collections or the dispatcher timer, so they are meant for the UI thread; DisconnectAdapter
    /// enforces this and throws otherwise.
    /// </summary>
    public class CommService : ICommService, INotifyPropertyChanged, IBusTypeProvider, IEmergencyStoppable, IDisposable
    {
        /// <summary>
        /// Source of every adapter scan in this class; ScanAllAdapters and GetAllAdapters both call
        /// its ScanForAdapters.
        /// </summary>
        private readonly ComProvider comProvider;

        /// <summary>
        /// Holds only the adapters of the selected bus type. FilterOutAdapters rebuilds it after
        /// each scan or bus type change, Adapters exposes it read-only, and SelectAdapter accepts
        /// only its members or null.
        /// </summary>
        private readonly ObservableCollection<IBusAdapter> filteredAdapters;

        /// <summary>
        /// Serializes DisconnectAdapter; no other member of this class takes it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Backing list for SystemDevices. Only NewSystemDevice adds to it, so every entry is a
        /// SystemDevice, which is why the handlers below cast without checks.
        /// </summary>
        private readonly ObservableCollection<ISystemDevice> systemDevices;

        /// <summary>
        /// Ticks once per second while an adapter is connected; ConnectSelectedAdapter starts it
        /// and DisconnectAdapter stops it. ApplicationIdle priority lets ticks wait until the
        /// dispatcher has no more urgent work.
        /// </summary>
        private readonly DispatcherTimer reconnectTimer;

        private readonly SettingsService _settingsService = IocHandler.Instance.ServiceProvider.GetRequiredService<SettingsService>();

        /// <summary>
        /// Latest full scan over all bus types. It is null until the constructor's first
        /// ScanAllAdapters, which therefore has to run before anything calls FilterOutAdapters.
        /// </summary>
        private Collection<IBusAdapter> allScannedAdapters;

        private bool isAdapterConnected;

        /// <summary>
        /// Set from a device thread when a CommException reports BusUnavailable, so that the
        /// following DisconnectAdapter raises AdapterDisconnected; every DisconnectAdapter call
        /// clears it again.
        /// </summary>
        private bool adapterDisconnection;

        /// <summary>
        /// Reconnect periods counted in one-second timer ticks: 5 for most buses, 15 for RESTFUL
        /// and MODBUS_TCP devices.
        /// </summary>
        private const uint DefaultReconnectTime = 5u;
        private const uint SlowerReconnectTime = 15u;

        private BusType selectedBusType = BusType.CAN_BUS;

        /// <summary>
        /// One counter shared by all devices that starts one below the default period. Example: the
        /// first pass that finds a disconnected device raises it from 4 to 5, which meets
        /// DefaultReconnectTime, so the first reconnect attempt happens at once rather than after
        /// five seconds.
        /// </summary>
        private uint _reconnectTimeTicks = DefaultReconnectTime - 1;

        /// <summary>
        /// Backing list for ScannedDevices. Bus scans fill it, and scan start and adapter
        /// disconnect clear it; changes reach it only on the UI thread through dispatcher posts.
        /// </summary>
        private readonly ObservableCollection<IDeviceBusId> scannedBusIds;

        /// <summary>
        /// Order matters here. The collections must exist before ScanAllAdapters, because
        /// FilterOutAdapters writes into filteredAdapters and selectedAdapters. The scan must run
        /// before SelectedBusType is assigned, because the setter filters allScannedAdapters, which
        /// stays null until then.
        /// </summary>
        public CommService()
        {
            comProvider = new ComProvider("trace");
            selectedAdapters = new Dictionary<BusType, IBusAdapter>();
            filteredAdapters = new ObservableCollection<IBusAdapter>();
            Adapters = new ReadOnlyObservableCollectionWithEvents<IBusAdapter>(filteredAdapters);
            scannedBusIds = new ObservableCollection<IDeviceBusId>();
            ScannedDevices = new ReadOnlyObservableCollectionWithEvents<IDeviceBusId>(scannedBusIds);
            systemDevices = new ObservableCollection<ISystemDevice>();
            SystemDevices = new ReadOnlyObservableCollectionWithEvents<ISystemDevice>(systemDevices);

            // The timer binds to the dispatcher of the thread that runs this constructor, so the
            // service has to be created on the UI thread for ticks to arrive there.
            reconnectTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
            reconnectTimer.Interval = TimeSpan.FromSeconds(1);
            // Removing the handler before adding it keeps it from being attached twice.
            reconnectTimer.Tick -= DeviceReconnectEventHandler;
            reconnectTimer.Tick += DeviceReconnectEventHandler;

            ScanAllAdapters();
            // Assigning through the setter instead of the field runs the filtering, restores a
            // remembered CAN adapter and raises the Adapter and SelectedBusType notifications.
            SelectedBusType = BusType.CAN_BUS;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action AdapterDisconnected;

        public event SystemDeviceConnectionStateUpdatedHandler SystemDeviceConnectionStateUpdated;

        public event SystemDeviceIsConnectedAnyUpdatedHandler SystemDeviceIsConnectedAnyUpdated;

        /// <summary>
        /// Gets ComProvider (NanoLib adapter).
        /// </summary>
        public IComProvider ComProvider => comProvider;

        /// <summary>
        /// Gets available bus adapters after scanning.
        /// </summary>
        public ReadOnlyObservableCollectionWithEvents<IBusAdapter> Adapters { get; }

        /// <summary>
        /// Gets or sets selected bus type.
        /// </summary>
        public BusType SelectedBusType
        {
            get => selectedBusType;
            set
            {
                // While connected, Adapter would resolve to the entry for the new type instead of
                // the connected one, and DisconnectAdapter would then disconnect that entry, so
                // the change is dropped without an error.
                if (IsAdapterConnected)
                {
                    // You cannot change the value when adapter is connected.
                    return;
                }

                selectedBusType = value;
                // filteredAdapters raises collection-change events that WPF bindings need on the
                // UI thread, so from another thread the filter is run there synchronously.
                // Application.Current is null outside a running WPF application, and in that case
                // the filter runs inline.
                if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(FilterOutAdapters, null);
                }
                else
                {
                    FilterOutAdapters();
                }

                // Restores the adapter remembered for the new bus type. When none is stored,
                // adapter is null and the Adapter setter removes the entry for the new type.
                selectedAdapters.TryGetValue(value, out IBusAdapter adapter);
                Adapter = adapter;
                NotifyPropertyChanged(nameof(SelectedBusType));
            }
        }

        /// <summary>
        /// Gets or sets CAN bus baudrate.
        /// </summary>
        public CanBusBaudrate CanBusBaudrate { get; set; }

        /// <summary>
        /// Gets or sets Modbus RTU baudrate.
        /// </summary>
        public ModbusRtuBaudrate ModbusRtuBaudrate { get; set; }

        /// <summary>
        /// Gets or sets Modbus RTU parity.
        /// </summary>
        public ModbusRtuParity ModbusRtuParity { get; set; }

        /// <summary>
        /// Gets selected bus adapter.
        /// </summary>
        public IBusAdapter Adapter
        {
            get
            {
                // Resolved from the map on every access, so the result follows SelectedBusType and
                // any rescan that swaps in fresh instances.
                selectedAdapters.TryGetValue(SelectedBusType, out IBusAdapter adapter);
                return adapter;
            }

            private set
            {
                // A non-null adapter is stored under its own AdapterType, which need not equal
                // SelectedBusType. Remove before Add replaces an earlier adapter for that type,
                // since Add alone throws when the key already exists.
                if (value != null)
                {
                    selectedAdapters.Remove(value.AdapterType);
                    selectedAdapters.Add(value.AdapterType, value);
                }
                else
                {
                    selectedAdapters.Remove(SelectedBusType);
                }

                NotifyPropertyChanged(nameof(Adapter));
            }
        }

        /// <summary>
        /// One remembered adapter per bus type, so switching to another bus type and back restores
        /// the earlier choice; FilterOutAdapters keeps it in step with scans.
        /// </summary>
        private readonly Dictionary<BusType, IBusAdapter> selectedAdapters;

        /// <summary>
        /// Gets or sets whether device controller is connected to an adapter or not.
        /// </summary>
        public bool IsAdapterConnected
        {
            get => isAdapterConnected;
            private set
            {
                isAdapterConnected = value;
                NotifyPropertyChanged(nameof(IsAdapterConnected));
            }
        }

        /// <summary>
        /// Gets all devices from the project.
        /// </summary>
        public ReadOnlyObservableCollectionWithEvents<ISystemDevice> SystemDevices { get; }

        /// <summary>
        /// Connects to the selected adapter.
        /// </summary>
        /// <returns>True if connection is successful, false otherwise.</returns>
        public bool ConnectSelectedAdapter()
        {
            // When already connected or when nothing is selected, the method only returns the
            // current flag, so a second call neither reconnects nor reapplies settings.
            if (!IsAdapterConnected && Adapter != null)
            {
                switch (selectedBusType)
                {
                    // The casts expect the CAN and Modbus RTU adapters to be the concrete
                    // BusAdapterCanOpen and BusAdapterModbusRtu types. The baud rate and parity
                    // values are copied onto the adapter just before Connect.
                    case BusType.CAN_BUS:
                        (Adapter as BusAdapterCanOpen).Baudrate = CanBusBaudrate;
                        break;
                    case BusType.MODBUS_RTU:
                        (Adapter as BusAdapterModbusRtu).Baudrate = ModbusRtuBaudrate;
                        (Adapter as BusAdapterModbusRtu).Parity = ModbusRtuParity;
                        break;
                    case BusType.RESTFUL:
                        // For REST the adapter is replaced. AddAdditionalHardwareOptions rescans,
                        // takes the fresh instance with the same type and name, and adds timeout
                        // options from settings. SelectAdapter accepts that instance because the
                        // rescan put it into filteredAdapters. MODBUS_TCP connects with no extra
                        // setup.
                        SelectAdapter(AddAdditionalHardwareOptions(Adapter, _settingsService.NanolibTimeoutsMappings.Rest));
                        break;
                    case BusType.MODBUS_TCP:
                        break;
                }

                // Adapter is read again here, so for REST the newly selected instance is the one
                // that gets connected.
                IsAdapterConnected = Adapter.Connect();

                // Passing this as the sender lets DeviceReconnectEventHandler run its pass before
                // the timer is enabled; the timer then repeats that pass every second.
                if (IsAdapterConnected)
                {
                    // Refresh systemdevice connection states only on first connect
                    // to avoid flickering / device state changes.
                    DeviceReconnectEventHandler(this, null);
                    reconnectTimer.Start();
                }
            }

            return IsAdapterConnected;
        }

        /// <summary>
        /// Connects to the provided adapter.
        /// </summary>
        /// <param name="busAdapter">Bus adapter to connect to.</param>
        /// <returns>True if connection is successful.</returns>
        public bool ConnectAdapter(IBusAdapter busAdapter)
        {
            // SelectAdapter throws InvalidOperationException for an adapter outside the filtered
            // list. While already connected it does nothing, and the existing connection state is
            // returned.
            SelectAdapter(busAdapter);
            return ConnectSelectedAdapter();
        }

        /// <summary>
        /// Disconnects device controller from an adapter.
        /// </summary>
        public void DisconnectAdapter()
        {
            // Only the UI thread may disconnect, because the device list, the timer and the
            // scanned ids are bound to the dispatcher. Device threads post their disconnect
            // requests here instead of calling directly.
            lock (_lock)
            {
                var dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
                if (dispatcher == null || dispatcher.Thread != Application.Current.Dispatcher.Thread)
                {
                    throw new InvalidOperationException(Resources.CommService_DisconnectAdapter_Not_called_from_UI_thread_);
                }

                // The timer is stopped first so that auto reconnect cannot start devices again
                // during the pass. Each DisconnectPrivate(true) waits for its device, and the
                // whole pass is repeated every 10 ms until one check finds every device
                // Disconnected.
                do
                {
                    reconnectTimer.Stop();
                    ScanBusDevicesStop();
                    // ToList takes a snapshot, so the loop works on its own copy while devices are
                    // disconnected one after another.
                    systemDevices.ToList().ForEach((x) => ((SystemDevice)x).DisconnectPrivate(true));
                    if (!systemDevices.Any(d => d.SystemConnectionState != SystemConnectionState.Disconnected))
                    {
                        break;
                    }

                    Thread.Sleep(10);
                }
                while (true);

                // The adapter is closed only after every device on it has disconnected, and only
                // if a connection exists, so a repeated call skips this part.
                if (IsAdapterConnected)
                {
                    IsAdapterConnected = false;
                    Adapter.Disconnect();
                    scannedBusIds.Clear();
                }

                // AdapterDisconnected is raised only for a disconnect caused by bus loss, not for
                // one the user requested.
                if (adapterDisconnection)
                {
                    AdapterDisconnected?.Invoke();
                }

                adapterDisconnection = false;
            }
        }

        /// <summary>
        /// Scans for bus adapters.
        /// </summary>
        public void ScanAdapters()
        {
            // Refreshes allScannedAdapters and the filtered list, then notifies Adapter so
            // bindings read it again.
            ScanAllAdapters();
        }

        /// <summary>
        /// Gets all available adapters.
        /// </summary>
        /// <returns>All available <see cref="IBusAdapter"/> objects.</returns>
        public List<IBusAdapter> GetAllAdapters()
        {
            // Runs a fresh scan and returns its result without changing Adapters or the remembered
            // selections.
            return comProvider.ScanForAdapters().ToList();
        }

        /// <summary>
        /// Selects an adapter by provided <see cref="IBusAdapter"/> object.
        /// </summary>
        /// <param name="busAdapter">Bus adapter to select.</param>
        public void SelectAdapter(IBusAdapter busAdapter)
        {
            // While connected the selection is frozen, and the call returns with no effect and no
            // error.
            if (!IsAdapterConnected)
            {
                // null is accepted and clears the selection for the current bus type.
                if (filteredAdapters.Contains(busAdapter) || busAdapter == null)
                {
                    Adapter = busAdapter;
                }
                else
                {
                    // The selection is cleared before throwing, so a failed call leaves no adapter
                    // selected for this bus type.
                    Adapter = null;
                    throw new InvalidOperationException(Resources.CommService_SelectAdapter_Adapter_not_found_);
                }
            }
        }

        /// <summary>
        /// Sets state of all bus devices.
        /// </summary>
        /// <param name="busState">State to set</param>
        /// <exception cref="ArgumentException">If the <c>busState</c> is not valid.</exception>
        public void SetBusDevicesState(string busState)
        {
            // Needs a selected adapter, because Adapter is dereferenced without a null check.
            Adapter.SetBusDevicesState(busState);
        }

        /// <summary>
        /// Creates new <see cref="SystemDevice"/> and adds it to the list od <see cref="SystemDevices"/>.
        /// </summary>
        /// <param name="deviceDescriptor">Device descriptor used by the <see cref="ProjectService"/>.</param>
        /// <param name="odXML">Object dictionary XML.</param>
        /// <returns><see cref="SystemDevice"/> object.</returns>
        public ISystemDevice NewSystemDevice(DeviceDescriptor deviceDescriptor, string odXML = null)
        {
            // The device gets this service as its controller so that its connect thread can read
            // IsAdapterConnected and Adapter. The two subscriptions let the service react to bus
            // loss and pass on connection-state changes.
            SystemDevice systemDevice = new SystemDevice(this, deviceDescriptor, odXML);
            systemDevice.CommException += OnDeviceCommException;
            systemDevice.PropertyChanged += OnDevicePropertyChanged;

            // Adding raises a collection change on an observable list, so this call belongs on the
            // UI thread.
            systemDevices.Add(systemDevice);

            return systemDevice;
        }

        /// <summary>
        /// Removes specific <see cref="SystemDevice"/> from the list of <see cref="SystemDevices"/>.
        /// </summary>
        /// <param name="systemDevice"><see cref="SystemDevice"/> to remove.</param>
        public bool DeleteSystemDevice(ISystemDevice systemDevice)
        {
            (systemDevice as SystemDevice).CommException -= OnDeviceCommException;
            (systemDevice as SystemDevice).PropertyChanged -= OnDevicePropertyChanged;

            (systemDevice as SystemDevice).Dispose();
            // Dispose blocks until the device reports Disconnected, so the device leaves the list
            // only after its communication threads have stopped. The return value reports whether
            // it was in the list.
            return systemDevices.Remove(systemDevice);
        }

        public void ClearSystemDevices()
        {
            // The copy is needed because DeleteSystemDevice removes entries from systemDevices
            // while this loop walks through them.
            systemDevices.ToList().ForEach((x) => DeleteSystemDevice(x as SystemDevice));
        }

        public void EmergencyStopActivated()
        {
            // Stops any running bus scan, then asks each device in turn. A connected device queues
            // a write of 0 to its control word and waits for it, so this call returns only after
            // those writes have been processed.
            ScanBusDevicesStop();
            foreach (ISystemDevice systemDevice in SystemDevices)
            {
                systemDevice.EmergencyStopActivated();
            }
        }

        public void Dispose()
        {
            // Dispose(true) does no work in this class; the call pair follows the standard dispose
            // pattern for a class with an overridable Dispose(bool).
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        // Reconnect timer handler.
        private void DeviceReconnectEventHandler(object sender, EventArgs e)
        {
            // Slower reconnect attempts for modbus and rest

            if (sender == this || reconnectTimer.IsEnabled)
            {
                // Runs for timer ticks and for the direct call from ConnectSelectedAdapter. A tick
                // already queued before Stop finds the timer disabled and does nothing.
                foreach (var sysDev in systemDevices)
                {
                    // The cast holds because systemDevices only ever receives SystemDevice
                    // instances.
                    SystemDevice _systemDevice = sysDev as SystemDevice;
                    if (_systemDevice.SystemConnectionState != SystemConnectionState.ConnectedToFirmware &&
                        _systemDevice.SystemConnectionState != SystemConnectionState.ConnectedToBootloader)
                    {
                        // The counter advances once for every device that is not connected in this
                        // pass. With two disconnected CAN devices it therefore grows by two per
                        // second, and whichever device reaches the threshold resets it for all of
                        // them.
                        _reconnectTimeTicks++;
                        uint reconnectTime = DefaultReconnectTime;
                        if (_systemDevice.Id.BusType == BusType.RESTFUL || _systemDevice.Id.BusType == BusType.MODBUS_TCP)
                        {
                            reconnectTime = SlowerReconnectTime;
                        }

                        // Example: with the counter at 4, a CAN device raises it to 5, which meets
                        // the 5-tick period, so the counter is reset and that device is tried; a
                        // REST device at 7 only raises it to 8, below 15, so it keeps waiting.
                        if (_reconnectTimeTicks >= reconnectTime)
                        {
                            _reconnectTimeTicks = 0;

                            // Default is disconnected state. If autoconnect is checked, check to see if other devices are connected with the same id.
                            // Don't auto reconnect a device if it has a duplicate address as a connected device.
                            if (_systemDevice.AutoConnect)
                            {
                                bool isDuplicateAddress = false;
                                foreach (var sysDev2 in systemDevices)
                                {
                                    if (sysDev2.IsConnectedAny && sysDev2.Id.Equals(sysDev.Id))
                                    {
                                        isDuplicateAddress = true;
                                        break;
                                    }
                                }

                                // ConnectPrivate(false) starts a connect thread only from
                                // Disconnected, so a device still Connecting or Disconnecting is
                                // left alone. A duplicate or an invalid main address clears
                                // AutoConnect, which stops all later attempts until Connect or
                                // ConnectSync sets it again.
                                if (!isDuplicateAddress && _systemDevice.Id.IsValidMainAddress)
                                {
                                    _systemDevice.ConnectPrivate(false);
                                }
                                else
                                {
                                    _systemDevice.AutoConnect = false;
                                }
                            }
                        }
                    }
                    else if (_systemDevice.SystemConnectionState == SystemConnectionState.ConnectedToBootloader)
                    {
                        // Bootloader connections are checked on a pool task, because
                        // CheckDeviceConnectionState queries the adapter. If the device no longer
                        // reports ConnectedBootloader, it is disconnected without waiting. A new
                        // task starts on every pass while the device stays in the bootloader.
                        Task.Run(() =>
                        {
                            if (_systemDevice.CheckDeviceConnectionState() != Nlc.DeviceConnectionStateInfo.ConnectedBootloader)
                            {
                                _systemDevice.DisconnectPrivate(false);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills in the name when this is called from a property; calls made
        /// elsewhere pass the name with nameof.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Signature of SystemDevice.CommException, which device communication threads raise for
        /// each exception they handle.
        /// </summary>
        private delegate void SystemDeviceCommException(ISystemDevice systemDevice, Exception exception);

        /// <summary>
        /// Lifecycle of a device's scheduler and executor threads, changed under the device's
        /// _lock: Stopped, then Starting while the threads are created, Started while they run, and
        /// Stopping until both are joined. Both threads wait while the state is Starting and leave
        /// their loops once it is no longer Started.
        /// </summary>
        private enum SystemCommunicationState
        {
            Stopped = 0,
            Starting = 1,
            Started = 2,
            Stopping = 3,
        }

        private void OnDeviceCommException(ISystemDevice systemDevice, Exception exception)
        {
            // Only BusUnavailable counts as losing the adapter; timeouts and other errors are
            // handled inside the device.
            if (exception is PnDCommException pnDCommException && pnDCommException.ErrorCode == Nlc.NlcErrorCode.BusUnavailable)
            {
                Serilog.Log.Logger.Information(Resources.CommService_OnDeviceCommException_Adapter_not_available);
                adapterDisconnection = true;
                // This handler runs on a device thread, and DisconnectAdapter throws off the UI
                // thread, so the disconnect and rescan are posted to the dispatcher. The rescan
                // then brings the adapter list up to date after the lost adapter is gone.
                _ = Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        DisconnectAdapter();
                        ScanAdapters();
                    }),
                    new object[] { });
            }
        }

        private void FilterOutAdapters()
        {
            // Rebuilds the filtered list from scratch on each call; it must run on the UI thread
            // because filteredAdapters is observable.
            filteredAdapters.Clear();

            // 1) Update selectedAdapters by matching updated versions from the scan
            foreach (var scannedAdapter in allScannedAdapters)
            {
                // Matching by type and name swaps a remembered adapter for the instance from the
                // latest scan. Example: a CAN entry A named x plus a scan returning A' (CAN, x)
                // and B (RESTFUL) gives CAN → A' here, nothing removed in step 2, and RESTFUL → B
                // added in step 3.
                if (selectedAdapters.TryGetValue(scannedAdapter.AdapterType, out var existing) &&
                    existing.Name == scannedAdapter.Name)
                {
                    // replace stored adapter with the fresh instance
                    selectedAdapters.Remove(scannedAdapter.AdapterType);
                    selectedAdapters.Add(scannedAdapter.AdapterType, scannedAdapter);
                }

                if (SelectedBusType == scannedAdapter.AdapterType)
                {
                    filteredAdapters.Add(scannedAdapter);
                }
            }

            // 2) Remove saved adapters that are no longer present in the scan
            var toRemove = new List<BusType>();
            // Keys to remove are collected first because a Dictionary throws
            // InvalidOperationException when it is changed while its Keys are being enumerated.
            foreach (var key in selectedAdapters.Keys)
            {
                selectedAdapters.TryGetValue(key, out var saved);
                // Contains uses IBusAdapter equality; a remembered adapter that step 1 did not
                // replace is dropped once the scan no longer lists it.
                if (saved == null || !allScannedAdapters.Contains(saved))
                {
                    toRemove.Add(key);
                }
            }

            foreach (var key in toRemove)
            {
                selectedAdapters.Remove(key);
            }

            // 3) Re-add any scanned adapters that were removed
            foreach (var scanned in allScannedAdapters)
            {
                // The first scanned adapter of each type fills an empty slot. After a scan every
                // type found in the scan therefore has a remembered adapter, and Adapter is null
                // only when the selected type was not found at all.
                if (!selectedAdapters.ContainsKey(scanned.AdapterType))
                {
                    selectedAdapters.Add(scanned.AdapterType, scanned);
                }
            }
        }

        private void ScanAllAdapters()
        {
            // The scan runs on the calling thread; only the filtering is moved to the UI thread.
            allScannedAdapters = comProvider.ScanForAdapters();
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(FilterOutAdapters, null);
            }
            else
            {
                FilterOutAdapters();
            }

            // Adapter may now resolve to a fresh instance or to null, so bindings are told to read
            // it again.
            NotifyPropertyChanged(nameof(Adapter));
        }

        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The forwarded events fire on the thread that raised PropertyChanged; SystemDevice
            // posts its SystemConnectionState and IsConnectedAny notifications through the
            // dispatcher.
            if (e.PropertyName == nameof(ISystemDevice.SystemConnectionState))
            {
                SystemDeviceConnectionStateUpdated?.Invoke(sender, (sender as SystemDevice).SystemConnectionState);

            }
            else if (e.PropertyName == nameof(ISystemDevice.IsConnectedAny))
            {
                SystemDeviceIsConnectedAnyUpdated?.Invoke(sender, (sender as SystemDevice).IsConnectedAny);
            }
        }

        private IBusAdapter AddAdditionalHardwareOptions(IBusAdapter adapter, Dictionary<string, string> dictionary)
        {
            // Rescans so that the options are attached to the current instance and not to one from
            // an earlier scan. Each dictionary entry maps a settings key to an option name: the
            // setting read under item.Key is added under the name item.Value. Throws
            // InvalidOperationException when no scanned adapter has the same type and name.
            ScanAllAdapters();

            var hardwareAdapter =
                allScannedAdapters.FirstOrDefault(a => a.AdapterType == adapter.AdapterType && a.Name == adapter.Name)
                ?? throw new InvalidOperationException("Adapter not found!");


            foreach (var item in dictionary)
            {
                string value = _settingsService[item.Key].ToString();


                hardwareAdapter.AdditionalOptions.addOption(item.Value, value);
            }

            return hardwareAdapter;
        }

        #region ScanBus

        /// <summary>
        /// Raised on the UI thread, with the library's progress value passed as ProgressPercentage.
        /// </summary>
        public event ProgressChangedEventHandler ScanBusProgressUpdated;

        /// <summary>
        /// Raised straight from the library's scan callback, not through the dispatcher.
        /// </summary>
        public event Action ScanStarted;

        /// <summary>
        /// Raised on the UI thread after the final list has been merged and the scan thread joined.
        /// </summary>
        public event Action ScanFinished;

        /// <summary>
        /// ScanEventHandler checks this after every callback; once it is set, the callback returns
        /// a result that carries the abort message instead of an empty result.
        /// </summary>
        private bool abortScanning;

        /// <summary>
        /// Non-null from ScanBusDevicesStart until StopScanningThread joins the thread. Scanning is
        /// derived from it and so stays true until the final UI post has run.
        /// </summary>
        private Thread scanningThread;

        /// <summary>
        /// Gets scanned devices.
        /// </summary>
        public ReadOnlyObservableCollectionWithEvents<IDeviceBusId> ScannedDevices { get; }

        /// <summary>
        /// Gets whether bus is scanning.
        /// </summary>
        public bool Scanning => scanningThread != null;

        /// <summary>
        /// Starts scanning the bus for devices.
        /// </summary>
        public void ScanBusDevicesStart()
        {
            // A scan needs a connected adapter and runs at most once at a time; a call while
            // disconnected or already scanning does nothing.
            if (IsAdapterConnected && scanningThread == null)
            {
                abortScanning = false;
                scanningThread = SafeCallThread.Create(ScanningThread);
                SafeCallThread.Run(scanningThread);
                NotifyPropertyChanged(nameof(Scanning));
            }
        }

        /// <summary>
        /// Stops scanning the bus for devices.
        /// </summary>
        public void ScanBusDevicesStop()
        {
            // Blocks the caller until the scan thread ends. The scan thread posts all its UI work
            // with BeginInvoke and never waits for the dispatcher, so joining it from the UI
            // thread does not stall on that work.
            if (scanningThread != null)
            {
                abortScanning = true;
                StopScanningThread();
            }
        }

        /// <summary>
        /// Library callback invoked during Adapter.ScanBus. It does not touch the observable
        /// collections itself; list and progress updates are posted to the dispatcher.
        /// </summary>
        private Nlc.ResultVoid ScanEventHandler(object sender, Nlc.BusScanInfo info, Nlc.DeviceIdVector devicesFound, int data)
        {
            switch (info)
            {
                case Nlc.BusScanInfo.Start:
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() => { scannedBusIds.Clear(); }),
                        new object[] { });
                    ScanStarted?.Invoke();
                    break;

                case Nlc.BusScanInfo.Progress:
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() => { ScanBusProgressUpdated?.Invoke(this, new ProgressChangedEventArgs(data, null)); }),
                        new object[] { });
                    break;

                case Nlc.BusScanInfo.FoundDevice:
                    // Make a copy of devices to show them in UI.
                    Collection<ScannedDeviceBusId> devicesFoundCopy = new();
                    // devicesFound holds every device found so far. UpdateScannedDevices appends
                    // only the entries past its current count, so repeated FoundDevice callbacks
                    // add each device once.
                    for (int i = 0; i < devicesFound.Count; ++i)
                    {
                        ScannedDeviceBusId scannedDeviceBusId;
                        byte[] extraId = devicesFound[i].getExtraId().ToArray();

                        // A six-byte extra id on REST or Modbus TCP is shown as a MAC address in
                        // the secondary id; other buses and other lengths get an empty secondary
                        // id. ScanningThread applies the same rule to the final list.
                        if (
                            (Adapter.AdapterType == BusType.RESTFUL
                             || Adapter.AdapterType == BusType.MODBUS_TCP)
                            && extraId.Length == 6)
                        {
                            scannedDeviceBusId = new ScannedDeviceBusId(
                            devicesFound[i].getDeviceId(),
                            BusAddressConverter.MacAddressToString(extraId),
                            Adapter.AdapterType,
                            devicesFound[i].getDescription());
                        }
                        else
                        {
                            scannedDeviceBusId = new ScannedDeviceBusId(
                            devicesFound[i].getDeviceId(),
                            string.Empty,
                            Adapter.AdapterType,
                            devicesFound[i].getDescription());
                        }

                        devicesFoundCopy.Add(scannedDeviceBusId);
                    }

                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() => { UpdateScannedDevices(devicesFoundCopy); }),
                        new object[] { });
                    break;

                case Nlc.BusScanInfo.Finished:
                    // not used
                    break;
                default: break;
            }

            // A non-empty result tells the scan to stop, and the default ResultVoid lets it
            // continue. Example: after ScanBusDevicesStop sets abortScanning, the next callback
            // returns the abort result.
            return abortScanning ? new Nlc.ResultVoid(Resources.CommService_ScanEventHandler_Abort) : new Nlc.ResultVoid();
        }

        private void UpdateScannedDevices(Collection<ScannedDeviceBusId> devicesFound)
        {
            // Example: with two entries shown and five in devicesFound, indices 2 to 4 are added.
            // A shorter list adds nothing, and existing entries are never replaced or removed
            // here.
            for (int i = scannedBusIds.Count; i < devicesFound.Count; i++)
            {
                scannedBusIds.Add(devicesFound[i]);
            }
        }

        private void StopScanningThread()
        {
            if (scanningThread != null)
            {
                abortScanning = true;
                // When reached from the final post of ScanningThread, the thread has already
                // queued its last work, so the join only waits for it to leave.
                scanningThread.Join();
                scanningThread = null;
                NotifyPropertyChanged(nameof(Scanning));
            }
        }

        private void ScanningThread()
        {
            // Stays null when ScanBus throws, which leaves an empty final list.
            Nlc.DeviceIdVector devicesFound = null;
            bool ioError = false;
            try
            {
                devicesFound = Adapter.ScanBus(ScanEventHandler);
            }
            catch (PnDCommException commException)
            {
                // Only BusUnavailable is remembered. Other PnDCommException codes end the scan
                // with an empty result, and other exception types are not caught here.
                if (commException.ErrorCode == Nlc.NlcErrorCode.BusUnavailable)
                {
                    ioError = true;
                }
            }

            // The final list is copied on this thread so that the UI post does not read the
            // library vector.
            Collection<ScannedDeviceBusId> devicesFoundCopy = new();
            int i = 0;
            if (devicesFound != null)
            {
                for (; i < devicesFound.Count; ++i)
                {
                    ScannedDeviceBusId scannedDeviceBusId;
                    byte[] extraId = devicesFound[i].getExtraId().ToArray();
                    if (
                        (Adapter.AdapterType == BusType.RESTFUL
                        || Adapter.AdapterType == BusType.MODBUS_TCP)
                        && extraId.Length == 6)
                    {
                        scannedDeviceBusId = new ScannedDeviceBusId(
                        devicesFound[i].getDeviceId(),
                        BusAddressConverter.MacAddressToString(extraId),
                        Adapter.AdapterType,
                        devicesFound[i].getDescription());
                    }
                    else
                    {
                        scannedDeviceBusId = new ScannedDeviceBusId(
                        devicesFound[i].getDeviceId(),
                        string.Empty,
                        Adapter.AdapterType,
                        devicesFound[i].getDescription());
                    }

                    devicesFoundCopy.Add(scannedDeviceBusId);
                }
            }

            // Merging, joining, notifying and, after an I/O error, disconnecting all run in one UI
            // post and in this order, so ScanFinished handlers see the complete list with Scanning
            // already false.
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    UpdateScannedDevices(devicesFoundCopy);

                    StopScanningThread();
                    ScanFinished?.Invoke();
                    if (ioError) // USED FOR MODBUS RTU (handling error in other threads was causing crashes)
                    {
                        DisconnectAdapter();
                        ScanAdapters();
                    }
                }),
                new object[] { });
        }

        #endregion ScanBus

        /// <summary>
        /// Private class, access to values, functions over the adapter.
        /// One SystemDevice has a unique DeviceHandle
        /// </summary>
        private sealed class SystemDevice : ISystemDevice, IEmergencyStoppable, IObjectDictionaryComm, INotifyPropertyChanged, IDisposable
        {
            /// <summary>
            /// The scheduler sleeps at most 1000 ms between passes, even when no collection is due.
            /// </summary>
            private const long MaxSchedulerInterval = 1000L;

            /// <summary>
            /// Normal-priority collection intervals are rounded up to multiples of this value.
            /// </summary>
            private const long MinSchedulerInterval = 50L;

            /// <summary>
            /// Lock object when changing the state of the connection.
            /// </summary>
            private readonly object _lock = new();

            private readonly INanolibTranslationService nanolibTranslationService = IocHandler.Instance.ServiceProvider.GetRequiredService<INanolibTranslationService>();

            /// <summary>
            /// Serializes the single adapter reads and writes of this device that lock it; _lock
            /// guards the connection and communication state instead.
            /// </summary>
            private readonly object _adaptorLock = new();

            /// <summary>
            /// Guards scheduledCommObjectEntries and the queue reset against concurrent use by the
            /// scheduler thread and by callers that add or remove collections.
            /// </summary>
            private readonly object schedulerLock = new();

            /// <summary>
            /// The owning service; connect also locks this object while it copies
            /// IsAdapterConnected and Adapter.
            /// </summary>
            private readonly CommService _deviceController;

            /// <summary>
            /// Three queues feed the executor: writes are taken first, then high-priority reads,
            /// then normal reads. Every enqueue is paired with one release of _communicationJobs.
            /// </summary>
            private readonly CommQueue _readQueue = new();

            private readonly CommQueue _highPriorityReadQueue = new();

            private readonly CommQueue _writeQueue = new();

            /// <summary>
            /// Shared collection of polled status objects (error code, status word and, when
            /// present, NanoJ status), registered globally under a key built from Id.GetHashCode().
            /// </summary>
            private readonly CommObjectEntryCollection _commEntriesCommonObjects;

            private readonly ICloudAssetService _assetService = IocHandler.Instance.ServiceProvider.GetRequiredService<ICloudAssetService>();

            private readonly SettingsService _settingsService = IocHandler.Instance.ServiceProvider.GetRequiredService<SettingsService>();

            private readonly IDialogService _dialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogService>();

            private readonly DeviceErrorsService _deviceErrorService =
                IocHandler.Instance.ServiceProvider.GetRequiredService<DeviceErrorsService>();

            /// <summary>
            /// Time base for collection timestamps; restarted when the scheduler starts and reset
            /// when communication stops.
            /// </summary>
            private readonly Stopwatch schedulerStopwatch = new();

            /// <summary>
            /// Counts pending jobs. It starts at zero, so the executor blocks until the first
            /// queued entry or a stop request.
            /// </summary>
            private readonly SemaphoreSlim _communicationJobs = new(0);

            private readonly Collection<CommObjectEntryCollection> scheduledCommObjectEntries = new();

            /// <summary>
            /// Auto-reset event the scheduler sleeps on; Set wakes it early when a collection is
            /// added or communication stops.
            /// </summary>
            private readonly EventWaitHandle schedulerWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

            /// <summary>
            /// Bound to ReadObjectCollection and WriteObjectCollection in the constructor and
            /// handed to TryToDequeueAndExecute.
            /// </summary>
            private readonly CommunicationOperation readingDelegate;

            private readonly CommunicationOperation writingDelegate;

            private CommService.SystemCommunicationState communicationState = CommService.SystemCommunicationState.Stopped;

            private Thread readSchedulerThread;

            private Thread communicationThread;

            /// <summary>
            /// Set from outside through SetObjectDictionaryAccessor. WriteObject, WriteObjectEx and
            /// WriteObjectDictionaryBytes dereference it without a null check, so it must be set
            /// before any of them is called.
            /// </summary>
            private ObjectDictionaryAccessor dictionaryAccessor;

            /// <summary>
            /// Copied from the service at connect time and set back to null after a disconnect or a
            /// failed connect; device reads and writes require it.
            /// </summary>
            private IBusAdapter _adapter;

            /// <summary>
            /// Handle returned by AddDevice; it is valid from a successful connect until the
            /// DisconnectDevice and RemoveDevice pair.
            /// </summary>
            private Nlc.DeviceHandle deviceHandle;

            /// <summary>
            /// The library's full text form of the device id, used to recognise messages about this
            /// device.
            /// </summary>
            private string _deviceIdForLogMessages;

            /// <summary>
            /// Only the numeric device id as text, compared with the Device field of incoming log
            /// items.
            /// </summary>
            private string _deviceId = string.Empty;

            /// <summary>
            /// Number of consecutive timeout or protocol errors. Each successful read or write
            /// resets it, and the third error in a row disconnects the device.
            /// </summary>
            private int timeoutErrorCounter;

            /// <summary>
            /// Static, so all devices share one accessor; the first device constructed fetches it.
            /// </summary>
            private static Nlc.NanoLibAccessor _nanolibAccessor;

            private bool _statusPollingActive = true;

            private ushort _pollingInterval = DefaultPollingInterval;

            /// <summary>
            /// Empty until a connect reads the device UID.
            /// </summary>
            public byte[] Uid { get; private set; } = Array.Empty<byte>();

            /// <summary>
            /// Default polling interval in milliseconds, declared as byte and widened when it is
            /// assigned to the ushort interval.
            /// </summary>
            private const byte DefaultPollingInterval = 200;
            private TraceLogCallback _callbackTraceLog;

            /// <summary>
            /// Positions of the polled objects inside _commEntriesCommonObjects, set by
            /// CommonObjectsCollectionUpdate; a NanoJ index of -1 means that object is absent and
            /// not polled.
            /// </summary>
            private int _actualErrorCodeObjIndex;
            private int _nanoJObjIndex;
            private int _statusWordObjIndex;

            private ushort _actualErrorCode;

            private int _nanoJStatus;

            private ushort _statusWord;

            private sbyte firmwareSamplerSupported = -1; // -1: unknown. Otherwise 0 = false, 1 = true

            /// <summary>
            /// The polling properties are set before _commEntriesCommonObjects exists, which is why
            /// CommonObjectsCollectionUpdate returns early while it is null. Id is created before
            /// the common collection because the collection key uses Id's hash code, and the
            /// dictionary is loaded before the last update so the polled objects can be looked up.
            /// </summary>
            public SystemDevice(CommService deviceController, DeviceDescriptor deviceDescriptor, string odXML = null)
            {
                StatusPollingActive = true;
                PollingInterval = DefaultPollingInterval;
                try
                {
                    // Only admin mode reads the interval from settings. A value that does not
                    // parse as ushort keeps the default, and a missing setting throws
                    // ArgumentException, which is logged below.
                    if (AppConfig.IsAdminMode)
                    {
                        if (ushort.TryParse(_settingsService[SettingsOptionKeys.PollingInterval].ToString(), out ushort pollingInterval))
                        {
                            PollingInterval = pollingInterval;
                        }
                    }
                    else
                    {
                        PollingInterval = DefaultPollingInterval;
                    }
                }
                catch (ArgumentException)
                {
                    Serilog.Log.Warning("Polling setting is missing! Using default value");
                }

                // The messenger holds this device weakly, and Dispose unregisters it. The int
                // value is cast unchecked, so 70000 becomes 70000 − 65536 = 4464 and −1 becomes
                // 65535.
                CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Register<SettingsOptionChangedMessage<int>>(this, (recipient, message) =>
                {
                    if (message.Key == SettingsOptionKeys.PollingInterval)
                    {
                        PollingInterval = (ushort)message.Value;
                    }
                });

                if (_nanolibAccessor == null)
                {
                    _nanolibAccessor = Nlc.Nanolib.getNanoLibAccessor();
                }

                Id = new SystemDeviceBusId(deviceController, deviceDescriptor, this);
                _deviceController = deviceController;

                // The global registry hands out the collection by a key built from
                // Id.GetHashCode(), and Dispose removes it with the same key. The handler is
                // removed before being added, so it is attached once even if the registry returns
                // a collection already in use.
                _commEntriesCommonObjects = GlobalCurrentValueCommObjectEntryCollection.Instance.GetCollectionFromId("CommonObjects-" + Id.GetHashCode());
                _commEntriesCommonObjects.OnOperationCompleted -= CommonCommObjectsOnOperationCompleted;
                _commEntriesCommonObjects.OnOperationCompleted += CommonCommObjectsOnOperationCompleted;

                // A non-empty XML marks the dictionary as custom; an empty one makes
                // SetObjectDictionary load the project dictionary.
                SetObjectDictionary(odXML, !string.IsNullOrEmpty(odXML));

                readingDelegate = ReadObjectCollection;
                writingDelegate = WriteObjectCollection;

                // While the device is disconnected this only fills the collection, because
                // AddCommObjectEntryCollection refuses to schedule anything before
                // ConnectedToFirmware.
                CommonObjectsCollectionUpdate();
            }

            public event SystemDeviceCommException CommException;

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Gets Device Bus Id.
            /// </summary>
            public ISystemDeviceBusId Id { get; private set; }

            /// <summary>
            /// Gets Device Sampler.
            /// </summary>
            public IDeviceSampler Sampler
            {
                get
                {
                    // Without an adapter there is no device handle to sample, so null is returned.
                    if (_adapter == null)
                    {
                        return null;
                    }
                    return _adapter.GetDeviceSampler(deviceHandle);
                }
            }

            /// <summary>
            /// Use after Sampler has been used, to free all resources allocated for the sampler (heap memory).
            /// </summary>
            public void FreeSampler()
            {
                _adapter?.FreeDeviceSampler(deviceHandle);
            }

            /// <summary>
            /// Gets Device's object dictionary.
            /// </summary>
            public ObjectDictionary DeviceDictionary { get; private set; }

            /// <summary>
            /// Sets device's object dictionary from a custom XML.
            /// </summary>
            /// <param name="odXML">Object dictionary XML</param>
            public void SetObjectDictionary(string odXML = null, bool isCustomOD = false)
            {
                // The dictionary comes from the project's shared bytes when no XML is given;
                // otherwise the given XML is encoded as UTF-8 and loaded with the custom flag set.
                var projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();

                if (string.IsNullOrEmpty(odXML))
                {
                    DeviceDictionary = new ObjectDictionary(projectService.ObjectDictionaryBytes, this, false);
                }
                else
                {
                    var bytes = System.Text.Encoding.UTF8.GetBytes(odXML);
                    DeviceDictionary = new ObjectDictionary(bytes, this, true);
                }

                // SupportedModes is first taken from the dictionary default of 0x6502:00 and later
                // overwritten by the live value read during connect. Only the first default value
                // is used, and a value that doesn't parse as int yields 0.
                if (DeviceDictionary.IsObjectExist(OdAddress.SupportedDriveModes_x6502_x00.Index, OdAddress.SupportedDriveModes_x6502_x00.SubIndex))
                {
                    var values = DeviceDictionary.GetObject(
                        OdAddress.SupportedDriveModes_x6502_x00.Index,
                        OdAddress.SupportedDriveModes_x6502_x00.SubIndex).DefaultValues;

                    if (values.Values.Count > 0)
                    {
                        int.TryParse(values.Values.ToList()[0], out int supportedModes);
                        SupportedModes = supportedModes;
                    }
                }

                // Rebuilds the polled common objects against the new dictionary, so the NanoJ
                // status object is added or dropped depending on whether the new dictionary
                // contains it.
                CommonObjectsCollectionUpdate();
                NotifyPropertyChanged(nameof(DeviceDictionary));
            }

            /// <summary>
            /// Reboot the device immediately
            /// </summary>
            /// <param name="timeOut">The time in ms until the device will be rebooted.</param>
            public bool Reboot(uint timeOut)
            {
                // Reboot requires a firmware connection; bootloader and disconnected devices get
                // false.
                if (ConnectionState != Nlc.DeviceConnectionStateInfo.Connected)
                {
                    return false;
                }

                try
                {
                    // old reboot on connected firmware
                    if ((int)ReadObject(OdAddress.BootloaderAndRebootSettings_x2800_x00.Index, OdAddress.BootloaderAndRebootSettings_x2800_x00.SubIndex) < 2)
                    {
                        // Example: 300 ms rounds up to 1 s, 2500 ms to 3 s, and 0 stays 0;
                        // anything above 9000 ms is capped at 9 s because the delay travels as one
                        // digit.
                        timeOut = (timeOut + 999) / 1000; // round up to seconds
                        if (timeOut > 9)
                        {
                            timeOut = 9;
                        }

                        // "rst" followed by the delay in seconds as ASCII digit
                        WriteObject(OdAddress.RebootCommand_x2800_x01.Index, OdAddress.RebootCommand_x2800_x01.SubIndex, (int)(0x747372u + ((timeOut + '0') << 24)));
                    }
                    else
                    {
                        // When 0x2800:00 reads 2 or more, the delay is written unchanged in
                        // milliseconds before the command value.
                        WriteObject(OdAddress.RebootDelayTimeInMs_x2800_x02.Index, OdAddress.RebootDelayTimeInMs_x2800_x02.SubIndex, timeOut);
                        WriteObject(OdAddress.RebootCommand_x2800_x01.Index, OdAddress.RebootCommand_x2800_x01.SubIndex, OdAddress.MagicNumber_BOOT_x746F6F62);
                    }

                    return true;
                }
                catch
                {
                    // Any exception, including a failed read of 0x2800:00, is reported as false.
                    return false;
                }
            }

            /// <summary>
            /// Adds an object entry list of objects which will be read or written by the NanoLib
            /// The NanoLib has a dedicated interval in which it reads or writes the OD entries in that collection
            /// </summary>
            /// <param name="objectEntryCollection"></param>
            /// <param name="interval">interval in ms, how often the objects should be updated</param>
            /// <returns>false if the collection is already added</returns>
            public bool AddCommObjectEntryCollection(CommObjectEntryCollection objectEntryCollection, long interval)
            {
                // Reset runs first, even when the collection is then refused.
                objectEntryCollection.Reset();

                // High-priority collections keep their interval exactly; normal ones are rounded
                // up to a multiple of 50 ms. Examples: 120 → 3 × 50 = 150, 200 → 200, 0 → 1 × 50 =
                // 50, and −100 → −1 × 50 = −50, which the minimum check lifts to 50.
                if (!objectEntryCollection.IsHighPriority)
                {
                    // Round the interval up to a multiple of the minimum scheduler interval.
                    interval = (interval + MinSchedulerInterval - 1) / MinSchedulerInterval;
                    if (interval == 0)
                    {
                        interval = 1;
                    }

                    interval *= MinSchedulerInterval;

                    // if the interval is lower than the minimum, set it to the minimum
                    if (interval < MinSchedulerInterval)
                    {
                        interval = MinSchedulerInterval;
                    }
                }


                // The interval and timestamp are stored before the duplicate check, so adding a
                // collection that is already scheduled still updates its interval and restarts its
                // period.
                objectEntryCollection.Interval = interval;

                // initialize the timestamp with the current timestamp
                objectEntryCollection.Timestamp = schedulerStopwatch.ElapsedMilliseconds;

                // A collection offered while the device is not ConnectedToFirmware is refused and
                // not remembered. Collections already scheduled stay in the list across a
                // disconnect; ResetCommunicationObjects only zeroes their timestamps.
                lock (_lock)
                {
                    if (SystemConnectionState == SystemConnectionState.ConnectedToFirmware)
                    {
                        lock (schedulerLock)
                        {
                            if (this.scheduledCommObjectEntries.Contains(objectEntryCollection))
                            {
                                return false; // duplicate collection
                            }

                            this.scheduledCommObjectEntries.Add(objectEntryCollection);
                        }

                        schedulerWaitHandle.Set(); // trigger a recalculation of the next scheduled update time.
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Removes the collection from the schedule and from its matching pending queue, so a
            /// queued read is dropped too. A collection that was only queued through
            /// ReadCommObjects and never scheduled is not taken out of the queue.
            /// </summary>
            public bool RemoveCommObjectEntryCollection(CommObjectEntryCollection objectEntryCollection)
            {
                bool removeCommObjectEntryCollection;
                lock (schedulerLock)
                {
                    removeCommObjectEntryCollection = this.scheduledCommObjectEntries.Remove(objectEntryCollection);
                    if (removeCommObjectEntryCollection)
                    {
                        if (objectEntryCollection.IsHighPriority)
                        {
                            this._highPriorityReadQueue.Remove(objectEntryCollection);
                        }
                        else
                        {
                            this._readQueue.Remove(objectEntryCollection);
                        }
                    }
                }

                return removeCommObjectEntryCollection;
            }

            /// <summary>
            /// Queues a collection of objects to be read once.
            /// </summary>
            /// <param name="objectEntryCollection"></param>
            /// <returns>false if the communication is not running</returns>
            public bool ReadCommObjects(CommObjectEntryCollection objectEntryCollection)
            {
                // One-shot reads are accepted only while the threads are Started; the executor
                // takes at most one entry from each queue per released permit.
                lock (_lock)
                {
                    if (communicationState == CommService.SystemCommunicationState.Started)
                    {
                        objectEntryCollection.Reset();
                        _readQueue.Enqueue(objectEntryCollection);
                        _communicationJobs.Release();
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Queues a collection of objects to be written once.
            /// </summary>
            /// <param name="objectEntryCollection"></param>
            /// <returns>false if the communication is not running</returns>
            public bool WriteCommObjects(CommObjectEntryCollection objectEntryCollection)
            {
                // Queued writes are taken before any reads on the executor's next pass, and also
                // between the addresses of a read collection that is running.
                lock (_lock)
                {
                    if (communicationState == CommService.SystemCommunicationState.Started)
                    {
                        objectEntryCollection.Reset();
                        _writeQueue.Enqueue(objectEntryCollection);
                        _communicationJobs.Release();
                        return true;
                    }
                }

                return false;
            }

            public void SetObjectDictionaryAccessor(ObjectDictionaryAccessor accessor)
            {
                this.dictionaryAccessor = accessor;
            }

            /// <summary>
            /// Reads an object from the device
            /// </summary>
            /// <param name="index">Object index</param>
            /// <param name="subIndex">Object subindex</param>
            /// <returns>object value</returns>
            public long ReadObject(ushort index, byte subIndex)
            {
                // The call goes straight to the adapter on the caller's thread without the queues;
                // _adaptorLock keeps it from overlapping other locked adapter calls of this
                // device.
                lock (_adaptorLock)
                {
                    return _adapter.ReadObject(deviceHandle, index, subIndex);
                }
            }

            /// <summary>
            /// fast lookup table for the decoding of bit 8-23 of the subindex 255 of an object
            /// </summary>
            private readonly Dictionary<ushort, ObjectEntryDataType> OdDataTypes = new()
            {
                // stored schema of the datatype bits
                // ----TTTT BRRLLLLL
                // => shifted so the datatype is aligned with the LSB
                // so there usable combinations:
                // ----TTTT
                {0x01, ObjectEntryDataType.BOOLEAN}, // type
                {0x02, ObjectEntryDataType.I8}, // type
                {0x03, ObjectEntryDataType.I16}, // type
                {0x04, ObjectEntryDataType.I32}, // type
                {0x05, ObjectEntryDataType.U8}, // type
                {0x06, ObjectEntryDataType.U16}, // type
                {0x07, ObjectEntryDataType.U32}, // type
                {0x08, ObjectEntryDataType.REAL32}, // type
                {0x09, ObjectEntryDataType.VS}, // type
                {0x0a, ObjectEntryDataType.OS}, // type
                {0x0f, ObjectEntryDataType.DOMAIN}, // type
            };

            /// <summary>
            /// Keys missing from OdDataTypes yield default(ObjectEntryDataType).
            /// </summary>
            private ObjectEntryDataType GetOdDataType(ushort bits8to23)
            {
                if (!this.OdDataTypes.TryGetValue(bits8to23, out var dataType))
                {
                    dataType = default;
                }

                return dataType;
            }

            public ObjectEntryDataType ReadDataType(ushort index, bool canThrow = false)
            {
                // Subindex 255 is read as a 32-bit value, and its bytes 1 and 2 (little-endian on
                // x86 and x64) form bits 8 to 23. Example: a raw 0x00000700 gives bytes 00 07 00
                // 00, so bits8to23 is 0x0007, which maps to U32. Library errors are logged and
                // answered with U32 unless canThrow is set; other exception types propagate.
                try
                {
                    // read 32bit entry at subindex 255

                    ushort bits8to23 = BitConverter.ToUInt16(BitConverter.GetBytes((uint)this.ReadObject(index, 255))[1..3]);
                    return this.GetOdDataType(bits8to23);
                }
                catch (PnDCommException exception)
                {
                    Serilog.Log.Error(exception, "SystemDevice.ReadDataType");
                    if (canThrow)
                    {
                        throw;
                    }

                    return ObjectEntryDataType.U32;
                }
            }

            /// <summary>
            /// Check if a object exists on the device
            /// </summary>
            /// <param name="index"></param>
            /// <param name="subindex"></param>
            /// <returns></returns>
            public bool ObjectExistsOnDevice(ushort index, byte subindex)
            {
                // Existence is tested by a real read. Only ODDoesNotExist means absent; any other
                // error, such as a timeout, is rethrown so that it is not taken for absence.
                try
                {
                    this.ReadObject(index, subindex);
                    return true;
                }
                catch (PnDCommException ex)
                {
                    if (ex.ErrorCode == Nlc.NlcErrorCode.ODDoesNotExist)
                    {
                        return false;
                    }
                    throw;
                }
            }

            /// <summary>
            /// Reads a string from the device
            /// </summary>
            /// <param name="index"></param>
            /// <param name="subIndex"></param>
            /// <returns></returns>
            public string ReadString(ushort index, byte subIndex)
            {
                // Same locking and direct adapter path as ReadObject, for visible-string objects.
                lock (_adaptorLock)
                {
                    return _adapter.ReadString(deviceHandle, index, subIndex);
                }
            }

            /// <summary>
            /// Read a byte array from the device
            /// </summary>
            /// <param name="index"></param>
            /// <param name="subIndex"></param>
            /// <returns>returns the byte array</returns>
            public byte[] ReadBytes(ushort index, byte subIndex)
            {
                lock (_adaptorLock)
                {
                    return _adapter.ReadBytes(deviceHandle, index, subIndex);
                }
            }

            /// <summary>
            /// Write a value to an object
            /// </summary>
            /// <param name="index"></param>
            /// <param name="subIndex"></param>
            /// <param name="value"></param>
            public bool WriteObject(ushort index, byte subIndex, long value)
            {
                // Three outcomes are possible. Objects outside the accessor's registry are written
                // with a length read from the device, and any exception propagates. Registered
                // objects that GetObject resolves are written with their OD bit length, and
                // failures are logged as false. Registered objects it cannot resolve are logged as
                // false.
                if (!dictionaryAccessor.IsObjectInRegistry(index, subIndex)) // objects which are not in the accessors registry, which means, its not a common comm object or specific comm object
                {
                    // Each such write costs an extra device read of subindex 255, and ReadDataType
                    // falls back to U32 if that read fails.
                    byte dataLength = ValueConverter.GetDataTypeLength(ReadDataType(index));
                    lock (_adaptorLock)
                    {
                        _adapter.WriteObject(deviceHandle, index, subIndex, value, dataLength);
                    }

                    // This path returns before CheckUnitChanged and the reboot handling below, so
                    // unit objects and the reboot command written here raise no event and start no
                    // reconnect.
                    return true;
                }

                ObjectSubEntryBase odElm = dictionaryAccessor.GetObject(index, subIndex);
                if (odElm != null)
                {
                    try
                    {
                        lock (_adaptorLock)
                        {
                            _adapter.WriteObject(deviceHandle, index, subIndex, value, (uint)odElm.BitLength);
                        }
                    }
                    catch (Exception exception)
                    {
                        Serilog.Log.Error(
                        exception,
                        string.Format(Resources.SystemDevice_WriteObject_Fail_to_write_object__0x_0_X__0x_1_X___value___2_, index, subIndex, value));
                        return false;
                    }
                }
                else
                {
                    Serilog.Log.Error(string.Format(Resources.SystemDevice_WriteObject_Unable_to_write_non_existing_object__0x_0_X__0x_1_X___value___2_, index, subIndex, value));
                    return false;
                }

                // The unit event and the reboot reconnect run only after a successful write of a
                // registered object.
                CheckUnitChanged(index, subIndex);
                DisconnectOnRestartAndReconnect(index, subIndex, value);

                return true;
            }

            /// <summary>
            /// Unlike WriteObject, nothing is caught here: adapter failures propagate, and an
            /// object missing from the accessor throws ArgumentException. The unit check and the
            /// reboot handling run while _adaptorLock is held.
            /// </summary>
            public void WriteObjectEx(ushort index, byte subIndex, long value)
            {
                ObjectSubEntryBase odElm = dictionaryAccessor.GetObject(index, subIndex);

                if (odElm != null)
                {
                    lock (_adaptorLock)
                    {
                        _adapter.WriteObject(deviceHandle, index, subIndex, value, (uint)odElm.BitLength);
                        CheckUnitChanged(index, subIndex);
                        DisconnectOnRestartAndReconnect(index, subIndex, value);
                    }
                }
                else
                {
                    throw new ArgumentException(string.Format(
                        Resources.SystemDevice_WriteObjectEx_Unable_to_write_object_not_included_in_the_OD_XML__0x_0_X__0x_1_X___value___2_,
                        index, subIndex, value));
                }
            }

            /// <summary>
            /// Writes the object's dictionary value (string or int) to the device OD registry.
            /// </summary>
            /// <param name="index"></param>
            /// <param name="subIndex"></param>
            /// <param name="bytes"></param>
            /// <returns>false if the attempted to write a value with zero length of the sub-index doesnt exist, true if it was written successfully or there was an error</returns>
            public bool WriteObjectDictionaryBytes(ushort index, byte subIndex, byte[] bytes)
            {
                // Null or empty input is rejected before any device access.
                if (bytes == null || bytes.Length == 0)
                {
                    return false;
                }

                // For REST devices the bytes are reversed in place, so the caller's array changes.
                // Example: {1, 2, 3} becomes {3, 2, 1}.
                if (Id.BusType == BusType.RESTFUL)
                {
                    List<byte> reversedBytes = bytes.Reverse<byte>().ToList();
                    for (int i = 0; i < reversedBytes.Count(); i++)
                    {
                        bytes[i] = reversedBytes[i];
                    }
                }

                // check if the object exists in the OD
                if (dictionaryAccessor.GetObject(index, subIndex) != null)
                {
                    // Only objects present in the accessor are written; a write exception is
                    // logged and gives false. This path runs CheckUnitChanged but not the reboot
                    // reconnect.
                    try
                    {
                        lock (_lock)
                        {
                            _adapter.WriteBytes(deviceHandle, index, subIndex, bytes);
                        }
                    }
                    catch (Exception exception)
                    {
                        Serilog.Log.Error(
                        exception,
                        string.Format(Resources.SystemDevice_WriteObject_Fail_to_write_object__0x_0_X__0x_1_X___value___2_, index, subIndex, string.Concat(bytes)));
                        return false;
                    }
                }
                else
                {
                    Serilog.Log.Error(string.Format(Resources.SystemDevice_WriteObject_Unable_to_write_non_existing_object__0x_0_X__0x_1_X___value___2_, index, subIndex, string.Concat(bytes)));
                    return false;
                }

                CheckUnitChanged(index, subIndex);
                return true;
            }

            /// <summary>
            /// Writes into an element in the object dictionary and handles errors, resets errors.
            /// </summary>
            /// <param name="elm"></param>
            /// <returns></returns>
            public bool WriteObjectDictionaryElement(IObjectDictionaryElement elm, long value)
            {
                // Both overloads share one implementation. On success it clears the element's OD
                // errors and warnings; on failure it records an error or warning on the element.
                return WriteObjectDictionaryElementInternal(elm, value);
            }

            public bool WriteObjectDictionaryElement(IObjectDictionaryElement elm, byte[] bytes)
            {
                return WriteObjectDictionaryElementInternal(elm, bytes);
            }

            /// <summary>
            /// Returns false when the object is missing from DeviceDictionary. When communication
            /// is not Started, false is returned without waiting, yet the unit check and reboot
            /// handling below still run.
            /// </summary>
            public bool WriteObjectAsync(ushort index, byte subIndex, int value)
            {
                ObjectSubEntryBase odElm = DeviceDictionary.GetObject(index, subIndex);
                if (odElm != null)
                {
                    CommObjectEntryCollection odElmCollection = GlobalCurrentValueCommObjectEntryCollection.Instance.GetCollectionFromId("WriteObjectAsync-" + Id.GetHashCode());
                    // The object is added to the fresh collection as entry 0, and SetValueFromInt
                    // loads the value into it for WriteObjectCollection to send.
                    odElmCollection.AddSimpleReadCommand(odElm);
                    odElmCollection[0].SetValueFromInt(value);
                    bool ret = WriteCommObjects(odElmCollection);
                    if (ret)
                    {
                        // Blocks until the executor has written the collection.
                        odElmCollection.Wait();
                    }

                    // The shared collection is removed also when the write was not queued, so the
                    // next call starts from an empty collection.
                    GlobalCurrentValueCommObjectEntryCollection.Instance.RemoveCollectionById("WriteObjectAsync-" + Id.GetHashCode());

                    CheckUnitChanged(index, subIndex);
                    DisconnectOnRestartAndReconnect(index, subIndex, value);
                    return ret;
                }

                return false;
            }

            /// <summary>
            /// Only a write of the boot value to the reboot command does anything. The work runs on
            /// the thread pool, so the writer is not held up. Disconnect clears AutoConnect and
            /// starts the disconnect, the 2 s delay gives it time to finish, and ConnectSync
            /// reconnects and turns AutoConnect back on. If the device is not yet Disconnected
            /// after 2 s, ConnectPrivate only re-sends notifications.
            /// </summary>
            private void DisconnectOnRestartAndReconnect(ushort index, byte subIndex, long value)
            {
                _ = Task.Run(async () =>
                {
                    // Reboot set and auto reconnect
                    if (index == OdAddress.RebootCommand_x2800_x01.Index &&
                        subIndex == OdAddress.RebootCommand_x2800_x01.SubIndex &&
                        value == OdAddress.MagicNumber_BOOT_x746F6F62)
                    {
                        Disconnect();
                        await Task.Delay(2000);
                        ConnectSync();
                    }
                });
            }

            public void UpdateFirmware(byte[] firmwareData, TransferUpdateEventHandler transferUpdateEventHandler)
            {
                _adapter.UpdateFirmware(deviceHandle, firmwareData, transferUpdateEventHandler);
                // The connection state is read again after the transfer; assigning it starts or
                // stops the polling threads to match.
                ConnectionState = _adapter.GetDeviceConnectionState(deviceHandle);
            }

            public void UpdateBootloader(byte[] bootloaderData, TransferUpdateEventHandler transferUpdateEventHandler)
            {
                _adapter.UpdateBootloader(deviceHandle, bootloaderData, transferUpdateEventHandler);
                ConnectionState = _adapter.GetDeviceConnectionState(deviceHandle);
            }

            public void UpdateNanoJ(byte[] nanoJData, TransferUpdateEventHandler transferUpdateEventHandler)
            {
                _adapter.UploadNanoJ(deviceHandle, nanoJData, transferUpdateEventHandler);
                ConnectionState = _adapter.GetDeviceConnectionState(deviceHandle);
            }
            public string GetBusDeviceState()
            {
                try
                {
                    // Library errors are logged and turned into an empty string; other exception
                    // types propagate.
                    return _adapter.GetBusDeviceState(deviceHandle);
                }
                catch (PnDCommException ex)
                {
                    Serilog.Log.Error(ex, "Get GetBusDeviceState resulted in error -  {Ex}", ex);
                    return string.Empty;
                }
            }

            public void SetBusDeviceState(string busState)
            {
                _adapter.SetBusDeviceState(deviceHandle, busState);
            }

            /// <summary>
            /// Unregistering comes first so that settings messages no longer reach a device that is
            /// being torn down.
            /// </summary>
            public void Dispose()
            {
                CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Unregister<SettingsOptionChangedMessage<int>>(this);

                Disconnect();
                // Disconnect starts work only from a connected state and returns at once while a
                // connect is still running, so it is repeated every 10 ms until the device reports
                // Disconnected; this call blocks until then.
                while (true)
                {
                    if (SystemConnectionState == SystemConnectionState.Disconnected)
                    {
                        break;
                    }

                    Thread.Sleep(10);
                    Disconnect();
                }

                // The semaphore is disposed and the shared collection removed only after the
                // threads that use them have stopped.
                _communicationJobs.Dispose();
                scheduledCommObjectEntries.Clear();
                GlobalCurrentValueCommObjectEntryCollection.Instance.RemoveCollectionById("CommonObjects-" + Id.GetHashCode());
            }

            private bool WriteObjectDictionaryElementInternal(IObjectDictionaryElement elm, object value)
            {
                // Null or an empty byte array is refused before any device access. The public
                // overloads pass only long or byte[].
                if (value == null || (value is byte[] emptyBytes && emptyBytes.Length == 0))
                {
                    return false;
                }

                try
                {
                    if (value is long longValue)
                    {
                        lock (_lock)
                        {
                            _adapter.WriteObject(deviceHandle, elm.Index, elm.SubIndex, longValue, (uint)ValueConverter.GetDataTypeLength(elm.ValueType));
                        }
                    }
                    else if (value is byte[] bytes)
                    {
                        lock (_adaptorLock)
                        {
                            _adapter.WriteBytes(deviceHandle, elm.Index, elm.SubIndex, bytes);
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Unsupported value type for WriteObjectDictionaryElementInternal");
                    }

                    // Success clears only the OD error and warning groups on the element.
                    elm.ClearErrors(PnDErrorGroups.OdErrors);
                    elm.ClearWarnings(PnDWarningGroups.OdWarnings);
                }
                catch (PnDCommException exception)
                {
                    // On a type mismatch the element's data type is refreshed from subindex 255 so
                    // that a retry uses the device's type; the element still gets its error from
                    // the handler below.
                    if (exception.ErrorCode == Nlc.NlcErrorCode.ODTypeMismatch)
                    {
                        // Refresh the data type from the device.
                        elm.ValueType = ReadDataType(elm.Index);
                    }

                    HandleWriteObjectException(exception, elm);
                    return false;
                }
                catch (Exception exception)
                {
                    // Exceptions from outside the library are only logged, and the element keeps
                    // its earlier errors.
                    Serilog.Log.Error(
                        exception,
                        string.Format(Resources.SystemDevice_WriteObject_Fail_to_write_object__0x_0_X__0x_1_X___value___2_, elm.Index, elm.SubIndex, elm.GetValueAsInt()));
                    return false;
                }

                CheckUnitChanged(elm.Index, elm.SubIndex);
                // Only long values are checked for the reboot reconnect; byte writes never trigger
                // it.
                if (value is long writtenValue)
                {
                    DisconnectOnRestartAndReconnect(elm.Index, elm.SubIndex, writtenValue);
                }

                return true;
            }

            private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            #region Polling

            /// <summary>
            /// Called by StopCommunicationThreads after both threads are joined. Pending
            /// collections are marked completed without any I/O, and leftover permits are drained
            /// so the next executor does not start with stale jobs.
            /// </summary>
            private void ResetCommunicationObjects()
            {
                lock (schedulerLock)
                {
                    CommObjectEntryCollection collection;
                    while (_readQueue.TryDequeue(out collection))
                    {
                        collection.OperationCompleted();
                    }

                    while (_writeQueue.TryDequeue(out collection))
                    {
                        collection.OperationCompleted();
                    }

                    while (_highPriorityReadQueue.TryDequeue(out collection))
                    {
                        collection.OperationCompleted();
                    }

                    // empty the semaphore
                    while (this._communicationJobs.Wait(0))
                    {
                    }

                    // Scheduled collections are kept, but their timestamps are set to zero; with
                    // the stopwatch restarted, each one becomes due one interval after
                    // communication starts again.
                    foreach (var objectEntryCollection in this.scheduledCommObjectEntries)
                    {
                        objectEntryCollection.Timestamp = 0;
                    }

                    this.schedulerStopwatch.Reset();
                }
            }

            /// <summary>
            /// Does nothing unless the state is Stopped, so repeated Connected assignments start
            /// the threads once. The state is Starting while the threads are created and Started
            /// afterwards, even if creation throws; both threads wait in 10 ms steps until it
            /// leaves Starting.
            /// </summary>
            private void StartCommunicationThreads()
            {
                lock (_lock)
                {
                    if (communicationState == CommService.SystemCommunicationState.Stopped)
                    {
                        try
                        {
                            this.communicationState = CommService.SystemCommunicationState.Starting;

                            this.communicationThread = SafeCallThread.Create(this.CommunicationExecutor);
                            this.communicationThread.Priority = ThreadPriority.Highest;
                            this.readSchedulerThread = SafeCallThread.Create(this.CommObjectUpdateScheduler);
                            this.readSchedulerThread.Priority = ThreadPriority.AboveNormal;
                            SafeCallThread.Run(this.communicationThread);
                            SafeCallThread.Run(this.readSchedulerThread);
                        }
                        finally
                        {
                            this.communicationState = CommService.SystemCommunicationState.Started;
                        }
                    }
                }
            }

            /// <summary>
            /// Runs from the ConnectionState setter on whichever thread changes the state. Stopping
            /// makes the scheduler's loop condition false, and Set wakes it from its wait so it can
            /// be joined without waiting out its interval.
            /// </summary>
            private void StopCommunicationThreads()
            {
                lock (_lock)
                {
                    if (this.communicationState == CommService.SystemCommunicationState.Started || this.communicationState == CommService.SystemCommunicationState.Stopping)
                    {
                        this.communicationState = CommService.SystemCommunicationState.Stopping;
                        schedulerWaitHandle.Set();

                        try
                        {
                            // stop the scheduler thread
                            if (this.readSchedulerThread.IsAlive)
                            {
                                this.readSchedulerThread.Join();
                            }

                            this.readSchedulerThread = null;

                            // stop the worker thread
                            if (this.communicationThread.IsAlive)
                            {
                                // One permit is enough to wake the executor from Wait; it then
                                // sees that the state is not Started and leaves its loop. Permits
                                // still left over are drained afterwards, so a later executor
                                // starts from zero.
                                this._communicationJobs.Release();
                                this.communicationThread.Join();

                                // empty the semaphore
                                while (this._communicationJobs.Wait(0))
                                {
                                }
                            }

                            this.communicationThread = null;
                            this.ResetCommunicationObjects();
                        }
                        finally
                        {
                            this.communicationState = CommService.SystemCommunicationState.Stopped;
                        }
                    }
                }
            }

            /// <summary>
            /// Thread which update objects in the NanoLib object Dictionary interval which can be dynamically adjusted for how
            /// each collection. For example the polling can poll less frequently when the screen is on commissioning screen but
            /// when entering on the monitor screen, it will poll faster to refect realtime changing values.
            /// </summary>
            private void CommObjectUpdateScheduler()
            {
                // Waits until StartCommunicationThreads has set the state; if that state is not
                // Started, the thread ends immediately.
                while (this.communicationState == CommService.SystemCommunicationState.Starting)
                {
                    Thread.Sleep(10);
                }

                // Timestamps stored by AddCommObjectEntryCollection and those zeroed by a reset
                // both count from this restart.
                this.schedulerStopwatch.Restart();
                while (this.communicationState == CommService.SystemCommunicationState.Started)
                {
                    var nextSchedulerInterval = MaxSchedulerInterval; // wake up every maxInterval => here a ConnectionState which is !Connected means, the thread ends here
                    int operationCount = 0;

                    // The instance monitor is tried for up to 300 ms. If another thread holds
                    // lock(this) longer, this pass queues nothing and the thread sleeps for up to
                    // 1000 ms.
                    if (Monitor.TryEnter(this, new TimeSpan((int)300 * TimeSpan.TicksPerMillisecond)))
                    {
                        try
                        {
                            if (communicationState == CommService.SystemCommunicationState.Started)
                            {
                                lock (this.schedulerLock)
                                {
                                    long currentTimeStamp = this.schedulerStopwatch.ElapsedMilliseconds;
                                    foreach (var objectEntryCollection in this.scheduledCommObjectEntries)
                                    {
                                        // Example: Interval 200 with Timestamp 0 becomes due at
                                        // 200 ms; at exactly 200 the timestamp steps to 200 and
                                        // the next trigger is at 400. If the stepped timestamp is
                                        // still behind the clock, it is moved to the current time
                                        // plus one interval instead of firing several catch-up
                                        // triggers.
                                        if (objectEntryCollection.Timestamp + objectEntryCollection.Interval <=
                                            currentTimeStamp) // is scheduledReadObject ready to be triggered
                                        {
                                            objectEntryCollection.Timestamp += objectEntryCollection.Interval;
                                            if (objectEntryCollection.Timestamp < currentTimeStamp)
                                            {
                                                objectEntryCollection.Timestamp = currentTimeStamp + objectEntryCollection.Interval; // prevent drifting
                                            }

                                            // try to trigger the reading of the scheduledReadObject
                                            if (objectEntryCollection.IsHighPriority)
                                            {
                                                this._highPriorityReadQueue.Enqueue(objectEntryCollection);
                                            }
                                            else
                                            {
                                                this._readQueue.Enqueue(objectEntryCollection);
                                            }

                                            // One permit per queued collection, released only
                                            // after the monitor has been left.
                                            operationCount++;
                                        }

                                        // The wait becomes the shortest time until any collection
                                        // is next due, capped by the 1000 ms default. Example:
                                        // collections due in 30 ms and in 150 ms give a 30 ms
                                        // wait.
                                        if (objectEntryCollection.Timestamp + objectEntryCollection.Interval - currentTimeStamp < nextSchedulerInterval)
                                        {
                                            nextSchedulerInterval = objectEntryCollection.Timestamp + objectEntryCollection.Interval - currentTimeStamp;
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            Monitor.Exit(this);
                        }
                    }

                    if (operationCount > 0)
                    {
                        this._communicationJobs.Release(operationCount);
                    }

                    // A due time already in the past gives zero or a negative value. Zero would
                    // turn the loop into a spin, −1 would make WaitOne wait forever, and other
                    // negative values throw.
                    if (nextSchedulerInterval <= 0) // scheduler was triggered even before the timestamp update => set the interval to the minimum 1 ms
                    {
                        nextSchedulerInterval = 1;
                    }

                    if (nextSchedulerInterval > 0)
                    {
                        this.schedulerWaitHandle.WaitOne((int)nextSchedulerInterval);
                    }
                }
            }

            /// <summary>
            /// Worker thread which waits for the jobs of the scheduler to process the read and write queue
            /// It first executes the write jobs and after that the read jobs
            /// </summary>
            private void CommunicationExecutor()
            {
                // wait until the connection has been established
                while (this.communicationState == CommService.SystemCommunicationState.Starting)
                {
                    Thread.Sleep(10);
                }

                while (this.communicationState == CommService.SystemCommunicationState.Started)
                {
                    // Blocks until the scheduler, a one-shot request or a stop releases a permit.
                    // Each permit takes at most one collection from each queue, so a permit can
                    // find a queue empty when a nested call inside ReadObjectCollection already
                    // took that entry.
                    this._communicationJobs.Wait();
                    if (communicationState != CommService.SystemCommunicationState.Started)
                    {
                        break;
                    }

                    // first execute write operations, then the high priority and the normal read operations
                    this.TryToDequeueAndExecute(this._writeQueue, this.writingDelegate);
                    this.TryToDequeueAndExecute(this._highPriorityReadQueue, this.readingDelegate);
                    this.TryToDequeueAndExecute(this._readQueue, this.readingDelegate);
                }

                // After the loop ends, collections still queued are marked completed without I/O;
                // ResetCommunicationObjects drains the queues again after the join.
                while (this._highPriorityReadQueue.TryDequeue(out var objectEntryCollection))
                {
                    objectEntryCollection.OperationCompleted();
                }

                while (this._readQueue.TryDequeue(out var objectEntryCollection))
                {
                    objectEntryCollection.OperationCompleted();
                }

                while (this._writeQueue.TryDequeue(out var objectEntryCollection))
                {
                    objectEntryCollection.OperationCompleted();
                }
            }

            /// <summary>
            /// OperationCompleted follows a normal return of the operation, including its early
            /// returns after an error or a stop.
            /// </summary>
            private bool TryToDequeueAndExecute(CommQueue queue, CommunicationOperation operation)
            {
                if (queue.TryDequeue(out var objectEntryCollection))
                {
                    operation.Invoke(objectEntryCollection);
                    objectEntryCollection.OperationCompleted();
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Maps a library error code to one warning or error type and applies it to each
            /// entry's linked OD element on the UI thread. Codes not listed here, such as timeouts,
            /// leave both at None, so nothing is logged or marked; HandleCommunicationException
            /// deals with those.
            /// </summary>
            private void HandleNanolibException(List<CommObjectEntryBase> commObjects, PnDCommException nanolibError)
            {
                PnDErrorType error = PnDErrorType.None;
                PnDWarningType warning = PnDWarningType.None;

                switch (nanolibError.ErrorCode)
                {
                    case Nlc.NlcErrorCode.ODDoesNotExist:
                        warning = PnDWarningType.OdObjectNotSupported;
                        break;

                    case Nlc.NlcErrorCode.ODInvalidAccess:
                        // The extended code separates the ODInvalidAccess cases; any value other
                        // than the two listed counts as a protocol error.
                        if (nanolibError.ExErrorCode == 0x06010001u)
                        {
                            warning = PnDWarningType.OdStringNotNullTerminated;
                        }
                        else if (nanolibError.ExErrorCode == 0x06010002u)
                        {
                            error = PnDErrorType.OdWriteRoObject;
                        }
                        else
                        {
                            error = PnDErrorType.OdProtocolError;
                        }

                        break;

                    case Nlc.NlcErrorCode.ODTypeMismatch:
                        error = PnDErrorType.OdAccessVolatileOd;
                        break;

                    case Nlc.NlcErrorCode.AccessDenied:
                        // AccessDenied with extended code 0 sets neither an error nor a warning.
                        if (nanolibError.ExErrorCode != 0)
                        {
                            error = PnDErrorType.OdParameterValueImmutable;
                        }

                        break;
                }

                if (error != PnDErrorType.None || warning != PnDWarningType.None)
                {
                    // Only the first entry is logged, because every entry in a batch shares one
                    // address.
                    bool logError = true;
                    foreach (var commObject in commObjects)
                    {
                        if (logError)
                        {
                            logError = false;
                            Serilog.Log.Logger.Error(
                                nanolibError,
                                string.Format(Resources.SystemDevice_HandleNanolibException_Inaccessable_object___0___1_, commObject.Index, commObject.SubIndex));
                        }

                        if (commObject.LinkedOdElement != null)
                        {
                            // Element warnings and errors feed UI bindings, so they are set
                            // through the dispatcher; each posted action uses its own foreach
                            // variable, which C# 5 and later create afresh per iteration.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (warning != PnDWarningType.None)
                                {
                                    commObject.LinkedOdElement.SetWarning(warning);
                                }

                                if (error != PnDErrorType.None)
                                {
                                    commObject.LinkedOdElement.SetError(error);
                                }
                            }));
                        }
                    }
                }
            }

            /// <summary>
            /// Single-entry form used by WriteObjectCollection.
            /// </summary>
            private void HandleNanolibException(CommObjectEntryBase commObject, PnDCommException nanolibError)
            {
                List<CommObjectEntryBase> _tempList = new List<CommObjectEntryBase> { commObject };
                HandleNanolibException(_tempList, nanolibError);
            }

            private delegate void CommunicationOperation(CommObjectEntryCollection collection);

            /// <summary>
            /// Catches and logs adapter errors itself and reports failure only through its return
            /// value.
            /// </summary>
            private bool WriteCommObject(CommObjectEntryBase commObject)
            {
                try
                {
                    lock (_adaptorLock)
                    {
                        _adapter.WriteObject(deviceHandle, commObject.Index, commObject.SubIndex, commObject.GetValueAsInt(),
                            (uint)ValueConverter.GetDataTypeLength(commObject.DataType));
                    }
                }
                catch (Exception e)
                {
                    Serilog.Log.Error(
                        e,
                        string.Format(Resources.SystemDevice_WriteObject_Fail_to_write_object__0x_0_X__0x_1_X___value___2_, commObject.Index, commObject.SubIndex,
                            commObject.GetValueAsInt()));
                    return false;
                }

                return true;
            }

            /// <summary>
            /// The whole read holds the collection's SyncRoot, so code that locks the same
            /// SyncRoot, such as CommonObjectsCollectionUpdate, waits until the read has finished.
            /// </summary>
            private void ReadObjectCollection(CommObjectEntryCollection readCollection)
            {
                lock (readCollection.SyncRoot)
                {
                    // Entries are grouped by address so that each address is read once and its
                    // value copied to every entry in the group. Example: three entries for
                    // 0x6041:00 and one for 0x603F:00 cause two device reads.
                    Dictionary<string, List<CommObjectEntryBase>> uniqueObjectEntries = new Dictionary<string, List<CommObjectEntryBase>>();

                    foreach (CommObjectEntryBase commObject in readCollection)
                    {
                        // Entries whose linked element already carries the OdObjectNotSupported
                        // warning are skipped; that is the warning HandleNanolibException sets
                        // after an ODDoesNotExist error.
                        if (commObject.LinkedOdElement == null || !commObject.LinkedOdElement.HasLocalWarning(PnDWarningType.OdObjectNotSupported))
                        {
                            // objects with the same address (index/subIndex)
                            string objectKey = string.Format(Resources.OscilloscopeChannelDataEntry_ValidateField__0_X4___1_X2_, commObject.Index, commObject.SubIndex);
                            List<CommObjectEntryBase> objEntryList = null;
                            if (!uniqueObjectEntries.TryGetValue(objectKey, out objEntryList))
                            {
                                objEntryList = new List<CommObjectEntryBase>();
                                uniqueObjectEntries.Add(objectKey, objEntryList);
                            }

                            objEntryList.Add(commObject);
                        }
                    }

                    var isHighPriority = readCollection.IsHighPriority;

                    // Before each address, one pending write and, for normal collections, one
                    // high-priority read are served, so a long read collection does not hold them
                    // back until it ends. A high-priority read never nests another high-priority
                    // read.
                    foreach (List<CommObjectEntryBase> objEntries in uniqueObjectEntries.Values)
                    {
                        // check if we have to write
                        if (this._writeQueue.Count > 0)
                        {
                            this.TryToDequeueAndExecute(this._writeQueue, this.writingDelegate);
                        }

                        if (!isHighPriority && this._highPriorityReadQueue.Count > 0)
                        {
                            this.TryToDequeueAndExecute(this._highPriorityReadQueue, this.readingDelegate);
                        }

                        // A stop during a long collection ends the read between addresses, and the
                        // remaining entries keep their old values.
                        if (communicationState != CommService.SystemCommunicationState.Started)
                        {
                            return;
                        }

                        CommObjectEntryBase firstObj = objEntries[0];
                        // The first entry's data type decides how the address is read and how
                        // every entry in the group is assigned. VS entries must be
                        // CommObjectEntry<string> and OS or DOMAIN entries
                        // CommObjectEntry<byte[]>; otherwise the cast throws and is handled like a
                        // read error.
                        var dataType = firstObj.DataType;
                        ushort index = firstObj.Index;
                        byte subIndex = firstObj.SubIndex;

                        try
                        {
                            object nanolibValue = null;
                            switch (dataType)
                            {
                                case ObjectEntryDataType.VS:
                                    nanolibValue = ReadString(index, subIndex);
                                    break;
                                case ObjectEntryDataType.OS:
                                case ObjectEntryDataType.DOMAIN:
                                    nanolibValue = ReadBytes(index, subIndex);
                                    break;
                                default:
                                    nanolibValue = ReadObject(index, subIndex);
                                    break;
                            }

                            // Any successful read ends a run of timeouts, so only three failures
                            // in a row disconnect the device.
                            timeoutErrorCounter = 0; // Reset timeout monitoring.

                            // All entries of one address get the same timestamp from the scheduler
                            // clock.
                            long nowTimestamp = schedulerStopwatch.ElapsedMilliseconds;
                            foreach (CommObjectEntryBase commObject in objEntries)
                            {
                                switch (dataType)
                                {
                                    case ObjectEntryDataType.VS:
                                        ((CommObjectEntry<string>)commObject).Value = (string)nanolibValue;
                                        break;
                                    case ObjectEntryDataType.OS:
                                    case ObjectEntryDataType.DOMAIN:
                                        ((CommObjectEntry<byte[]>)commObject).Value = (byte[])nanolibValue;
                                        break;
                                    default:
                                        commObject.SetValueFromLong((long)nanolibValue);
                                        break;
                                }

                                commObject.Timestamp = nowTimestamp;
                            }
                        }
                        catch (Exception e)
                        {
                            // Library errors mark the linked elements. Every exception then goes
                            // to HandleCommunicationException, and the rest of the collection is
                            // skipped only when that method decides to disconnect.
                            PnDCommException nanolibError = e as PnDCommException;
                            if (nanolibError != null)
                            {
                                HandleNanolibException(objEntries, nanolibError);
                            }

                            if (HandleCommunicationException(e))
                            {
                                return;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Writes the entries one by one in collection order while holding the collection's
            /// SyncRoot; a stop between entries leaves the rest unwritten.
            /// </summary>
            private void WriteObjectCollection(CommObjectEntryCollection collection)
            {
                lock (collection.SyncRoot)
                {
                    foreach (CommObjectEntryBase commObject in collection)
                    {
                        if (communicationState != CommService.SystemCommunicationState.Started)
                        {
                            return;
                        }

                        try
                        {
                            // String, octet-string and domain values are not written here. The
                            // NotSupportedException is caught below, logged and raised as
                            // CommException, and the next entry is tried.
                            switch (commObject.DataType)
                            {
                                case ObjectEntryDataType.OS:
                                case ObjectEntryDataType.VS:
                                case ObjectEntryDataType.DOMAIN:
                                    throw new NotSupportedException();
                            }

                            this.WriteCommObject(commObject);
                            timeoutErrorCounter = 0; // Reset timeout monitoring.
                        }
                        catch (Exception e)
                        {
                            PnDCommException nanolibError = e as PnDCommException;
                            if (nanolibError != null)
                            {
                                this.HandleNanolibException(commObject, nanolibError);
                            }

                            Serilog.Log.Logger.Error(e, Resources.SystemDevice_WriteObjectCollection_Error_while_writing_object_collection);
                            if (HandleCommunicationException(e))
                            {
                                return;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Decides whether communication with the device is lost, and in every case raises
            /// CommException from the finally block so CommService sees each error. BusUnavailable
            /// disconnects at once; timeout and protocol errors disconnect on the third in a row.
            /// Example: the first two raise the counter to 1 and 2 and return false; the third
            /// raises it to 3, which is above 2, and the device disconnects.
            /// </summary>
            private bool HandleCommunicationException(Exception exception)
            {
                try
                {
                    if (exception is PnDCommException pnDCommException)
                    {
                        if (pnDCommException.ErrorCode == Nlc.NlcErrorCode.BusUnavailable)
                        {
                            // Lost connection with the host.

                            // Using dispatcher to avoid cross thread errors in UI with trace controller request
                            Application.Current.Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    DisconnectPrivate(false);
                                }),
                                new object[] { });

                            return true;
                        }
                        else if (pnDCommException.ErrorCode == Nlc.NlcErrorCode.TimeoutError || pnDCommException.ErrorCode == Nlc.NlcErrorCode.ProtocolError)
                        {
                            Interlocked.Increment(ref timeoutErrorCounter);

                            // If timeout error occured for 3rd time -> disconnect from device.
                            if (timeoutErrorCounter > 2)
                            {
                                Serilog.Log.Logger.Information(string.Format("Lost connection with a device: {0}:{1}",
                                    this.DeviceName, this.Id.ToString()));

                                // Using dispatcher to avoid cross thread errors in UI with trace controller request
                                Application.Current.Dispatcher.BeginInvoke(
                                    new Action(() =>
                                    {
                                        DisconnectPrivate(false);
                                    }),
                                    new object[] { });

                                // Returning true tells the caller to abandon the rest of its
                                // collection.
                                return true;
                            }

                            // Fewer than three consecutive timeouts keep the connection, and the
                            // caller goes on with the next entry or address.
                            return false;
                        }
                    }

                    return false;
                }
                finally
                {
                    CommException?.Invoke(this, exception);
                }
            }
            #endregion Polling
            #region Common Objects

            /// <summary>
            /// An interval of 0 turns polling off whatever the stored flag says. Setting the flag
            /// rebuilds or unschedules the common objects.
            /// </summary>
            public bool StatusPollingActive
            {
                get
                {
                    if (_pollingInterval == 0)
                    {
                        return false;
                    }

                    return _statusPollingActive;
                }
                set
                {
                    _statusPollingActive = value;
                    NotifyPropertyChanged(nameof(StatusPollingActive));
                    CommonObjectsCollectionUpdate();
                }
            }

            public ushort PollingInterval
            {
                get => _pollingInterval;
                private set
                {
                    _pollingInterval = value;
                    NotifyPropertyChanged(nameof(PollingInterval));
                    // Each interval change re-derives StatusPollingActive, which reruns
                    // CommonObjectsCollectionUpdate. Because AddCommObjectEntryCollection stores
                    // the rounded interval before its duplicate check, a collection that is
                    // already scheduled picks up the new value. Example: 0 unschedules it, and 120
                    // schedules it at 150 ms.
                    StatusPollingActive = _pollingInterval > 0;
                }
            }

            // Private:
            private void CommonObjectsCollectionUpdate()
            {
                // Null only during the constructor, which sets the polling properties before the
                // collection exists.
                if (_commEntriesCommonObjects == null)
                {
                    return;
                }

                // Holding SyncRoot keeps the executor from reading the collection while it is
                // cleared and refilled.
                lock (_commEntriesCommonObjects.SyncRoot)
                {
                    if (StatusPollingActive)
                    {
                        // Rebuilt in a fixed order: error code at index 0, status word at index 1,
                        // and NanoJ status at index 2 only when the dictionary has that object.
                        // CommonCommObjectsOnOperationCompleted reads the values at these indices.
                        _commEntriesCommonObjects.Clear();
                        _actualErrorCodeObjIndex = -1;
                        _statusWordObjIndex = 1;
                        _nanoJObjIndex = -1;
                        _commEntriesCommonObjects.AddSimpleReadCommand(DeviceDictionary.GetObject(OdAddress.ErrorCode_x603F_x00.Index, OdAddress.ErrorCode_x603F_x00.SubIndex));
                        _actualErrorCodeObjIndex = 0;
                        _commEntriesCommonObjects.AddSimpleReadCommand(DeviceDictionary.GetObject(OdAddress.Statusword_x6041_x00.Index, OdAddress.Statusword_x6041_x00.SubIndex));
                        _statusWordObjIndex = 1;

                        // If NanoJ OD doesn't exists don't poll NanoJ status.
                        if (DeviceDictionary.IsObjectExist(OdAddress.NanoJStatus_x2301_x00.Index, OdAddress.NanoJStatus_x2301_x00.SubIndex))
                        {
                            _commEntriesCommonObjects.AddSimpleReadCommand(DeviceDictionary.GetObject(OdAddress.NanoJStatus_x2301_x00.Index, OdAddress.NanoJStatus_x2301_x00.SubIndex));
                            _nanoJObjIndex = 2;
                        }

                        // Refused unless the device is ConnectedToFirmware, which is why
                        // ConnectDeviceTask calls this method again after setting that state.
                        AddCommObjectEntryCollection(_commEntriesCommonObjects, PollingInterval);
                    }
                    else
                    {
                        // Removal also drops a queued read of this collection that has not run
                        // yet.
                        RemoveCommObjectEntryCollection(_commEntriesCommonObjects);
                        _commEntriesCommonObjects.Clear();
                    }
                }
            }

            private void CommonCommObjectsOnOperationCompleted(
                object sender,
                CommEventCompletedEventArgs e)
            {
                // Polled values are copied on a pool task, off the thread that raised the
                // completion event.
                _ = Task.Factory.StartNew(
                () =>
                {
                    if (this._commEntriesCommonObjects.Count > this._actualErrorCodeObjIndex)
                    {
                        ActualErrorCode = (ushort)this._commEntriesCommonObjects[this._actualErrorCodeObjIndex].GetValueAsInt();

                        // NanoJ status is copied only when that object was added; an index of −1
                        // means it is absent.
                        if (this._nanoJObjIndex >= 0)
                        {
                            NanoJStatus = this._commEntriesCommonObjects[this._nanoJObjIndex].GetValueAsInt();
                        }

                        StatusWord = (ushort)this._commEntriesCommonObjects[this._statusWordObjIndex].GetValueAsInt();
                    }
                });
            }

            /// <summary>
            /// Uses the same mapping as HandleNanolibException for a single element, but marks the
            /// element on the calling thread and logs every failure, with a generic write-error
            /// message when the code maps to nothing.
            /// </summary>
            private void HandleWriteObjectException(
                PnDCommException nanolibError,
                IObjectDictionaryElement elm)
            {
                PnDErrorType error = PnDErrorType.None;
                PnDWarningType warning = PnDWarningType.None;

                switch (nanolibError.ErrorCode)
                {
                    case Nlc.NlcErrorCode.ODDoesNotExist:
                        warning = PnDWarningType.OdObjectNotSupported;
                        break;

                    case Nlc.NlcErrorCode.ODInvalidAccess:
                        if (nanolibError.ExErrorCode == 0x06010002u)
                        {
                            error = PnDErrorType.OdWriteRoObject;
                        }
                        else
                        {
                            error = PnDErrorType.OdProtocolError;
                        }

                        break;

                    case Nlc.NlcErrorCode.ODTypeMismatch:
                        error = PnDErrorType.OdAccessVolatileOd;
                        break;

                    case Nlc.NlcErrorCode.AccessDenied:
                        if (nanolibError.ExErrorCode != 0)
                        {
                            error = PnDErrorType.OdParameterValueImmutable;
                        }

                        break;
                }

                if (error != PnDErrorType.None || warning != PnDWarningType.None)
                {
                    if (warning != PnDWarningType.None)
                    {
                        elm.SetWarning(warning);
                    }

                    if (error != PnDErrorType.None)
                    {
                        elm.SetError(error);
                    }

                    Serilog.Log.Logger.Error(nanolibError, string.Format(Resources.SystemDevice_HandleNanolibException_Inaccessable_object___0___1_, elm.Index, elm.SubIndex));
                }
                else
                {
                    Serilog.Log.Error(nanolibError, string.Format(Resources.SystemDevice_WriteObject_Fail_to_write_object__0x_0_X__0x_1_X___value___2_, elm.Index, elm.SubIndex, elm.GetValueAsInt()));
                }

            }

            #endregion Common Objects
            #region Connection
            /// <summary>
            /// Handler for connection state changed event.
            /// </summary>
            public event SystemConnectionChangedEventHandler ConnectionStateChanged;

            /// <summary>
            /// Logging follows the firmware connection: it starts on a firmware connect, stops on a
            /// disconnect and stays unchanged for a bootloader connection. This runs from the
            /// ConnectionState setter, so on whichever thread changes the state.
            /// </summary>
            private void OnConnectionStateChanged()
            {
                if (IsConnectedFirmware)
                {
                    InitLogging();
                }
                else if (IsDisconnected)
                {
                    ShutdownLogging();
                }

                ConnectionStateChanged?.Invoke(this, new SystemConnectionChangedEventArgs { Device = this, Connected = IsConnectedAny });
            }

            /// <summary>
            /// Handler for unit state changed event.
            /// </summary>
            public event EventHandler UnitStateChanged;

            private void OnUnitStateChanged()
            {
                UnitStateChanged?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// Checks if device object is changing the unit after the <c>WriteObject</c>.
            /// </summary>
            /// <param name="index"></param>
            /// <param name="subindex"></param>
            private void CheckUnitChanged(ushort index, byte subindex)
            {
                // Only subindex 0 of the SI unit position and velocity objects raises
                // UnitStateChanged; every other write raises nothing.
                if (index == OdAddress.SIUnitPosition_x60A8_x00.Index || index == OdAddress.SIUnitVelocity_x60A9_x00.Index)
                {
                    if (subindex == 0)
                    {
                        OnUnitStateChanged();
                    }
                }
            }
            #endregion Connection
            #region Logging
            /// <summary>
            /// Initializes Nanolib logging. Note that this function must be called only if device is connected to firmware.
            /// </summary>
            public void InitLogging()
            {
                // Note. Creating callback for every device because every callback has guarded ID which is deviceHandle
                if (_callbackTraceLog == null)
                {
                    _callbackTraceLog = new TraceLogCallback();
                    _callbackTraceLog.NanolibLogging -= CallbackTraceLog_NanolibLogging;
                    _callbackTraceLog.NanolibLogging += CallbackTraceLog_NanolibLogging;
                }

                // The log module depends on the adapter type, which GetLogModuleFromBus waits for.
                Nlc.LogModule logModule = GetLogModuleFromBus();
                SetLoggingCallback(_callbackTraceLog, logModule);
            }

            /// <summary>
            /// Shutsdown Nanolib logging.
            /// </summary>
            public void ShutdownLogging()
            {
                UnsetLoggingCallback();

                if (_callbackTraceLog != null)
                {
                    _callbackTraceLog.NanolibLogging -= CallbackTraceLog_NanolibLogging;
                    _callbackTraceLog.Dispose();
                    _callbackTraceLog = null;
                }
            }

            /// <summary>
            /// Picks the library log module for this adapter type. USB devices whose id text
            /// contains modbus, in any letter case, use the Modbus module. Unlisted types, and an
            /// adapter still missing after the wait, fall back to the core module.
            /// </summary>
            private Nlc.LogModule GetLogModuleFromBus()
            {
                Nlc.LogModule logModule = Nlc.LogModule.NanolibCore;
                int i = 0;

                // Trying for every 10ms (10s total). This method is called after connection is taking place in another thread.
                while (_adapter?.AdapterType is null && i < 1000)
                {
                    Thread.Sleep(10);
                    i++;
                }

                if (_adapter?.AdapterType is not null)
                {
                    switch (_adapter.AdapterType)
                    {
                        case BusType.CAN_BUS:
                            logModule = Nlc.LogModule.NanolibCANopen;
                            break;

                        case BusType.USB:
                            logModule = _deviceIdForLogMessages.Contains("modbus", StringComparison.OrdinalIgnoreCase) ? Nlc.LogModule.NanolibModbus : Nlc.LogModule.NanolibUSB;
                            break;

                        case BusType.MODBUS_RTU:
                            logModule = Nlc.LogModule.NanolibModbus;
                            break;

                        case BusType.MODBUS_TCP:
                            logModule = Nlc.LogModule.NanolibModbus;
                            break;

                        case BusType.RESTFUL:
                            logModule = Nlc.LogModule.NanolibRest;
                            break;

                        case BusType.ETHERCAT:
                            logModule = Nlc.LogModule.NanolibEtherCAT;
                            break;

                        default:
                            logModule = Nlc.LogModule.NanolibCore;
                            break;

                    }
                }

                return logModule;
            }

            private void CallbackTraceLog_NanolibLogging(Dictionary<string, string> newRawItem)
            {
                OnLogItem(this, newRawItem);
            }

            // Property is set externally in Device. It cannot log item without device name.
            public event NanolibLogEventHandler LogItem;

            // Replaces the Nanolib device id by the device name.
            private void OnLogItem(object sender, Dictionary<string, string> logItem)
            {
                // Example: with _deviceId "3", an item whose Device is "3" gets DeviceName
                // instead; items about other devices pass through unchanged. The dictionary is
                // changed in place before LogItem handlers see it.
                if (logItem.ContainsKey("Device") &&
                    !string.IsNullOrEmpty(logItem["Device"]) &&
                    _deviceId == logItem["Device"])
                {
                    logItem["Device"] = DeviceName;
                }

                LogItem?.Invoke(sender, logItem);
            }

            // NL ACCESS ( MIMICNL in NL), this is used only for logging and is global
            public void SetLoggingCallback(Nlc.NlcLoggingCallback loggingCallback, Nlc.LogModule logModule)
            {
                // _adaptorLock belongs to this device, so it does not order these calls against
                // the same calls from other devices on the shared accessor.
                lock (_adaptorLock)
                {
                    _nanolibAccessor.setLoggingLevel(Nlc.LogLevel.Trace);
                    _nanolibAccessor.setLoggingCallback(loggingCallback, logModule);
                }
            }

            public void UnsetLoggingCallback()
            {
                lock (_adaptorLock)
                {
                    _nanolibAccessor.unsetLoggingCallback();
                }
            }
            #endregion Logging

            #region Properties

            /// <summary>
            /// Gets Device's name.
            /// </summary>
            public string DeviceName => Id != null ? Id.Description : string.Empty;

            /// <summary>
            /// Full library id text once a connect has built it, otherwise empty.
            /// </summary>
            public string NanolibDeviceId => _deviceIdForLogMessages ?? string.Empty;

            /// <summary>
            /// Gets Product Code of the device after connection.
            /// </summary>
            public uint ProductCode { get; private set; }

            /// <summary>
            /// Gets Hardware Version of the device after connection.
            /// </summary>
            public string HardwareVersion { get; private set; }

            /// <summary>
            /// Gets Firmware Build ID of the device after connection.
            /// </summary>
            public string FirmwareBuildId { get; private set; }

            /// <summary>
            /// Gets Bootloader Build ID of the device after connection.
            /// </summary>
            public string BootloaderBuildId { get; private set; }

            /// <summary>
            /// Gets Bootloader Version of the device after connection.
            /// </summary>
            public uint BootloaderVersion { get; private set; }

            /// <summary>
            /// Gets Hardware Group of the device after connection.
            /// </summary>
            public uint? HardwareGroup { get; private set; }

            /// <summary>
            /// Gets Serial Number of the device after connection.
            /// </summary>
            public string SerialNumber { get; private set; }

            /// <summary>
            /// Gets Supported ModesOfOperations of the device after connection.
            /// </summary>
            public int SupportedModes { get; private set; }

            /// <summary>
            /// The probe result is cached per connection: −1 triggers one read of 0x5031:00,
            /// success stores 1 and any exception stores 0. The ConnectionState setter puts it back
            /// to −1 when the firmware connection ends.
            /// </summary>
            public bool FirmwareSamplerSupported
            {
                get
                {
                    if (ConnectionState != Nlc.DeviceConnectionStateInfo.Connected)
                    {
                        return false;
                    }

                    if (firmwareSamplerSupported < 0)
                    {
                        try
                        {
                            ReadObject(OdAddress.OscilloscopeFirmwareSamplerSupported_x5031_x00.Index,
                                OdAddress.OscilloscopeFirmwareSamplerSupported_x5031_x00.SubIndex);
                            firmwareSamplerSupported = 1;
                        }
                        catch
                        {
                            firmwareSamplerSupported = 0;
                        }
                    }

                    return firmwareSamplerSupported > 0;
                }
            }

            public ushort ActualErrorCode
            {
                get
                {
                    return _actualErrorCode;
                }

                private set
                {
                    // Change events fire only for real changes, on whichever thread sets the
                    // value, such as the pool task that copies polled values.
                    if (value != _actualErrorCode)
                    {
                        _actualErrorCode = value;
                        NotifyPropertyChanged(nameof(ActualErrorCode));
                    }
                }
            }

            public ushort StatusWord
            {
                get
                {
                    return _statusWord;
                }

                private set
                {
                    if (value != _statusWord)
                    {
                        _statusWord = value;
                        NotifyPropertyChanged(nameof(StatusWord));
                    }
                }
            }

            public int NanoJStatus
            {
                get
                {
                    return _nanoJStatus;
                }

                private set
                {
                    if (value != _nanoJStatus)
                    {
                        _nanoJStatus = value;
                        // NanoJStatusChanged fires before PropertyChanged for the same change.
                        NanoJStatusChanged?.Invoke(new NanoJStatusChangedEventArgs { NanoJStatus = value, systemDevice = this });
                        NotifyPropertyChanged(nameof(NanoJStatus));
                    }
                }
            }

            public event NanoJStatusChangedHandler NanoJStatusChanged;

            /// <summary>
            /// Runs on the UI thread after every connect or disconnect. NanoJStatus −1 means
            /// unknown and raises its change events, while the status word field is zeroed without
            /// any notification.
            /// </summary>
            private void ResetAttribyteProperties()
            {
                ActualErrorCode = 0;
                NanoJStatus = -1;
                _statusWord = 0;
            }

            /// <summary>
            /// Gets is device Connected in any state.
            /// </summary>
            public bool IsConnectedAny => IsConnectedFirmware || IsConnectedBootloader;

            /// <summary>
            /// Gets is device Disconnected.
            /// </summary>
            public bool IsDisconnected => ConnectionState == Nlc.DeviceConnectionStateInfo.Disconnected;

            /// <summary>
            /// Gets is device Connected (Firmware).
            /// </summary>
            public bool IsConnectedFirmware => ConnectionState == Nlc.DeviceConnectionStateInfo.Connected;

            /// <summary>
            /// Gets is device Connected (Bootloader).
            /// </summary>
            public bool IsConnectedBootloader => ConnectionState == Nlc.DeviceConnectionStateInfo.ConnectedBootloader;

            /// <summary>
            /// Gets Device Connection State.
            /// </summary>
            public Nlc.DeviceConnectionStateInfo ConnectionState
            {
                get => _deviceConnectionStateInfo;

                // Assigning this starts or stops the polling threads: Connected starts them, any
                // other value stops and joins them, then logging and ConnectionStateChanged
                // follow. Stopping joins the executor, so a thread that sets a non-Connected value
                // cannot be the executor itself.
                private set
                {
                    _deviceConnectionStateInfo = value;

                    if (_deviceConnectionStateInfo == Nlc.DeviceConnectionStateInfo.Connected)
                    {
                        StartCommunicationThreads();
                    }
                    else
                    {
                        // reset the flag such that the next time a connection is established, it is reevaluated
                        firmwareSamplerSupported = -1;
                        StopCommunicationThreads();
                    }

                    OnConnectionStateChanged();
                }
            }

            private Nlc.DeviceConnectionStateInfo _deviceConnectionStateInfo = Nlc.DeviceConnectionStateInfo.Disconnected;

            /// <summary>
            /// Gets System Connection State.
            /// </summary>
            public SystemConnectionState SystemConnectionState
            {
                get => _systemConnectionState;
                private set
                {
                    // The field changes immediately, and other threads see the new value at once;
                    // only the notification goes through the dispatcher, so bound UI sees the
                    // change later.
                    _systemConnectionState = value;
                    _ = Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        NotifyPropertyChanged(nameof(SystemConnectionState));
                    }));
                }
            }

            private SystemConnectionState _systemConnectionState = SystemConnectionState.Disconnected;

            /// <summary>
            /// True if autoconnect enabled - reconnect when device disconnected, false if not.
            /// </summary>
            public bool AutoConnect { get; set; }

            #endregion properties

            #region Connection

            /// <summary>
            /// Connects to the device.
            /// </summary>
            public void Connect()
            {
                // A Connect while a connect is already running clears AutoConnect. Otherwise any
                // bus scan is stopped first and auto reconnect is turned on.
                if (SystemConnectionState == SystemConnectionState.Connecting)
                {
                    AutoConnect = false;
                }
                else
                {
                    _deviceController.ScanBusDevicesStop();
                    AutoConnect = true;
                }

                ConnectPrivate(false);
            }
            /// <summary>
            /// Sync device connection used for update, disconnect, restart.
            /// </summary>
            public void ConnectSync()
            {
                // Follows the same AutoConnect rules as Connect but leaves a running bus scan
                // alone, and the caller waits for the connect thread to finish.
                if (SystemConnectionState == SystemConnectionState.Connecting)
                {
                    AutoConnect = false;
                }
                else
                {
                    AutoConnect = true;
                }

                ConnectPrivate(true);
            }

            /// <summary>
            /// Starts a connect thread only from Disconnected; from any other state it just
            /// re-sends the state notifications on the UI thread. With sync the caller joins the
            /// new thread and returns after ConnectDeviceTask has finished, whether it succeeded or
            /// not.
            /// </summary>
            public void ConnectPrivate(bool sync)
            {
                Thread _syncThread = null;
                lock (_lock)
                {
                    if (SystemConnectionState == SystemConnectionState.Disconnected)
                    {
                        SystemConnectionState = SystemConnectionState.Connecting;
                        _syncThread = SafeCallThread.Create(ConnectDeviceTask);
                        SafeCallThread.Run(_syncThread);
                    }
                }

                if (_syncThread == null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        NotifyPropertyChanged(nameof(SystemConnectionState));

                        NotifyPropertyChanged(nameof(ConnectionState));
                        NotifyPropertyChanged(nameof(IsConnectedAny));
                    }));
                }
                else
                {
                    if (sync)
                    {
                        _syncThread?.Join();
                    }
                }
            }

            /// <summary>
            /// Disconnects the device.
            /// </summary>
            public void Disconnect()
            {
                // Clearing AutoConnect first keeps the reconnect timer from connecting the device
                // again.
                AutoConnect = false;

                DisconnectPrivate(false);
            }
            /// <summary>
            /// Sync device disconnection used for update, disconnect, restart.
            /// </summary>
            public void DisconnectSync()
            {
                AutoConnect = false;

                DisconnectPrivate(true);
            }

            /// <summary>
            /// Runs on its own thread. Every exit path, early returns included, goes through the
            /// finally block, which sets the final system state and posts the property resets;
            /// connectionResult stays GeneralError unless the try block reaches its end.
            /// </summary>
            private void ConnectDeviceTask()
            {
                var connectionResult = ConnectionResult.GeneralError;

                try
                {
                    // Init device.
                    try
                    {
                        if (Id.IsValidMainAddress == false)
                        {
                            Serilog.Log.Error("Id.IsValidMainAddress is false", nameof(this.ConnectDeviceTask));
                            connectionResult = ConnectionResult.DeviceNotInRange;
                            return;
                        }

                        // The service object is locked while its connection flag and adapter are
                        // copied; without a connected adapter the connect ends as
                        // BusAdapterNotFound.
                        lock (_deviceController)
                        {
                            if (_deviceController.IsAdapterConnected)
                            {
                                _adapter = _deviceController.Adapter;
                            }
                            else
                            {
                                Serilog.Log.Error("IsAdapterConnected is false", "ConnectDeviceTask");
                                connectionResult = ConnectionResult.BusAdapterNotFound;
                                return;
                            }
                        }

                        // Prepare device structure for nanolib.
                        if ((Id as SystemDeviceBusId).GetAsUInt(out uint deviceId))
                        {
                            // REST and Modbus TCP devices with a valid secondary id pass its MAC
                            // address bytes as the extra id. Other buses, and devices without one,
                            // pass only the bus hardware id, the numeric id and the description.
                            Nlc.BusHardwareId busHardwareId = ((BusAdapterGeneric)_adapter).BusHardwareId;
                            string deviceDescription = Id.Description;
                            Nlc.DeviceId nlcDeviceId;
                            if (_adapter.AdapterType == BusType.RESTFUL || _adapter.AdapterType == BusType.MODBUS_TCP)
                            {
                                if (Id.IsValidSecondaryAddress)
                                {
                                    Nlc.ByteVector additionalId = new(
                                        PhysicalAddress.Parse(Id.SecondaryBusId).GetAddressBytes());
                                    nlcDeviceId = new Nlc.DeviceId(
                                        busHardwareId,
                                        deviceId,
                                        deviceDescription,
                                        additionalId, string.Empty);
                                }
                                else
                                {
                                    nlcDeviceId = new Nlc.DeviceId(
                                    busHardwareId,
                                    deviceId,
                                    deviceDescription);
                                }
                            }
                            else
                            {
                                nlcDeviceId = new Nlc.DeviceId(
                                busHardwareId,
                                deviceId,
                                deviceDescription);
                            }

                            // Both strings serve logging: the full text to recognise messages
                            // about this device, the numeric id to rename log items.
                            _deviceIdForLogMessages = nlcDeviceId.toString();
                            _deviceId = nlcDeviceId.getDeviceId().ToString();

                            // Adding device without password.
                            deviceHandle = _adapter.AddDevice(nlcDeviceId);
                            // The id object is disposed as soon as AddDevice has returned the
                            // handle.
                            nlcDeviceId.Dispose();
                        }
                        else
                        {
                            Serilog.Log.Error("Failed SystemDeviceBusId.GetAsUInt method", "ConnectDeviceTask");
                            connectionResult = ConnectionResult.DeviceNotInRange;
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        connectionResult = ConnectionResult.GeneralError;
                        Serilog.Log.Error(ex, "Unable to init the device");
                        return;
                    }

                    // Connect device.
                    Nlc.DeviceConnectionStateInfo newConnectionState = Nlc.DeviceConnectionStateInfo.Disconnected;
                    try
                    {
                        // Connecting, reading the name and reading the state share one try. On any
                        // failure the device is disconnected and removed from the adapter again,
                        // so no handle stays registered.
                        _adapter.ConnectDevice(deviceHandle);

                        string deviceName = _adapter.GetDeviceName(deviceHandle);
                        (Id as SystemDeviceBusId).Description = deviceName;
                        newConnectionState = _adapter.GetDeviceConnectionState(deviceHandle);
                    }
                    catch (Exception exception)
                    {
                        PnDCommException nanolibError = exception as PnDCommException;
                        if (nanolibError != null)
                        {
                            Serilog.Log.Error(nanolibError, "Communication Error");
                        }
                        else
                        {
                            Serilog.Log.Error(exception, "Unknown Error");
                        }

                        _adapter.DisconnectDevice(deviceHandle);
                        _adapter.RemoveDevice(deviceHandle);
                        // For EtherCAT the whole adapter is also reconnected after a 3 s pause,
                        // which affects every device on that adapter.
                        if (Id.BusType == BusType.ETHERCAT)
                        {
                            _adapter.Disconnect();
                            Thread.Sleep(3000);
                            _adapter.Connect();
                        }

                        Serilog.Log.Error(exception, "Unable to connect to the device");
                        connectionResult = ConnectionResult.GeneralError;
                        return;
                    }

                    // Try to read extended parameters.
                    if (newConnectionState == Nlc.DeviceConnectionStateInfo.Connected)
                    {
                        // Called twice bacause of bug in nanolib (x7029:00 works after this read).
                        try
                        {
                            SupportedModes = (int)ReadObject(OdAddress.SupportedDriveModes_x6502_x00.Index,
                                OdAddress.SupportedDriveModes_x6502_x00.SubIndex);
                        }
                        catch (Exception ex)
                        {
                            Serilog.Log.Error(ex, Resources.SystemDevice_ConnectDeviceTask_Fail_to_read_supported_modes_);
                        }

                        try
                        {
                            SupportedModes = (int)ReadObject(OdAddress.SupportedDriveModes_x6502_x00.Index, OdAddress.SupportedDriveModes_x6502_x00.SubIndex);
                        }
                        catch (Exception ex)
                        {
                            Serilog.Log.Error(ex, Resources.SystemDevice_ConnectDeviceTask_Fail_to_read_supported_modes_);
                        }
                    }

                    // From here the connect counts as successful even if the reads below fail.
                    // Each value has its own try, so a failure leaves only that value at its
                    // default; SerialNumber, Uid, BootloaderVersion and HardwareGroup keep their
                    // earlier values.
                    connectionResult = ConnectionResult.Success;
                    Serilog.Log.Information("Connected to device: " + Id.ToString() + ".", "ConnectDeviceTask");

                    // Try to read basic parameters.
                    ProductCode = 0;
                    HardwareVersion = lanbenia.pnds.core.Properties.Resources.common_Unknown;
                    FirmwareBuildId = lanbenia.pnds.core.Properties.Resources.common_Unknown;
                    BootloaderBuildId = lanbenia.pnds.core.Properties.Resources.common_Unknown;
                    try
                    {
                        ProductCode = _adapter.GetDeviceProductCode(deviceHandle);
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Warning(ex, nameof(this.ConnectDeviceTask));
                    }

                    try
                    {
                        HardwareVersion = _adapter.GetDeviceHardwareVersion(deviceHandle);
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Warning(ex, "ConnectDeviceTask");
                    }

                    try
                    {
                        SerialNumber = _adapter.GetDeviceSerialNumber(deviceHandle);
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Warning(ex, "ConnectDeviceTask");
                    }

                    // The firmware build id is read only in firmware mode and the bootloader build
                    // id only in bootloader mode; the other one stays Unknown.
                    if (newConnectionState == Nlc.DeviceConnectionStateInfo.Connected)
                    {
                        try
                        {
                            FirmwareBuildId = _adapter.GetDeviceFirmwareBuildId(deviceHandle);
                        }
                        catch (Exception ex)
                        {
                            Serilog.Log.Warning(ex, "ConnectDeviceTask");
                        }
                    }

                    if (newConnectionState == Nlc.DeviceConnectionStateInfo.ConnectedBootloader)
                    {
                        try
                        {
                            BootloaderBuildId = _adapter.GetDeviceBootloaderBuildId(deviceHandle);
                        }
                        catch (Exception ex)
                        {
                            Serilog.Log.Warning(ex, "ConnectDeviceTask");
                        }
                    }

                    try
                    {
                        Uid = _adapter.GetDeviceUid(deviceHandle);
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Warning(ex, "ConnectDeviceTask");
                    }

                    try
                    {
                        BootloaderVersion = _adapter.GetDeviceBootloaderVersion(deviceHandle);
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Warning(ex, "ConnectDeviceTask");
                    }

                    try
                    {
                        HardwareGroup = _adapter.GetDeviceHardwareGroup(deviceHandle);
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Warning(ex, "ConnectDeviceTask");
                    }

                    // A missing or non-bool setting counts as enabled.
                    var showOutdatedFirmwareMessage = _settingsService[SettingsOptionKeys.ShowOutdatedFirmwareMessage];
                    bool showMsg = true;
                    if (showOutdatedFirmwareMessage is bool)
                    {
                        showMsg = (bool)showOutdatedFirmwareMessage;
                    }

                    if (showMsg)
                    {
                        // The asset lookup runs on a background task and does not delay the
                        // connect. Each digit run is padded to 10 characters, so versions sort
                        // numerically: 1.10 becomes 0000000001.0000000010 and sorts above 1.9. The
                        // installed version is FirmwareBuildId without FIR-v, and the message
                        // appears when the latest version text does not contain it; ticking the
                        // dialog's box turns the message off.
                        _ = Task.Factory.StartNew(
                            async () =>
                            {
                                Dictionary<Release, AssetInformation> firmwareAssets =
                                    await _assetService.LoadAssets(DeviceName);
                                if (firmwareAssets.Any())
                                {
                                    // Comparing actual firmware to the latest available firmware
                                    string latestFirmwareVersion = firmwareAssets
                                        .OrderByDescending(obj => Regex.Replace(obj.Key.Version, @"\d+", m => m.Value.PadLeft(10, '0'))).First().Key.Version;
                                    string actualFirmwareVersion = FirmwareBuildId.Replace("FIR-v", "");

                                    // Firemware is likely outdated
                                    if (!latestFirmwareVersion.Contains(actualFirmwareVersion))
                                    {
                                        bool isChecked = _dialogService.ShowMessage(Resources.CaptionFirmwareOutdated,
                                                       Resources.MessageFirmwareOutdated, true);

                                        _settingsService[SettingsOptionKeys.ShowOutdatedFirmwareMessage] = !isChecked;
                                    }
                                }
                            });
                    }

                    // Set last in the try, so the polling threads start only after all
                    // connect-time reads have finished.
                    ConnectionState = newConnectionState;
                }
                finally
                {
                    if (connectionResult == ConnectionResult.Success)
                    {
                        // Any connected state other than the bootloader is reported as
                        // ConnectedToFirmware.
                        if (ConnectionState == Nlc.DeviceConnectionStateInfo.ConnectedBootloader)
                        {
                            SystemConnectionState = SystemConnectionState.ConnectedToBootloader;
                        }
                        else
                        {
                            SystemConnectionState = SystemConnectionState.ConnectedToFirmware;
                        }

                        // Must follow the state change: AddCommObjectEntryCollection schedules
                        // only while ConnectedToFirmware, so this call is what actually starts
                        // status polling.
                        CommonObjectsCollectionUpdate();

                        // The result is discarded; ReadNanoJVersion stores NanoJVersion itself.
                        _ = ReadNanoJVersion();
                    }
                    else
                    {
                        Serilog.Log.Information($"{connectionResult} - " +
                                                        "Cannot connect to device: " + Id.ToString() + ".",
                                                        "ConnectDeviceTask");
                        // On failure the ConnectionState setter also stops any threads and shuts
                        // down logging, and dropping the adapter means a later connect copies it
                        // afresh.
                        ConnectionState = Nlc.DeviceConnectionStateInfo.Disconnected;
                        SystemConnectionState = SystemConnectionState.Disconnected;
                        _adapter = null;
                    }

                    _ = Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            ResetAttribyteProperties();

                            NotifyPropertyChanged(nameof(ConnectionState));
                            NotifyPropertyChanged(nameof(IsConnectedAny));
                        }),
                        new object[] { });
                }
            }

            /// <summary>
            /// Gets NanoJ version. Nanoj does not support <c>ProgramControl</c> object so it is not included the the dictionary and it is meant for any local
            /// commands that can read any file-error or adjust to the, possibly different, supported NanoJ version.
            /// </summary>
            public uint NanoJVersion { get; private set; }

            /// <summary>
            /// Reads NanoJ version and return that value if <c>ProgramControl</c> object exists.
            /// </summary>
            /// <returns>true if <c>ProgramControl</c> OD value can be read from device</returns>
            public bool ReadNanoJVersion()
            {
                // NanoJVersion stays 0 unless firmware is connected, an adapter exists and the
                // build id does not contain FIR-v1650.
                if (_adapter is null || ConnectionState != Nlc.DeviceConnectionStateInfo.Connected || FirmwareBuildId.Contains("FIR-v1650"))
                {
                    NanoJVersion = 0;
                    return false;
                }

                try
                {
                    NanoJVersion = (uint)ReadObject(0x2303, 0x01);
                    // Values other than the two accepted ones are stored as 0 but still return
                    // true, so true only means the object could be read.
                    if (NanoJVersion != 0x200 && NanoJVersion != 0x300)
                    {
                        NanoJVersion = 0;
                    }

                    return true;
                }
                catch (PnDCommException exception)
                {
                    Serilog.Log.Warning(exception, nameof(ReadNanoJVersion));
                    NanoJVersion = 0;
                    return false;
                }
            }

            /// <summary>
            /// Disconnects the device.
            /// </summary>
            public void DisconnectPrivate(bool sync)
            {
                // Starts a disconnect thread only from a connected state, and without sync returns
                // at once. With sync it joins that thread and repeats until the state is
                // Disconnected, so a call made during a connect waits for that connect to end and
                // then disconnects.
                do
                {
                    Thread syncThread = null;

                    lock (_lock)
                    {
                        // Ongoing connect/disconnect action.
                        if (SystemConnectionState == SystemConnectionState.ConnectedToFirmware ||
                            SystemConnectionState == SystemConnectionState.ConnectedToBootloader)
                        {
                            // Prepare async thread which will call DisconnectDeviceTask()
                            SystemConnectionState = SystemConnectionState.Disconnecting;
                            syncThread = SafeCallThread.Create(DisconnectDeviceTask);
                            SafeCallThread.Run(syncThread);
                        }
                    }

                    if (!sync)
                    {
                        return;
                    }

                    syncThread?.Join();
                } while (SystemConnectionState != SystemConnectionState.Disconnected);
            }

            private void DisconnectDeviceTask()
            {
                // The device is removed from the adapter before the state changes. Setting
                // ConnectionState to NotConnected stops the polling threads and joins them. A lost
                // adapter can throw here; the device is then still taken as disconnected.
                try
                {
                    _adapter.DisconnectDevice(deviceHandle);
                    _adapter.RemoveDevice(deviceHandle);
                }
                catch (Exception exception)
                {
                    Serilog.Log.Warning(exception, nameof(DisconnectDeviceTask));
                }

                ConnectionState = Nlc.DeviceConnectionStateInfo.Disconnected;
                SystemConnectionState = SystemConnectionState.Disconnected;
                _adapter = null;

                // The attribute resets and notifications are posted, so they reach the UI after
                // the state fields already read Disconnected.
                _ = Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        ResetAttribyteProperties();

                        NotifyPropertyChanged(nameof(ConnectionState));
                        NotifyPropertyChanged(nameof(IsConnectedAny));
                    }),
                    new object[] { });
            }

            #endregion Connection

            #region Specific Commands

            /// <summary>
            /// Builds per-device collection ids, for example MotorStop- followed by the decimal
            /// hash of Id; the same id later removes the collection after the write.
            /// </summary>
            private string GetDeviceIdAsStr(string prefixString)
            {
                string deviceId = Id.GetHashCode().ToString();
                deviceId = prefixString + deviceId;
                return deviceId;
            }

            private static CommObjectEntryCollection GetGlobalOdCollection(string collectionId)
            {
                return GlobalCurrentValueCommObjectEntryCollection.Instance.GetCollectionFromId(collectionId);
            }

            private ObjectSubEntryBase GetOdItem(ushort odIndex, byte odSubIndex)
            {
                return DeviceDictionary.GetObject(odIndex, odSubIndex);
            }

            /// <summary>
            /// Queues the collection and, when it was queued, blocks until it is processed. It is
            /// removed from the global registry either way, so the next command with this id starts
            /// from an empty collection. Returns false when communication is not Started.
            /// </summary>
            private bool ExecuteWriteCommands(CommObjectEntryCollection odWriteCommands, string collectionId)
            {
                bool ret = WriteCommObjects(odWriteCommands);
                if (ret)
                {
                    odWriteCommands.Wait();
                }

                GlobalCurrentValueCommObjectEntryCollection.Instance.RemoveCollectionById(collectionId);

                return ret;
            }

            // One is used for the easy, non ui commands and good and effective examples for motor control.
            public void SetModeProfileVelocity()
            {
                if (IsConnectedFirmware)
                {
                    string collectionId = GetDeviceIdAsStr("SetModeProfileVelocity-");
                    CommObjectEntryCollection odWriteCommands = GetGlobalOdCollection(collectionId);
                    // Entries are written in the order they were added: control word first, then
                    // the mode of operation.
                    odWriteCommands.AddWriteCommand(GetOdItem(OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex), 6);
                    odWriteCommands.AddWriteCommand(GetOdItem(OdAddress.ModesOfOperation_x6060_x00.Index, OdAddress.ModesOfOperation_x6060_x00.SubIndex), 3);
                    _ = ExecuteWriteCommands(odWriteCommands, collectionId);
                }
            }

            public bool SetStateOperationEnable()
            {
                if (ConnectionState != Nlc.DeviceConnectionStateInfo.Connected)
                {
                    return false;
                }

                // The transition runs on the calling thread and can block for several polling
                // intervals.
                return DS402StateTransition(DS402State.OperationEnabled);
            }
            public bool SetStateSwitchedOn()
            {
                if (ConnectionState != Nlc.DeviceConnectionStateInfo.Connected)
                {
                    return false;
                }

                return DS402StateTransition(DS402State.SwitchenOn);
            }

            // One is used for the easy, non ui commands and good and effective examples for motor control.
            public void SetVelocityParameters(int velocity, int acceleration, int deceleration)
            {
                if (IsConnectedFirmware)
                {
                    string collectionId = GetDeviceIdAsStr("SetVelocityParameters-");
                    CommObjectEntryCollection odWriteCommands = GetGlobalOdCollection(collectionId);
                    odWriteCommands.AddWriteCommand(GetOdItem(OdAddress.TargetVelocity_x60FF_x00.Index, OdAddress.TargetVelocity_x60FF_x00.SubIndex), velocity);
                    odWriteCommands.AddWriteCommand(GetOdItem(OdAddress.ProfileAcceleration_x6083_x00.Index, OdAddress.ProfileAcceleration_x6083_x00.SubIndex), acceleration);
                    odWriteCommands.AddWriteCommand(GetOdItem(OdAddress.ProfileDeceleration_x6084_x00.Index, OdAddress.ProfileDeceleration_x6084_x00.SubIndex), deceleration);
                    _ = ExecuteWriteCommands(odWriteCommands, collectionId);
                }
            }

            /// <summary>
            /// This a torque command that is like a direct struct as in a command write command straight to the device.
            /// It uses a state machine in DS402, (the ds402ckecker) which is what we want for the Profibute integration,
            /// but it will be best to make command like this by collections such  as the controller in the Assistant.
            /// </summary>
            /// <param name="targetTorque">Torque value with thousandths, 1k = 1Nm </param>
            /// <param name="maxTorque">Maximum motor torque with thousandths, 1k = 1 Nm </param>
            /// <param name="torqueSlope">Torque acceleration with thousandths, 1k = 1 Nm </param>
            /// <returns></returns>
            public bool MoveInTorqueMode(long targetTorque, long maxTorque, long torqueSlope)
            {
                // Unlike the collection-based commands, the steps below write straight through the
                // adapter on the calling thread with explicit bit lengths, and any exception gives
                // false.
                if (ConnectionState != Nlc.DeviceConnectionStateInfo.Connected)
                {
                    return false;
                }

                try
                {
                    // Mode of operation: torque
                    _adapter.WriteObject(deviceHandle, OdAddress.ModesOfOperation_x6060_x00.Index, OdAddress.ModesOfOperation_x6060_x00.SubIndex, 4, 8);
                    // If the drive does not show mode 4 right away, it is brought to SwitchenOn
                    // before the torque values are written; the mode is checked again after
                    // OperationEnabled.
                    if ((sbyte)_adapter.ReadObject(deviceHandle, OdAddress.ModesOfOperationDisplay_x6061_x00.Index, OdAddress.ModesOfOperationDisplay_x6061_x00.SubIndex) != 4)
                    {
                        if (!DS402StateTransition(DS402State.SwitchenOn))
                        {
                            return false;
                        }
                    }

                    // Targettorque
                    _adapter.WriteObject(deviceHandle, OdAddress.TargetTorque_x6071_x00.Index, OdAddress.TargetTorque_x6071_x00.SubIndex, targetTorque, 16);

                    // Maxtorque
                    _adapter.WriteObject(deviceHandle, OdAddress.MaxTorque_x6072_x00.Index, OdAddress.MaxTorque_x6072_x00.SubIndex, maxTorque, 16);

                    // Slope
                    _adapter.WriteObject(deviceHandle, OdAddress.TorqueSlope_x6087_x00.Index, OdAddress.TorqueSlope_x6087_x00.SubIndex, torqueSlope, 32);

                    // Perform DS402 Drive State Machine transition to state OPERATION ENABLE.
                    if (!DS402StateTransition(DS402State.OperationEnabled))
                    {
                        return false;
                    }

                    if ((sbyte)_adapter.ReadObject(deviceHandle, OdAddress.ModesOfOperationDisplay_x6061_x00.Index, OdAddress.ModesOfOperationDisplay_x6061_x00.SubIndex) != 4)
                    {
                        return false;
                    }

                    return true;
                }
                catch
                {
                }

                return false;
            }

            // One is used for the easy, non ui commands and good and effective examples for motor control.
            public void MotorStop()
            {
                if (IsConnectedFirmware)
                {
                    string collectionId = GetDeviceIdAsStr("MotorStop-");
                    CommObjectEntryCollection odWriteCommands = GetGlobalOdCollection(collectionId);
                    odWriteCommands.AddWriteCommand(GetOdItem(OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex), 6);
                    _ = ExecuteWriteCommands(odWriteCommands, collectionId);
                }
            }

            // Quick stop
            public void MotorQuickStop()
            {
                if (IsConnectedFirmware)
                {
                    string collectionId = GetDeviceIdAsStr("MotorQuickStop-");
                    CommObjectEntryCollection odWriteCommands = GetGlobalOdCollection(collectionId);
                    odWriteCommands.AddWriteCommand(GetOdItem(OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex), 0);
                    _ = ExecuteWriteCommands(odWriteCommands, collectionId);
                }
            }

            // 0x6040:00 6 -> 7 -> 15 -> 31
            public void MotorAutoSetup()
            {
                if (IsConnectedFirmware)
                {
                    string collectionId = GetDeviceIdAsStr("AutoSetup-");
                    CommObjectEntryCollection odWriteCommands = GetGlobalOdCollection(collectionId);
                    odWriteCommands.AddWriteCommand(GetOdItem(OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex), 6);
                    odWriteCommands.AddWriteCommand(GetOdItem(OdAddress.ModesOfOperation_x6060_x00.Index, OdAddress.ModesOfOperation_x6060_x00.SubIndex), 254);
                    odWriteCommands.AddWriteCommand(GetOdItem(OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex), 6);
                    odWriteCommands.AddWriteCommand(GetOdItem(OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex), 7);
                    odWriteCommands.AddWriteCommand(GetOdItem(OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex), 15);
                    odWriteCommands.AddWriteCommand(GetOdItem(OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex), 31);
                    _ = ExecuteWriteCommands(odWriteCommands, collectionId);
                }
            }

            /// <summary>
            /// This a position command that is like a direct struct as in a command write command straight to the device.
            /// It uses a state machine in DS402, (the ds402ckecker) which is what we want for the Profibute integration,
            /// but it will be best to make command like this by collections such  as the controller in the Assistant.
            /// </summary>
            /// <param name="targetPosition"></param>
            /// <param name="targetVelocity"></param>
            /// <param name="accleration"></param>
            /// <param name="deceleration"></param>
            /// <param name="relative"></param>
            /// <returns></returns>
            public bool MoveToPosition(long targetPosition, long targetVelocity, long accleration, long deceleration, bool relative)
            {
                if (ConnectionState != Nlc.DeviceConnectionStateInfo.Connected)
                {
                    return false;
                }

                try
                {
                    // Follows the torque-mode sequence with mode 1, plus control word 15 before
                    // enabling; returns false if the display object does not show mode 1 after
                    // enabling.
                    _adapter.WriteObject(deviceHandle, OdAddress.ModesOfOperation_x6060_x00.Index, OdAddress.ModesOfOperation_x6060_x00.SubIndex, 1, 8);
                    if ((sbyte)_adapter.ReadObject(deviceHandle, OdAddress.ModesOfOperationDisplay_x6061_x00.Index, OdAddress.ModesOfOperationDisplay_x6061_x00.SubIndex) != 1)
                    {
                        // Perform DS402 Drive State Machine transition to state SWITCH ON.
                        if (!DS402StateTransition(DS402State.SwitchenOn))
                        {
                            return false;
                        }
                    }

                    // Enable many Profile Position Mode extentions.
                    _adapter.WriteObject(deviceHandle, OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 15, 16);

                    // Perform DS402 Drive State Machine transition to state OPERATION ENABLE.
                    if (!DS402StateTransition(DS402State.OperationEnabled))
                    {
                        return false;
                    }

                    if ((sbyte)_adapter.ReadObject(deviceHandle, OdAddress.ModesOfOperationDisplay_x6061_x00.Index, OdAddress.ModesOfOperationDisplay_x6061_x00.SubIndex) != 1)
                    {
                        return false;
                    }

                    // Set target position.
                    _adapter.WriteObject(deviceHandle, OdAddress.TargetPosition_x607A_x00.Index, OdAddress.TargetPosition_x607A_x00.SubIndex, targetPosition, 32);

                    // Set target velocity.
                    _adapter.WriteObject(deviceHandle, OdAddress.ProfileVelocity_x6081_x00.Index, OdAddress.ProfileVelocity_x6081_x00.SubIndex, targetVelocity, 32);

                    // Set acceleration.
                    _adapter.WriteObject(deviceHandle, OdAddress.ProfileAcceleration_x6083_x00.Index, OdAddress.ProfileAcceleration_x6083_x00.SubIndex, accleration, 32);

                    // Set deceleration.
                    _adapter.WriteObject(deviceHandle, OdAddress.ProfileDeceleration_x6084_x00.Index, OdAddress.ProfileDeceleration_x6084_x00.SubIndex, deceleration, 32);

                    // Start the move.
                    if (relative)
                    {
                        // The two start values differ only in bit 6 (127 = 63 + 64), which tells a
                        // relative move from an absolute one.
                        _adapter.WriteObject(deviceHandle, OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 127, 16);
                    }
                    else
                    {
                        _adapter.WriteObject(deviceHandle, OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 63, 16);
                    }

                    return true;
                }
                catch
                {
                }

                return false;
            }

            // Get Statusword
            public void UpdateStatusWord()
            {
                // Without a firmware connection the cached status word is zeroed and no read is
                // attempted.
                if (ConnectionState != Nlc.DeviceConnectionStateInfo.Connected)
                {
                    StatusWord = 0;
                    return;
                }

                StatusWord = (ushort)ReadObject(OdAddress.Statusword_x6041_x00.Index, OdAddress.Statusword_x6041_x00.SubIndex);
            }

            // DriveState Transition according to the DS402 Device Profile for Drives and Motion Control.
            private bool DS402StateTransition(DS402State requiredState)
            {
                // Walks the DS402 state machine one step per loop: decode the status word, stop on
                // success, otherwise write the control word for the next step and sleep one
                // polling interval. With status polling active it relies on the polled status
                // word, so each step sees a fresh value only after the next poll.
                if (ConnectionState != Nlc.DeviceConnectionStateInfo.Connected)
                {
                    return false;
                }

                try
                {
                    DS402State lastState = DS402State.Unknown;
                    int duplicateCounter = 0;
                    while (true)
                    {
                        if (!StatusPollingActive)
                        {
                            StatusWord = (ushort)ReadObject(OdAddress.Statusword_x6041_x00.Index, OdAddress.Statusword_x6041_x00.SubIndex);
                        }

                        DS402State actualState = DS402StateHelper.DecodeStatusWord(_statusWord);

                        // Required state reached.
                        if (actualState == requiredState)
                        {
                            return true;
                        }

                        // Counting identical states to track errors and avoid loop processing.
                        if (lastState == actualState)
                        {
                            // Gives up after 20 repeats of the previous state, and the count is
                            // not reset when the state changes. Example: with a 200 ms interval
                            // the warning reports 20 × 200 = 4000 ms.
                            if (duplicateCounter >= 20)
                            {
                                int waitedTime = duplicateCounter * PollingInterval;
                                Serilog.Log.Warning($"Unable to reach required state '{requiredState}' after {waitedTime} milliseconds");
                                return false;
                            }

                            duplicateCounter++;
                        }

                        lastState = actualState;

                        // Executing next transition according to the actual state.
                        switch (actualState)
                        {
                            // Decoded states without a case write nothing and count as repeats
                            // until the limit ends the loop.
                            case DS402State.SwitchOnDisabled:
                                // Comparisons use the numeric order of the DS402State values; a
                                // target below ReadyToSwitchOn cannot be reached from here and
                                // gives false.
                                if (requiredState < DS402State.ReadyToSwitchOn)
                                {
                                    return false;
                                }

                                _adapter.WriteObject(deviceHandle, OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 6, 16);
                                break;
                            case DS402State.ReadyToSwitchOn:
                                if (requiredState < DS402State.OperationEnabled)
                                {
                                    _adapter.WriteObject(deviceHandle, OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 4, 16);
                                }
                                else
                                {
                                    _adapter.WriteObject(deviceHandle, OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 7, 16);
                                }

                                break;
                            case DS402State.SwitchenOn:
                                if (requiredState < DS402State.OperationEnabled)
                                {
                                    _adapter.WriteObject(deviceHandle, OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 6, 16);
                                }
                                else
                                {
                                    _adapter.WriteObject(deviceHandle, OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 15, 16);
                                }

                                break;
                            case DS402State.OperationEnabled:
                                if (requiredState < DS402State.OperationEnabled)
                                {
                                    _adapter.WriteObject(deviceHandle, OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 7, 16);
                                }
                                else
                                {
                                    _adapter.WriteObject(deviceHandle, OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 2, 16);
                                }

                                break;
                            case DS402State.QuickStopActive:
                                _adapter.WriteObject(deviceHandle, OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 4, 16);
                                break;
                        }

                        // An interval of 0 makes this a zero-length sleep.
                        Thread.Sleep(PollingInterval);
                    }
                }
                catch
                {
                }

                // Any exception, such as a failed read or write, ends the loop with false.
                return false;
            }

            public int GetErrorCodeNanoJ()
            {
                return (int)ReadObject(OdAddress.NanoJErrorCode_x2302_x00.Index, OdAddress.NanoJErrorCode_x2302_x00.SubIndex);
            }

            public List<string> GetDeviceErrorList()
            {
                var errorList = new List<string>();
                // Subindex 0 holds the count, and subindexes 1 to count hold the entries; a count
                // of 0 returns an empty list. Each entry is read as bytes and turned into text by
                // the device error service.
                int errorCount = (int)ReadObject(OdAddress.PredefinedErrorField_x1003_x00.Index, OdAddress.PredefinedErrorField_x1003_x00.SubIndex); // Read: How many errors?

                for (int i = 1; i <= errorCount; i++)
                {
                    byte[] data = ReadBytes(OdAddress.PredefinedErrorField_x1003_x00.Index, (byte)i);
                    string txt = _deviceErrorService.ParseOD1003ErrorBytes(data, true);
                    errorList.Add(txt);
                }

                return errorList;
            }

            public void ClearDeviceError()
            {
                if (IsConnectedFirmware)
                {
                    // Order: clear the control word, stop NanoJ if its object exists, read the
                    // control word back, set the reset bit and write it, and finally set the error
                    // list count to 0.
                    WriteObject(DeviceSpecificControlWord, 0, 0);

                    if (DeviceDictionary.IsObjectExist(OdAddress.NanoJControl_x2300_x00.Index, OdAddress.NanoJControl_x2300_x00.SubIndex))
                    {
                        // Make sure NanoJ is stopped!
                        WriteObject(OdAddress.NanoJControl_x2300_x00.Index, OdAddress.NanoJControl_x2300_x00.SubIndex, 0);
                    }

                    int controlword = (int)ReadObject(DeviceSpecificControlWord, 0); // Read Controlword
                    controlword |= 0x80; // Set bit 'Fault reset'
                    WriteObject(DeviceSpecificControlWord, 0, controlword);
                    WriteObject(OdAddress.PredefinedErrorField_x1003_x00.Index, OdAddress.PredefinedErrorField_x1003_x00.SubIndex, 0);
                }
            }

            /// <summary>
            /// The function will identify if the Nanolib log message is for this device instead of a reading all message log and this is more efficient.
            /// </summary>
            /// <param name="nanolibLogMessage"></param>
            /// <returns></returns>
            public bool IsDeviceNameInLogMessage(string nanolibLogMessage)
            {
                // Ordinal substring match; false when either string is empty or whitespace, which
                // includes any time before the first connect.
                return !string.IsNullOrWhiteSpace(nanolibLogMessage) && !string.IsNullOrWhiteSpace(_deviceIdForLogMessages) && nanolibLogMessage.Contains(_deviceIdForLogMessages, StringComparison.Ordinal);
            }
            /// <summary>
            /// This is a storing function, which writes data to the non-volatile memory, such as parameter store in p-tune.
            /// </summary>
            /// <param name="category"></param>
            public void StoreParametersByCategory(byte category)
            {
                // The category selects the subindex of 0x1010; IsStoreCommandFinished reads that
                // same subindex and treats 1 as done.
                WriteObject(OdAddress.StoreParameters_x1010_x00.Index, category, OdAddress.MagicNumber_SAVE_x65766173);
            }

            // General return function to see if the store and load commands have finished
            public bool IsStoreCommandFinished(byte category)
            {
                if (ReadObject(OdAddress.StoreParameters_x1010_x00.Index, category) == 1)     // When the value is finished.
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// This is a restoring function, which sends data from the non-volatile memory, such as parameter restore in p-tune.
            /// </summary>
            /// <param name="category"></param>
            public void RestoreParametersByCategory(byte category)
            {
                // The category selects the subindex of 0x1011; IsRestoreCommandFinished reads that
                // same subindex and treats 1 as done.
                WriteObject(OdAddress.RestoreDefaultParameters_x1011_x00.Index, category, OdAddress.MagicNumber_LOAD_x64616F6C);
            }

            public bool IsRestoreCommandFinished(byte category)
            {
                if (ReadObject(OdAddress.RestoreDefaultParameters_x1011_x00.Index, category) == 1)     // When the value is finished.
                {
                    return true;
                }

                return false;
            }

            public void RebootAndDisconnect()
            {
                // A 300 ms delay becomes 1 s on the single-digit command path. If Reboot fails,
                // ArgumentException is thrown and the device stays connected.
                if (Reboot(300))
                {
                    Disconnect();
                }
                else
                {
                    throw new ArgumentException();
                }
            }

            /// <summary>
            /// This function removes the NanoJ program from the device, which is useful for development and testing purposes.
            /// The parameters of the device are not affected and domain object 0x2520 (NanoJ Matching) may be stored to allow
            /// program-less NanoJ parameter setting/reading (custom tuning application), this object starts at 0x2520 (NanoJ Function Block 01) - 0x253F
            /// </summary>
            public void RemoveProgramNanoJ()
            {
                // Only a status of exactly 1 triggers the stop; any other value skips it but still
                // waits the full second.
                if (_nanoJStatus == 1)
                {
                    WriteObject(OdAddress.NanoJControl_x2300_x00.Index, OdAddress.NanoJControl_x2300_x00.SubIndex, 0);
                }
                //Seems like NanoJ isn't erasing if its executed directly after being paused, so we added 1000ms sleep before executing,
                //otherwise is executes warning: 0x44. Not added to nanolib yet.
                Thread.Sleep(1000);
                WriteObject(OdAddress.ProgramControlNanoJ_x1F51_x02.Index, OdAddress.ProgramControlNanoJ_x1F51_x02.SubIndex, 16);
            }

            /// <summary>
            /// Depends on _nanoJStatus, which changes only through the common-objects polling; bit
            /// 0x04 is reported as running and bit 0x01 as uploaded. After the start write it
            /// checks the field in a tight loop for up to 5 s and returns Unknown if neither bit
            /// appears.
            /// </summary>
            public NanoJProgramStatus RunNanoJProgram()
            {
                if ((_nanoJStatus & 0x04) > 0)
                {
                    return NanoJProgramStatus.NanoJRunning;
                }

                if ((_nanoJStatus & 0x01) > 0)
                {
                    return NanoJProgramStatus.NanoJAlreadyUploaded;
                }

                WriteObject(OdAddress.NanoJControl_x2300_x00.Index, OdAddress.NanoJControl_x2300_x00.SubIndex, 1);
                Stopwatch watch = new Stopwatch();
                watch.Start();
                while (watch.ElapsedMilliseconds < 5000)
                {
                    if ((_nanoJStatus & 0x04) > 0)
                    {
                        return NanoJProgramStatus.NanoJRunning;
                    }

                    if ((_nanoJStatus & 0x01) > 0)
                    {
                        return NanoJProgramStatus.NanoJUploaded;
                    }
                }

                return NanoJProgramStatus.Unknown;
            }

            #endregion Specific Commands

            #region EmergencyStop

            /// <summary>
            /// Writes 0 to the device-specific control word through the write queue and waits for
            /// it; when communication is not Started it returns without waiting. The collection is
            /// removed from the registry in both cases.
            /// </summary>
            public void EmergencyStopActivated()
            {
                if (ConnectionState == Nlc.DeviceConnectionStateInfo.Connected)
                {
                    string collectionId = GetDeviceIdAsStr("EmergencyStopActivated-");
                    CommObjectEntryCollection odWriteCommands = GetGlobalOdCollection(collectionId);
                    odWriteCommands.AddWriteCommand(DeviceDictionary.GetObject(DeviceSpecificControlWord, 0), 0);
                    if (WriteCommObjects(odWriteCommands))
                    {
                        odWriteCommands.Wait();
                    }

                    GlobalCurrentValueCommObjectEntryCollection.Instance.RemoveCollectionById(
                        "EmergencyStopActivated-" + Id.GetHashCode());
                }
            }

            #endregion EmergencyStop

            #region Profinet

            public bool IsProfinetControllerEnabled
            {
                get
                {
                    try
                    {
                        // True only when the object exists and bit 8 is set. Example: 0x0100 gives
                        // true and 0x00FF gives false. Read errors are logged as warnings and give
                        // false.
                        if (DeviceDictionary.IsObjectExist(OdAddress.x0968_x00.Index, OdAddress.x0968_x00.SubIndex))
                        {
                            uint controllerStatus = (uint)ReadObject(OdAddress.x0968_x00.Index, OdAddress.x0968_x00.SubIndex);
                            int bit8Mask = 1 << 8;

                            if ((controllerStatus & bit8Mask) != 0)
                            {
                                return true;
                            }
                        }
                    }
                    catch
                    {
                        Serilog.Log.Warning("Cannot read from 0x0968:0x00");
                    }

                    return false;
                }
            }

            /// <summary>
            /// Evaluated on every access, so each use reads 0x0968:00 from the device whenever
            /// 0x0967:00 is in the dictionary. Callers always pair the returned index with subindex
            /// 0.
            /// </summary>
            public ushort DeviceSpecificControlWord
            {
                get
                {
                    if (DeviceDictionary.IsObjectExist(OdAddress.x0967_x00.Index, OdAddress.x0967_x00.SubIndex) && IsProfinetControllerEnabled)
                    {
                        return OdAddress.x0967_x00.Index;
                    }

                    return OdAddress.Controlword_x6040_x00.Index;
                }
            }

            #endregion Profinet
            #region Check
            /// <summary>
            /// Asks the adapter for the live state of this handle; the reconnect timer uses it to
            /// check bootloader connections.
            /// </summary>
            public Nlc.DeviceConnectionStateInfo CheckDeviceConnectionState()
            {
                return _adapter.CheckDeviceConnectionState(deviceHandle);
            }
            #endregion Check
        }
    }
}
