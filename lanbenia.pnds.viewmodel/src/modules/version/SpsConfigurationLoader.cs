using lanbenia.pnds.service.files;
using lanbenia.pnds.service.files.objects;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace lanbenia.pnds.viewmodel.modules.version;

/// <summary>
/// Loads SPS configuration files for a device and firmware version, coalescing rapid re-loads:
/// Cancel or a newer LoadAsync call supersedes earlier loads and invalidates results from it
/// (null, so the caller keeps its existing configurations).
/// </summary>
sealed class SpsConfigurationLoader {
    private readonly ICloudAssetService _cloudAssetService;
    /// <summary>
    /// Every LoadAsync and Cancel call increments this; a result is kept only if no increment
    /// happened while its load was running.
    /// </summary>
    private int _generation;

    public SpsConfigurationLoader(ICloudAssetService cloudAssetService) {
        _cloudAssetService = cloudAssetService ?? throw new ArgumentNullException(nameof(cloudAssetService));
    }

    public void Cancel() {
        Interlocked.Increment(ref _generation);
    }

    public async Task<IReadOnlyList<SpsConfigFile>> LoadAsync(string deviceName, string firmwareVersion) {
        // Taken before the await, so a call that starts later makes this result stale.
        var generation = Interlocked.Increment(ref _generation);

        AssetInformation assets = await _cloudAssetService.LoadAsset(deviceName, firmwareVersion)
            .ConfigureAwait(false);

        // Stale results return null, while a missing asset or configuration list gives an empty
        // list; callers must tell the two apart.
        return Volatile.Read(ref _generation) != generation ? null : assets?.SpsConfigurations ?? [];
    }
}
