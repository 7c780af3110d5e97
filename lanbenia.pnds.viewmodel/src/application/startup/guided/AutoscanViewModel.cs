/*
 * View model for the autoscan step of a guided startup: the user picks bus adapter types through
 * an "All" checkbox or per-bus chips, then starts a scan that finds devices and lets the user
 * choose some of them. StartAutoscan first calls FetchAdapters, which gets adapters from the comm
 * service, filters them by the selected types and adds placeholder rows for selected types with no
 * adapter. ScanForDevices then walks Adapters on a background task, and each adapter that connects
 * is scanned. Each device found is read for identity data, classified through the EPIM service and
 * added to ScannedDevices, and its image is loaded. CurrentScanAdapter is shared with the
 * ScanEventHandler callback, and _autoscanCts is shared with CancelAutoscan. Next sends the
 * checked devices in a message, and a GuidedStartupResetMessage restores the initial state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.epim;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.services.nanolib.service.iface;
using lanbenia.wpfbase.utils;
using Nlc;
using Serilog;

namespace lanbenia.pnds.viewmodel.application.startup.guided;

public partial class AutoscanViewModel : ObservableRecipient, IRecipient<GuidedStartupResetMessage>
{
    /// <summary>
    /// Supplies every known adapter through GetAllAdapters, and FetchAdapters groups and filters
    /// them.
    /// </summary>
    private readonly ICommService _communicationService;

    /// <summary>
    /// Looked up by device name both for classification (category and motor type) and for the
    /// device image.
    /// </summary>
    private readonly EpimDeviceQueryService _epimDeviceQueryService;

    /// <summary>
    /// This is every adapter type except the "All" entry, which stands for BusType.UNKNOWN.
    /// </summary>
    public IEnumerable<ObservableMultiselectData<BusType>> BusAdapterTypes =>
        AdapterTypes.Where(x => x.Key != "All");

    [ObservableProperty] private string _infoText = string.Empty;

    [ObservableProperty]
    private ObservableCollection<ObservableMultiselectData<BusType>> _adapterTypes = [];

    /// <summary>
    /// Keys of the selected entries: ["All"] alone while the All checkbox is selected, otherwise
    /// chip labels. The scan filter in FetchAdapters reads the IsSelected flags on AdapterTypes,
    /// not this collection.
    /// </summary>
    [ObservableProperty] private ObservableCollection<string> _selectedAdapters = [];

    [ObservableProperty] private ObservableMultiselectData<BusType> _selectedAdapter;

    [ObservableProperty] private string _scanProgressText = string.Empty;

    /// <summary>
    /// Last progress value written to an adapter status; starting at -1 makes the first Progress
    /// event with any value of 0 or more update the status.
    /// </summary>
    private int _oldProgress = -1;

    /// <summary>
    /// Adapter being scanned right now; ScanEventHandler writes its status, and while it is null
    /// the callback ignores every event.
    /// </summary>
    [ObservableProperty] private ObservableAdapterInfo _currentScanAdapter;

    [ObservableProperty] private ObservableCollection<ObservableDeviceInfo> _scannedDevices = [];

    [ObservableProperty] private double _autoscanProgress;

    [ObservableProperty] private bool _isAutoscanActive;

    [ObservableProperty] private bool _isAutoscanCancellable = true;

    /// <summary>
    /// Created anew for each run in StartAutoscan and disposed in its finally block; CancelAutoscan
    /// cancels it.
    /// </summary>
    private CancellationTokenSource _autoscanCts;

    [ObservableProperty] private bool _hasAutoscanStarted;

    [ObservableProperty] private bool _scanWasInterrupted;

    [ObservableProperty] private string _selectionSummaryText = string.Empty;

    [ObservableProperty] private bool _isAutoscanNextEnabled;

    [ObservableProperty] private bool _isScanLogVisible;

    /// <summary>
    /// Replacing this collection also raises HasScanLogs and re-evaluates whether the scan log can
    /// be toggled.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasScanLogs))]
    [NotifyCanExecuteChangedFor(nameof(ChangeScanLogVisibilityCommand))]
    private ObservableCollection<ObservableAdapterInfo> _adapters = new();

    public bool HasScanLogs => Adapters.Count > 0;

    [ObservableProperty] private string _scanLogInfoText = Resources.AutoscanViewModel_ShowScanLogs;

    /// <summary>
    /// Shown while ScannedDevices is empty; a finished run with no devices swaps in the no-devices
    /// text, and a reset restores the initial text.
    /// </summary>
    [ObservableProperty]
    private string _scanEmptyMessage = InitialScanEmptyMessage;

    private static readonly string InitialScanEmptyMessage = Resources.AutoscanViewModel_InitialScanEmptyMessage;

    [ObservableProperty] private bool _isNavigationEnabled = true;

    public AutoscanViewModel(ICommService commService, EpimDeviceQueryService epimDeviceQueryService)
    {
        // Activating the recipient registers it with the messenger, so GuidedStartupResetMessage
        // reaches Receive.
        IsActive = true;
        _communicationService = commService;
        _epimDeviceQueryService = epimDeviceQueryService;
        AdapterTypes = new ObservableCollection<ObservableMultiselectData<BusType>>(GenerateAdapterTypes());
        SelectedAdapters = new ObservableCollection<string>(["All"]);
        // Starts with only "All" selected; bus entries begin unselected and disabled, so
        // StartAutoscan cannot run until a bus type is selected.
        SelectedAdapter = AdapterTypes.FirstOrDefault(x => x.Key == "All");
    }

    [RelayCommand]
    private void AutoscanBusCheckboxClicked(ObservableMultiselectData<BusType> checkboxData)
    {
        // The bound checkbox has already changed IsSelected, so this reads the new state:
        // selecting All disables every other entry, and clearing All enables them again.
        if (checkboxData.Key == "All")
        {
            foreach (var ad in AdapterTypes)
            {
                if (ad.Key != checkboxData.Key)
                {
                    if (checkboxData.IsSelected)
                        ad.IsEnabled = false;
                    else
                        ad.IsEnabled = true;
                }
            }
        }

        // Example: All cleared, CANopen and USB checked gives ["CANopen", "USB"].
        if (checkboxData.Key == "All" && checkboxData.IsSelected)
            SelectedAdapters = new ObservableCollection<string>(["All"]);
        else
            SelectedAdapters = new ObservableCollection<string>(
                AdapterTypes.Where(x => x.IsSelected).Select(x => x.Key).ToList());

        SelectedAdapter = checkboxData;
        // Assigning a new collection instance runs OnAdapterTypesChanged, which refreshes
        // BusAdapterTypes and the StartAutoscan CanExecute; changing IsSelected on an item does
        // not do this.
        AdapterTypes = new ObservableCollection<ObservableMultiselectData<BusType>>(AdapterTypes.ToList());
    }

    [RelayCommand]
    private void ToggleAdapterChip(ObservableMultiselectData<BusType> adapterType)
    {
        // A null parameter from the view is ignored.
        if (adapterType == null) return;
        adapterType.IsSelected = !adapterType.IsSelected;
        // Built from BusAdapterTypes, so "All" never appears here, unlike in the checkbox path.
        SelectedAdapters = new ObservableCollection<string>(
            BusAdapterTypes.Where(x => x.IsSelected).Select(x => x.Key).ToList());
        AdapterTypes = new ObservableCollection<ObservableMultiselectData<BusType>>(AdapterTypes.ToList());
    }

    [RelayCommand]
    private void SelectAllAdapters()
    {
        // Only bus entries change; the "All" entry keeps its current flags.
        foreach (var ad in BusAdapterTypes)
            ad.IsSelected = true;
        SelectedAdapters = new ObservableCollection<string>(BusAdapterTypes.Select(x => x.Key).ToList());
        AdapterTypes = new ObservableCollection<ObservableMultiselectData<BusType>>(AdapterTypes.ToList());
    }

    [RelayCommand]
    private void SelectNoAdapters()
    {
        foreach (var ad in BusAdapterTypes)
            ad.IsSelected = false;
        // With nothing selected, CanStartAutoscan turns false after the collection is replaced
        // below.
        SelectedAdapters = new ObservableCollection<string>();
        AdapterTypes = new ObservableCollection<ObservableMultiselectData<BusType>>(AdapterTypes.ToList());
    }

    /// <summary>
    /// Selects and enables every bus adapter type for the chip selector.
    /// </summary>
    public void InitializeForChipSelector()
    {
        foreach (var ad in BusAdapterTypes)
        {
            // Enabling is needed because a selected All checkbox may have disabled these entries
            // earlier.
            ad.IsSelected = true;
            ad.IsEnabled = true;
        }

        SelectedAdapters = new ObservableCollection<string>(BusAdapterTypes.Select(x => x.Key).ToList());
        AdapterTypes = new ObservableCollection<ObservableMultiselectData<BusType>>(AdapterTypes.ToList());
    }

    /// <summary>
    /// Each BusType value maps to one chip. UNKNOWN becomes "All", starting selected and enabled. An
    /// unlisted enum value throws, so a new bus type cannot appear without a label.
    /// </summary>
    private static List<ObservableMultiselectData<BusType>> GenerateAdapterTypes()
    {
        var entries = new List<ObservableMultiselectData<BusType>>();
        foreach (BusType type in Enum.GetValues(typeof(BusType)))
        {
            switch (type)
            {
                case BusType.CAN_BUS:
                    // The two false flags are the opposite of the "All" entry's true, true, so bus
                    // entries start unselected and disabled.
                    entries.Add(new ObservableMultiselectData<BusType>(type, "CANopen", false, false));
                    break;
                case BusType.MODBUS_RTU:
                    entries.Add(new ObservableMultiselectData<BusType>(type, "Modbus RTU", false, false));
                    break;
                case BusType.MODBUS_TCP:
                    entries.Add(new ObservableMultiselectData<BusType>(type, "Modbus TCP", false, false));
                    break;
                case BusType.USB:
                    entries.Add(new ObservableMultiselectData<BusType>(type, "USB", false, false));
                    break;
                case BusType.RESTFUL:
                    entries.Add(new ObservableMultiselectData<BusType>(type, "Ethernet (REST)", false, false));
                    break;
                case BusType.PROFINET:
                    entries.Add(new ObservableMultiselectData<BusType>(type, "Profinet", false, false));
                    break;
                case BusType.ETHERCAT:
                    entries.Add(new ObservableMultiselectData<BusType>(type, "EtherCAT", false, false));
                    break;
                case BusType.UNKNOWN:
                    entries.Add(new ObservableMultiselectData<BusType>(type, "All", true, true));
                    break;
                default:
                    throw new NotImplementedException(
                        "New adapter type added - " + Enum.GetName(typeof(BusType), type) + ", adjust implementation!");
            }
        }

        return entries;
    }

    /// <summary>
    /// Progress callback passed to IBusAdapter.ScanBus; it writes the status text of
    /// CurrentScanAdapter and always returns an empty ResultVoid.
    /// </summary>
    private ResultVoid ScanEventHandler(object sender, BusScanInfo info, DeviceIdVector devicesFound, int data)
    {
        var oa = CurrentScanAdapter;

        if (oa == null)
            return new ResultVoid();

        switch (info)
        {
            case BusScanInfo.Start:
                oa.Status = Resources.AutoscanViewModel_ScanStartedStatus;
                break;
            case BusScanInfo.Progress:
                // Repeated values are dropped: events with 10, 10, 20 update the status twice.
                if (_oldProgress != data)
                {
                    oa.Status = string.Format(Resources.AutoscanViewModel_ProgressStatus, data);
                    _oldProgress = data;
                }
                break;
            case BusScanInfo.Finished:
                oa.Status = Resources.AutoscanViewModel_FinishedStatus;
                break;
        }

        // Raised for the whole collection so that views bound to Adapters pick up the changed
        // status.
        OnPropertyChanged(nameof(Adapters));

        return new ResultVoid();
    }

    /// <summary>
    /// At least one bus chip must be selected, and "All" does not count; OnIsAutoscanActiveChanged
    /// and OnAdapterTypesChanged re-evaluate this.
    /// </summary>
    private bool CanStartAutoscan() => !IsAutoscanActive && BusAdapterTypes.Any(x => x.IsSelected);

    [RelayCommand(CanExecute = nameof(CanStartAutoscan))]
    private async Task StartAutoscan()
    {
        // Navigation is locked for the whole run, and the finally block unlocks it on success,
        // cancellation or failure.
        _autoscanCts = new CancellationTokenSource();
        IsNavigationEnabled = false;
        IsAutoscanActive = true;
        HasAutoscanStarted = true;
        ScanWasInterrupted = false;
        // Cleared so that callbacks are ignored until ScanAdapter assigns the first adapter.
        CurrentScanAdapter = null;

        try
        {
            var adapts = await FetchAdapters();
            // Replacing Adapters also raises HasScanLogs, so the scan log becomes available once
            // adapters are listed.
            Adapters = new ObservableCollection<ObservableAdapterInfo>(adapts);
            await ScanForDevices(_autoscanCts.Token);

            ScanProgressText = BuildScanSummary();

            if (ScannedDevices.Count == 0)
                ScanEmptyMessage = Resources.AutoscanViewModel_NoDevicesFoundMessage;

            UpdateAutoscanNext();
        }
        catch (OperationCanceledException canEx)
        {
            Log.Information(canEx, "Autoscan canceled by user");
            AutoscanProgress = 0;
            var currAdapt = CurrentScanAdapter;
            if (currAdapt != null)
                currAdapt.Status = Resources.AutoscanViewModel_CanceledByUserStatus;

            ScanProgressText = Resources.AutoscanViewModel_ScanCanceledMessage;
            ScanWasInterrupted = true;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Autoscan failed unexpectedly");
            ScanProgressText = Resources.AutoscanViewModel_ScanFailedMessage;
            ScanWasInterrupted = true;
        }
        finally
        {
            _autoscanCts.Dispose();
            IsNavigationEnabled = true;
            IsAutoscanActive = false;
            // Re-arms the cancel button that CancelAutoscan disabled.
            IsAutoscanCancellable = true;
        }
    }

    [RelayCommand]
    private void CancelAutoscan()
    {
        // Cancellation is cooperative: the token is checked between adapters and between devices
        // and is passed to EPIM calls, but ScanBus gets no token, so a running bus scan finishes
        // first.
        IsAutoscanCancellable = false;
        _autoscanCts?.Cancel();
    }

    private string BuildScanSummary()
    {
        var count = ScannedDevices.Count;
        // Example: 3 devices, with 1 of 4 adapters unreachable, gives the plural text with 3 plus
        // the unreachable sentence with 1 and 4. Placeholder rows for missing adapter types count
        // as unreachable.
        var devsFound = count == 1
            ? Resources.AutoscanViewModel_DeviceFoundSingular
            : string.Format(Resources.AutoscanViewModel_DevicesFoundPlural, count);
        var msg = string.Format(Resources.AutoscanViewModel_ScanFinishedSummary, devsFound);

        var unreachable = Adapters.Count(a => a.IsUnreachable);
        if (unreachable > 0)
            msg += string.Format(Resources.AutoscanViewModel_AdaptersUnreachableSummary, unreachable, Adapters.Count);

        return msg;
    }

    private async Task ScanForDevices(CancellationToken token)
    {
        // Clearing results first also disables Next and empties the selection summary.
        ScannedDevices = [];
        UpdateAutoscanNext();

        // The loop runs on the thread pool, so devices are added to ScannedDevices through
        // WpfApplicationInvoker.
        await Task.Run(async () =>
        {
            InfoText = string.Empty;
            var totalAdapters = Adapters.Count;
            var currAdaptIdx = 0.0;
            foreach (var oa in Adapters)
            {
                token.ThrowIfCancellationRequested();

                // Placeholder rows from FetchAdapters have no adapter; they are skipped but still
                // counted as done for progress.
                if (oa.Adapter == null)
                {
                    currAdaptIdx++;
                    continue;
                }

                // Only a true result, meaning the adapter connected, advances the index.
                if (await ScanAdapter(totalAdapters, currAdaptIdx, oa, token))
                {
                    OnPropertyChanged(nameof(Adapters));
                    currAdaptIdx++;
                }
            }
            // Final fraction after the loop; with every adapter counted this reaches 1.0.
            AutoscanProgress = ScanProgressFraction(currAdaptIdx, totalAdapters);
        }, token);
    }

    private static double ScanProgressFraction(double scannedAdapters, int totalAdapters)
    {
        // Example: 2 of 4 gives 0.5. A zero total returns 0, where 0.0 / 0 would give NaN.
        return totalAdapters <= 0 ? 0 : scannedAdapters / totalAdapters;
    }

    private async Task<bool> ScanAdapter(int totalAdapters, double currAdaptIdx, ObservableAdapterInfo oa,
        CancellationToken token)
    {
        // Progress reflects adapters done before this one. The text is 1-based, so index 0 of 3
        // shows as adapter 1 of 3.
        AutoscanProgress = ScanProgressFraction(currAdaptIdx, totalAdapters);
        CurrentScanAdapter = oa;
        ScanProgressText = string.Format(Resources.AutoscanViewModel_AdapterProgressText,
            (int)currAdaptIdx + 1, totalAdapters, oa.Name);

        return await ScanBusAdapter(oa, oa.Adapter, token);
    }

    /// <summary>
    /// Returns false only when Connect fails, which marks the adapter unreachable. Scan errors
    /// still return true, and Disconnect is called on every path.
    /// </summary>
    private async Task<bool> ScanBusAdapter(ObservableAdapterInfo oa, IBusAdapter adapter, CancellationToken token)
    {
        if (!adapter.Connect())
        {
            oa.Status = Resources.AutoscanViewModel_FailedToConnectStatus;
            oa.IsUnreachable = true;
            adapter.Disconnect();
            return false;
        }

        try
        {
            var result = adapter.ScanBus(ScanEventHandler);
            if (result.Count > 0)
            {
                oa.Status = string.Format(Resources.AutoscanViewModel_DevicesFoundStatus, result.Count);
                await GetDeviceAdditionInformation(adapter, result, token);
            }
            else
            {
                oa.Status = Resources.AutoscanViewModel_NoDeviceFoundStatus;
            }
        }
        catch (OperationCanceledException)
        {
            // Rethrown so cancellation reaches StartAutoscan rather than showing as a scan error
            // on the adapter.
            throw;
        }
        catch (Exception ex)
        {
            // These two library messages mean an empty bus, so the adapter gets the no-device
            // status and is not marked unreachable.
            if (ex.Message.Contains("No devices were found within the specified time interval")
                || ex.Message.Contains("Detection of slave devices on the EtherCAT network"))
                oa.Status = Resources.AutoscanViewModel_NoDeviceFoundStatus;
            else
            {
                oa.Status = string.Format(Resources.AutoscanViewModel_ErrorDuringScanStatus, ex.Message);
                oa.IsUnreachable = true;
            }
        }
        finally
        {
            adapter.Disconnect();
        }

        return true;
    }

    private async Task GetDeviceAdditionInformation(IBusAdapter adapter, DeviceIdVector result,
        CancellationToken token)
    {
        // A device is listed even if ConnectDevice fails, with only its id and bus label filled
        // in.
        foreach (var id in result)
        {
            token.ThrowIfCancellationRequested();
            var device = new ObservableDeviceInfo { DeviceId = id, BusType = DisplayNameOf(adapter.AdapterType) };
            var devHandle = adapter.AddDevice(id);
            if (adapter.ConnectDevice(devHandle))
            {
                device.FirmwareVersion = adapter.GetDeviceFirmwareBuildId(devHandle);
                device.Name = adapter.GetDeviceName(devHandle);
                device.HardwareVersion = adapter.GetDeviceHardwareVersion(devHandle);
                device.ProductCode = adapter.GetDeviceProductCode(devHandle).ToString();
                device.SerialNumber = adapter.ReadString(devHandle, 0x4040, 0);

                // A failed EPIM lookup is logged, and the device is kept without category or motor
                // type.
                try
                {
                    var cls = await _epimDeviceQueryService.GetDeviceClassificationAsync(device.Name, token);
                    device.DeviceCategory = DeviceCategories.FromProductType(cls.ProductType);
                    device.MotorType = cls.MotorType;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Log.Warning(e, "Failed to fetch EPIM classification for '{DeviceName}'", device.Name);
                }

                adapter.DisconnectDevice(devHandle);
            }

            // Not awaited, so devices are queued to the UI thread while the loop goes on to the
            // next id.
            WpfApplicationInvoker.InvokeAsync(() =>
            {
                ScannedDevices.Add(device);
            });

            // Image loading runs in the background so that a slow lookup does not hold up the
            // scan; the image appears on the device once loaded.
            _ = LoadDeviceImageAsync(device, token);
        }
    }

    private async Task LoadDeviceImageAsync(ObservableDeviceInfo device, CancellationToken ct)
    {
        var jpegBytes = await _epimDeviceQueryService.GetDeviceImageAsync(device.Name, ct);
        // CreateImageSourceOrNull may return null, and that value is assigned as is.
        var imageSource = ObservableDeviceInfo.CreateImageSourceOrNull(jpegBytes);
        WpfApplicationInvoker.InvokeAsync(() => { device.ImageSource = imageSource; });
    }

    /// <summary>
    /// Resolves the chip label for a bus adapter type.
    /// </summary>
    private string DisplayNameOf(BusType busType)
    {
        // Falls back to the enum name when no chip exists. UNKNOWN always falls back, because it is
        // excluded from BusAdapterTypes.
        var chip = BusAdapterTypes.FirstOrDefault(x => x.Value == busType);
        return chip?.Key ?? busType.ToString();
    }

    /// <summary>
    /// Builds the rows for the scan log: one per real adapter of a selected type, plus a
    /// placeholder per selected type with no adapter. With no bus type selected, no filter is
    /// applied.
    /// </summary>
    private async Task<List<ObservableAdapterInfo>> FetchAdapters()
    {
        var adapts = new List<ObservableAdapterInfo>();

        await Task.Run(async () =>
        {
            InfoText = string.Empty;
            var result = _communicationService.GetAllAdapters().GroupBy(x => x.AdapterType).ToList();

            var selectedAdapterTypes =
                AdapterTypes.Where(x => x.Value != BusType.UNKNOWN && x.IsSelected).Select(x => x.Value).ToList();

            if (selectedAdapterTypes.Count > 0)
                result = result.Where(x => selectedAdapterTypes.Contains(x.Key)).ToList();

            foreach (var group in result)
            {
                foreach (var a in group)
                {
                    var oa = new ObservableAdapterInfo
                    {
                        Name = a.Name,
                        Type = DisplayNameOf(a.AdapterType), Adapter = a
                    };

                    adapts.Add(oa);
                }
            }

            // Example: CANopen and USB selected with only a USB adapter present adds an
            // unreachable CANopen row with no adapter, which ScanForDevices skips.
            var missingAdapters = selectedAdapterTypes.Except(result.Select(g => g.Key));
            foreach (var type in missingAdapters)
            {
                adapts.Add(new ObservableAdapterInfo
                {
                    Type = DisplayNameOf(type),
                    Status = Resources.AutoscanViewModel_NoAdapterConnectedStatus,
                    IsUnreachable = true
                });
            }
        });

        return adapts;
    }

    [RelayCommand]
    private void DeviceSelectClickAutoscan(ObservableDeviceInfo deviceInfo)
    {
        // Toggles the clicked device, clears duplicates by serial number, then refreshes Next and
        // the summary.
        if (deviceInfo == null)
            return;

        deviceInfo.IsChecked = !deviceInfo.IsChecked;

        // Enforce single-selection per device: the same hardware may be discoverable on
        // several adapters, so other entries with the same serial number are unchecked.
        if (deviceInfo.IsChecked && !string.IsNullOrEmpty(deviceInfo.SerialNumber))
        {
            foreach (var other in ScannedDevices.Where(x =>
                         x.SerialNumber == deviceInfo.SerialNumber && !ReferenceEquals(x, deviceInfo)))
            {
                other.IsChecked = false;
            }
        }

        UpdateAutoscanNext();
    }

    private void UpdateAutoscanNext()
    {
        // Next needs unlocked navigation and at least one checked device; the summary for 2
        // checked of 5 is formatted with 2 and 5.
        IsAutoscanNextEnabled = IsNavigationEnabled && ScannedDevices.Any(x => x.IsChecked);
        SelectionSummaryText = ScannedDevices.Count == 0
            ? string.Empty
            : string.Format(Resources.GuidedSetup_Common_SelectionSummaryFormat,
                ScannedDevices.Count(x => x.IsChecked), ScannedDevices.Count);
    }

    /// <summary>
    /// Blocks a second start while a scan is running and re-enables it afterwards.
    /// </summary>
    partial void OnIsAutoscanActiveChanged(bool value) => StartAutoscanCommand.NotifyCanExecuteChanged();

    partial void OnIsScanLogVisibleChanged(bool value)
    {
        ScanLogInfoText = value ? Resources.AutoscanViewModel_HideScanLogs : Resources.AutoscanViewModel_ShowScanLogs;
    }

    /// <summary>
    /// Keeps Next disabled while StartAutoscan holds navigation locked.
    /// </summary>
    partial void OnIsNavigationEnabledChanged(bool value) => UpdateAutoscanNext();

    partial void OnAdapterTypesChanged(ObservableCollection<ObservableMultiselectData<BusType>> value)
    {
        // BusAdapterTypes is computed from AdapterTypes, so its change must be raised by hand.
        OnPropertyChanged(nameof(BusAdapterTypes));
        StartAutoscanCommand.NotifyCanExecuteChanged();
    }

    partial void OnAdaptersChanged(ObservableCollection<ObservableAdapterInfo> value)
    {
        // Hides the log panel when the new adapter list is empty, such as after a reset, since the
        // toggle command can no longer run.
        if (!HasScanLogs)
            IsScanLogVisible = false;
    }

    [RelayCommand(CanExecute = nameof(HasScanLogs))]
    private void ChangeScanLogVisibility()
    {
        // The ScanLogInfoText label follows through OnIsScanLogVisibleChanged.
        IsScanLogVisible = !IsScanLogVisible;
    }

    [RelayCommand]
    private static void BackAutoscanStage()
    {
        // Sent on the default weak-reference messenger with no payload.
        WeakReferenceMessenger.Default.Send(new AutoscanBackNavigationMessage());
    }

    [RelayCommand]
    private void NextAutoscanStage()
    {
        // Snapshot of the checked devices at click time; later changes to the checks do not affect
        // the message.
        var selectedDevices = ScannedDevices.Where(x => x.IsChecked).ToList();

        WeakReferenceMessenger.Default.Send(new AutoscanNextNavigationMessage(selectedDevices));
    }

    [RelayCommand]
    private static void CancelGuidedStartup()
    {
        // Asks whichever recipient handles this message to cancel the guided startup.
        WeakReferenceMessenger.Default.Send(new GuidedStartupCancelRequestedMessage());
    }

    /// <summary>
    /// Clears the scan state so that a second run does not show the previous session's devices.
    /// </summary>
    public void Receive(GuidedStartupResetMessage message)
    {
        ScannedDevices = [];
        // An empty adapter list also hides the scan log through OnAdaptersChanged.
        Adapters = new ObservableCollection<ObservableAdapterInfo>();
        CurrentScanAdapter = null;
        IsNavigationEnabled = true;
        // Setting this false re-evaluates whether StartAutoscan can run.
        IsAutoscanActive = false;
        IsAutoscanCancellable = true;
        ScanProgressText = string.Empty;
        ScanEmptyMessage = InitialScanEmptyMessage;
        HasAutoscanStarted = false;
        ScanWasInterrupted = false;
        SelectionSummaryText = string.Empty;
        UpdateAutoscanNext();
    }
}
