using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.core;
using lanbenia.pnds.service.files;
using lanbenia.pnds.service.files.objects;
using Serilog;

namespace lanbenia.pnds.viewmodel.files.project;

/// <summary>
/// The start-up assistant's update check: the latest release the cloud service offers, kept only
/// when it is newer than this program; shown with its release notes on request.
/// </summary>
public partial class ReleaseInformationViewModel : ObservableObject, ILoadableViewModel
{
    [ObservableProperty] private bool _isLoading;

    [ObservableProperty] private string _loadingText = "Checking for updates...";

    [ObservableProperty] private bool _isEmpty;

    [ObservableProperty] private string _emptyText = "The program is up to date.";

    [ObservableProperty] private ReleaseInfo? _releaseInformation;

    public ReleaseInformationViewModel(ICloudAssetService cloudAssetService)
    {
        _ = CheckForUpdatesAsync(cloudAssetService);
    }

    private async Task CheckForUpdatesAsync(ICloudAssetService cloudAssetService)
    {
        IsLoading = true;
        try
        {
            var latest = await cloudAssetService.CheckForUpdates();
            ReleaseInformation = latest != null && IsNewer(latest.Version, AppConfig.Version) ? latest : null;
        }
        catch (Exception e)
        {
            Log.Warning(e, "Update check failed");
            ReleaseInformation = null;
        }
        finally
        {
            IsEmpty = ReleaseInformation == null;
            IsLoading = false;
        }
    }

    /// <summary>
    /// Versions are compared as numbers part by part ("1.10" is newer than "1.9"); a release
    /// whose version is no version is not offered.
    /// </summary>
    private static bool IsNewer(string? release, string? current)
    {
        if (!Version.TryParse(release, out var releaseVersion))
            return false;
        return !Version.TryParse(current, out var currentVersion) || releaseVersion > currentVersion;
    }
}
