/*
 * View model base for the device search step of guided startup. SearchDevice runs a cancellable
 * query through the query service, builds device entries from the variants found, and lets
 * subclasses filter and adjust each one. Observable flags and SearchEmptyMessage show whether a
 * search is running, can be cancelled, or failed. CancelSearch cancels the token source that
 * SearchDevice creates. A reset message clears the search text and results.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.model.epim;
using lanbenia.pnds.service.epim;
using lanbenia.pnds.viewmodel.Properties;
using Serilog;

namespace lanbenia.pnds.viewmodel.application.startup.guided;

public abstract partial class DeviceSearchViewModelBase : ObservableRecipient, IRecipient<GuidedStartupResetMessage>
{
    private readonly EpimDeviceQueryService _epimDeviceQueryService;

    [ObservableProperty] [NotNull] private string? _searchDeviceText = string.Empty;

    [ObservableProperty] [NotNull] private List<ObservableDeviceInfo>? _searchDevices = [];

    [ObservableProperty] private bool _isSearchEnabled = true;

    [ObservableProperty] private bool _isSearchActive;

    [ObservableProperty] private bool _isSearchCancellable = true;

    [ObservableProperty] private bool _isNavigationEnabled = true;

    /// <summary>
    /// Exists only while SearchDevice runs; CancelSearch uses it, and it is disposed and cleared in
    /// the finally block.
    /// </summary>
    private CancellationTokenSource? _searchCts;

    protected DeviceSearchViewModelBase(EpimDeviceQueryService epimDeviceQueryService)
    {
        // Activating the recipient registers it for GuidedStartupResetMessage, so Receive is
        // called when a reset is sent.
        IsActive = true;
        _epimDeviceQueryService = epimDeviceQueryService;
    }

    [ObservableProperty] private string? searchEmptyMessage = string.Empty;

    /// <summary>
    /// The generated property calls this hook, which passes the change on to subclasses.
    /// </summary>
    partial void OnIsNavigationEnabledChanged(bool value)
    {
        OnNavigationEnabledChanged(value);
    }

    protected virtual void OnNavigationEnabledChanged(bool value)
    {
        // Default implementation does nothing
    }

    [RelayCommand]
    public async Task SearchDevice()
    {
        // Search and navigation stay disabled until the search ends in any way, because they are
        // only turned back on at the end of this method.
        IsSearchEnabled = false;
        SearchDevices = [];
        IsNavigationEnabled = false;
        SearchEmptyMessage = Resources.DeviceSearchViewModelBase_SearchingMessage;
        IsSearchActive = true;
        // A new source for each search, so an earlier cancel does not affect this one.
        _searchCts = new CancellationTokenSource();

        try
        {
            var variants = await _epimDeviceQueryService.SearchProductVariantsAsync(SearchDeviceText, _searchCts.Token);
            SearchDevices = await ParseDeviceInfo(variants, _searchCts.Token);
            // Any other message set above stays in place, so a search with results still shows the
            // searching text.
            if (SearchDevices.Count == 0)
            {
                SearchEmptyMessage = string.Format(Resources.DeviceSearchViewModelBase_NoResultsFoundMessage,
                    SearchDeviceText);
            }
        }
        catch (OperationCanceledException)
        {
            SearchEmptyMessage = Resources.DeviceSearchViewModelBase_SearchCanceledMessage;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Device search for '{SearchText}' failed", SearchDeviceText);
            SearchEmptyMessage = Resources.DeviceSearchViewModelBase_SearchFailedMessage;
        }
        finally
        {
            // Always runs, so a cancel or failure still clears the active state and makes the
            // search cancellable again.
            IsSearchActive = false;
            _searchCts.Dispose();
            _searchCts = null;
            IsSearchCancellable = true;
        }

        IsSearchEnabled = true;
        IsNavigationEnabled = true;
    }

    [RelayCommand]
    private void CancelSearch()
    {
        // Stays false until the finally block of SearchDevice sets it back to true.
        IsSearchCancellable = false;
        _searchCts?.Cancel();
    }

    [RelayCommand]
    private static void CancelGuidedStartup()
    {
        // The owner of the guided flow receives this message and decides how to cancel.
        WeakReferenceMessenger.Default.Send(new GuidedStartupCancelRequestedMessage());
    }

    private async Task<List<ObservableDeviceInfo>> ParseDeviceInfo(List<VariantEntity> variants,
        CancellationToken token)
    {
        // Fetches the classifications for all variants in a single call before the loop.
        var classificationsByVariant = await _epimDeviceQueryService.GetDeviceClassificationsAsync(variants, token);

        var list = new List<ObservableDeviceInfo>();
        foreach (var variant in variants)
        {
            var obj = new ObservableDeviceInfo { Name = variant.Name };
            CollectAdditionalInfo(obj, variant, classificationsByVariant);
            // Variants the subclass rejects are neither passed to OnDeviceParsed nor added to the
            // list.
            if (!ShouldIncludeDevice(obj))
            {
                continue;
            }

            OnDeviceParsed(obj);
            list.Add(obj);
            // The image is not awaited, so the list comes back before the images arrive, and each
            // ImageSource is set later.
            _ = LoadDeviceImageAsync(obj, token);
        }

        return list;
    }

    private async Task LoadDeviceImageAsync(ObservableDeviceInfo device, CancellationToken ct)
    {
        var imageBytes = await _epimDeviceQueryService.GetDeviceImageAsync(device.Name, ct);
        device.ImageSource = ObservableDeviceInfo.CreateImageSourceOrNull(imageBytes);
    }

    private static void CollectAdditionalInfo(
        ObservableDeviceInfo obj,
        VariantEntity variant,
        Dictionary<string, DeviceClassificationAttributes> classificationsByVariant)
    {
        // A variant with no UniqueId, or with no entry in the dictionary, gets default attributes.
        var info = variant.UniqueId != null && classificationsByVariant.TryGetValue(variant.UniqueId, out var c)
            ? c
            : new DeviceClassificationAttributes();

        obj.BusType = info.BusType;
        obj.DeviceCategory = DeviceCategories.FromProductType(info.ProductType);
        obj.MotorType = info.MotorType;
    }

    /// <summary>
    /// Subclasses decide which parsed devices appear in the results.
    /// </summary>
    protected abstract bool ShouldIncludeDevice(ObservableDeviceInfo device);

    protected virtual void OnDeviceParsed(ObservableDeviceInfo device)
    {
        // Default implementation does nothing
    }

    /// <summary>
    /// Clears the text and results and turns navigation back on.
    /// </summary>
    public virtual void Receive(GuidedStartupResetMessage message)
    {
        SearchDeviceText = string.Empty;
        SearchDevices = [];
        IsNavigationEnabled = true;
    }
}
