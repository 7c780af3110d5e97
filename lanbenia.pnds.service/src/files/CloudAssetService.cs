/*
 * Fetches JSON resources from an HTTP datastore by relative path and turns them into product,
 * asset, release, news, template and example objects. Most reads go through GetStringAsync, which
 * turns a 404 into null and any other failing status into an exception, and then through GetAsync,
 * which deserializes with shared web-style options. Ping keeps reachability in IsHostReachable and
 * raises ConnectionChanged only when it changes. Template and product-structure loads raise their
 * events once the request completes. NanoJ example files are the one read that takes raw bytes and
 * throws on 404.
 */
using System.Net;
using System.Net.Http;
using System.Text.Json;
using lanbenia.pnds.core;
using lanbenia.pnds.service.files.objects;
using lanbenia.pnds.service.tuning.objects;

namespace lanbenia.pnds.service.files;

/// <summary>
/// Reads products, firmware assets, releases, news, tuning templates and NanoJ examples from the
/// cloud datastore (<see cref="CloudApiConstants.DataStoreUrl"/>, the HttpClient's BaseAddress),
/// one JSON resource per path. A resource the datastore does not hold (404) reads as null.
/// </summary>
public class CloudAssetService : ICloudAssetService
{
    /// <summary>
    /// Web defaults mean camelCase property names, case-insensitive matching and numbers accepted
    /// from quoted strings; one shared instance lets its metadata cache be reused across calls.
    /// </summary>
    private static readonly JsonSerializerOptions s_json = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _httpClient;

    public CloudAssetService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public bool IsHostReachable { get; private set; }

    public event EventHandler ConnectionChanged;
    public event EventHandler TemplatesLoaded;
    public event EventHandler StructureLoaded;

    /// <summary>
    /// Any HTTP response counts as reachable, error statuses included, because GetAsync does not
    /// throw on status; only a request failure or timeout counts as unreachable, and other
    /// exceptions propagate.
    /// </summary>
    public async Task<bool> Ping()
    {
        bool reachable;
        try
        {
            // The empty relative path requests the BaseAddress itself, and the response is
            // disposed unread.
            using var response = await _httpClient.GetAsync(string.Empty);
            reachable = true;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            reachable = false;
        }

        // IsHostReachable starts false, so the first successful ping raises ConnectionChanged, and
        // a repeated result raises nothing.
        if (reachable != IsHostReachable)
        {
            IsHostReachable = reachable;
            ConnectionChanged?.Invoke(this, EventArgs.Empty);
        }

        return reachable;
    }

    /// <summary>
    /// Returns Ping's task as a plain Task; callers read the outcome from IsHostReachable.
    /// </summary>
    public Task CheckInternetConnection() => Ping();

    public async Task LoadTemplates()
    {
        await GetAsync<List<TemplateInformation>>("templates");
        TemplatesLoaded?.Invoke(this, EventArgs.Empty);
    }

    public async Task<ProductStructure> LoadProductStructure()
    {
        var structure = await GetAsync<ProductStructure>("products");
        StructureLoaded?.Invoke(this, EventArgs.Empty);
        return structure;
    }

    /// <summary>
    /// Fetches the whole product structure on each call, so StructureLoaded fires here too; a 404
    /// gives null without a search.
    /// </summary>
    public async Task<BaseProductVariant> LoadProductVariant(string product) =>
        (await LoadProductStructure())?.FindVariant(product);

    /// <summary>
    /// The last of the product's assets, which the datastore lists oldest first.
    /// </summary>
    public async Task<AssetInformation> LoadAsset(string product) =>
        (await GetAsync<List<AssetInformation>>(ProductPath(product, "assets")))?.LastOrDefault();

    public Task<AssetInformation> LoadAsset(string product, string firmwarerelease) =>
        GetAsync<AssetInformation>(ProductPath(product, "assets", firmwarerelease));

    public async Task<Dictionary<Release, AssetInformation>> LoadAssets(string product)
    {
        var assets = await GetAsync<List<AssetInformation>>(ProductPath(product, "assets"));
        // Keys are Release objects built from each asset's Release text; a 404 gives null rather
        // than an empty dictionary.
        return assets?.ToDictionary(asset => new Release { Version = asset.Release }, asset => asset);
    }

    /// <summary>
    /// The newest release above the running version, or null when there is none.
    /// </summary>
    public async Task<ReleaseInfo> CheckForUpdates()
    {
        var current = Version.Parse(AppConfig.Version4Digit);
        return (await GetAllReleases() ?? new List<ReleaseInfo>())
            .Where(r => Version.TryParse(r.Version, out var v) && v > current)
            .MaxBy(r => Version.Parse(r.Version));
    }

    public Task<ReleaseInfo> GetRelease(string release) => GetAsync<ReleaseInfo>("releases/" + Uri.EscapeDataString(release));

    public Task<List<ReleaseInfo>> GetAllReleases() => GetAsync<List<ReleaseInfo>>("releases");

    public Task<List<TuningTemplate>> LoadTuningTemplateList() => GetAsync<List<TuningTemplate>>("tuningtemplates");

    public async Task LoadTuningTemplateOdItems(TuningTemplate tuningTemplate)
    {
        var json = await GetStringAsync("tuningtemplates/" + Uri.EscapeDataString(tuningTemplate.Name));
        if (json != null)
        {
            // PopulateObject fills the existing template's properties in place; a 404 leaves the
            // template unchanged.
            Newtonsoft.Json.JsonConvert.PopulateObject(json, tuningTemplate);
        }
    }

    public Task<List<NewsItem>> GetNews() => GetAsync<List<NewsItem>>("news");

    public Task<List<NanoJExample>> LoadNanoJExamplesList() => GetAsync<List<NanoJExample>>("nanojexamples");

    /// <summary>
    /// The example's files arrive as one archive.
    /// </summary>
    public async Task LoadNanoJExampleFiles(NanoJExample nanoJExample)
    {
        using var response = await _httpClient.GetAsync("nanojexamples/" + Uri.EscapeDataString(nanoJExample.Id) + "/files");
        // Unlike the JSON reads, a 404 here throws instead of giving null.
        response.EnsureSuccessStatusCode();
        nanoJExample.Files = await response.Content.ReadAsByteArrayAsync();
    }

    /// <summary>
    /// Each segment is escaped on its own, so a slash inside a product name stays within one
    /// segment: ("A/B", "assets") gives "products/A%2FB/assets".
    /// </summary>
    private static string ProductPath(params string[] segments) =>
        "products/" + string.Join("/", segments.Select(Uri.EscapeDataString));

    private async Task<T> GetAsync<T>(string path)
    {
        var json = await GetStringAsync(path);
        // A 404 returns default(T), which is null for the reference types used here.
        return json == null ? default : JsonSerializer.Deserialize<T>(json, s_json);
    }

    private async Task<string> GetStringAsync(string path)
    {
        using var response = await _httpClient.GetAsync(path);
        // Only 404 maps to null; any other non-success status throws HttpRequestException from
        // EnsureSuccessStatusCode.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }
}
