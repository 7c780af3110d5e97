/*
 * Asynchronous cloud access to templates, the product structure, product variants, assets per
 * product and firmware release, releases, update checks, news and NanoJ examples.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using lanbenia.pnds.service.files.objects;
using lanbenia.pnds.service.tuning.objects;

namespace lanbenia.pnds.service.files;

public interface ICloudAssetService
{
    /// <summary>
    /// A plain property read, unlike Ping, which has to be awaited.
    /// </summary>
    bool IsHostReachable { get; }

    Task<bool> Ping();
    Task LoadTemplates();
    Task<ProductStructure> LoadProductStructure();
    Task<BaseProductVariant> LoadProductVariant( string product );
    Task<AssetInformation> LoadAsset( string product );
    /// <summary>
    /// Same as the single-argument overload, but names a firmware release.
    /// </summary>
    Task<AssetInformation> LoadAsset( string product, string firmwarerelease );
    /// <summary>
    /// Returns one asset for each release of the product, keyed by that release.
    /// </summary>
    Task<Dictionary<Release, AssetInformation>> LoadAssets( string product );
    Task<ReleaseInfo> CheckForUpdates();
    Task CheckInternetConnection();

    Task<ReleaseInfo> GetRelease( string release );
    Task<List<ReleaseInfo>> GetAllReleases();

    // Projekt Template Feeds
    Task<List<TuningTemplate>> LoadTuningTemplateList();
    /// <summary>
    /// Returns no data; the template to work on is passed in.
    /// </summary>
    Task LoadTuningTemplateOdItems( TuningTemplate tuningTemplate );

    // News Section
    Task<List<NewsItem>> GetNews();

    Task<List<NanoJExample>> LoadNanoJExamplesList();
    Task LoadNanoJExampleFiles( NanoJExample nanoJExample );

    // internal event management
    event EventHandler ConnectionChanged;
    /// <summary>
    /// Raised together with StructureLoaded, while ConnectionChanged reports reachability.
    /// </summary>
    event EventHandler TemplatesLoaded;
    event EventHandler StructureLoaded;
}
