using lanbenia.techbase;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.epim;

public class EpimAssetServiceClient : IEpimAssetService
{
    public static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

    /// <summary>
    /// 20 MiB, which is 20 × 1024 × 1024 bytes.
    /// </summary>
    public const long MaxResponseBytes = 20971520;

    private const string FallbackLanguage = "en";
    private const string DeletedField = "deleted";
    private const string UniqueIdField = "uniqueId";
    /// <summary>
    /// Error text longer than 500 characters is meant to be cut before logging.
    /// </summary>
    private const int MaxLoggedErrorLength = 500;
    /// <summary>
    /// Both assignment lists are requested, because an image may be linked through either one.
    /// </summary>
    private const string AssignmentFields =
        "imageAssignments { objects { uniqueId objectType } } " +
        "assignments { assignmentType objects { uniqueId objectType } }";
    private const string ElementFields =
        "uniqueId deleted phyFileName phyDirectory phyPreviewFile dsElementFile dsElementPreviewFile";

    // Version-dependent web link derived from the (redundant) source path.
    private static readonly Regex s_versionedPreview = new(
        @"^preview/versions/(?<c>[^/]+)/(?<t>[^/]+)/[^/]+/[^/]+/(?<f>[^/]+)$",
        RegexOptions.CultureInvariant | RegexOptions.Compiled,
        TimeSpan.FromMilliseconds(100));

    private readonly ILogger<EpimAssetServiceClient> _logger;
    private readonly HttpClient _httpClient;
    private readonly string _assetBaseUrl = lanbenia.pnds.service.files.CloudApiConstants.Resolve($@"https://assets.example/");
    /// <summary>
    /// Relative request URIs such as "graphql" resolve against the HttpClient's BaseAddress, so it
    /// must be set.
    /// </summary>
    public EpimAssetServiceClient(
        ILogger<EpimAssetServiceClient> logger,
        HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    public async Task<byte[]> GetVariantImageAsync(string productNr, string lang = "en", CancellationToken ct = default)
    {
        try
        {
            // Null means no product number or no image path in any language.
            var urls = await GetImageUrlsAsync(productNr, lang, ct);
            if (urls is null)
            {
                return null;
            }

            // Every candidate could be served as a web link; only files that
            // really exist may be downloaded. Only 404 means "next candidate" —
            // other failures (e.g. restricted content) must not mask one.
            foreach (var url in urls)
            {
                using var response = await _httpClient.GetAsync(url, ct);
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    continue;
                }

                // Any other error status throws and ends the loop. The catch below turns that into
                // a logged null.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsByteArrayAsync(ct);
            }

            return null; // neither image element is published
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException or JsonException or UriFormatException)
        {
            _logger.LogWarning(ex, "Failed to fetch EPIM variant image for '{ProductNr}'", productNr);
            return null;
        }
    }

    /// <summary>
    /// Web-linkable full-size image candidates for a variant. The two image
    /// elements are displayed interchangeably — either may be the small icon
    /// or the large picture — so every assigned element is returned
    /// (primary first): callers may show the first one that exists.
    ///
    /// Every returned URL is a web link only; callers must verify that the
    /// file exists before downloading it (see GetVariantImageAsync).
    /// </summary>
    public async Task<IReadOnlyList<string>> GetImageUrlsAsync(string productNr, string lang = FallbackLanguage, CancellationToken ct = default)
    {
        // A blank product number gives null without querying.
        if (string.IsNullOrWhiteSpace(productNr))
        {
            return null;
        }

        // Default / unknown gen labels carry the English files, which are
        // published for every version — try English directly.
        var languages = string.Equals(lang, FallbackLanguage, StringComparison.OrdinalIgnoreCase)
            ? new[] { FallbackLanguage }
            : new[] { lang, FallbackLanguage };

        foreach (var language in languages)
        {
            // The product number is trimmed before it is matched against the service.
            var imageIds = await FindImageIdsAsync(productNr.Trim(), language, ct);
            if (imageIds.Count == 0)
            {
                continue;
            }

            // The full language list is passed on, so a missing preview field can still be found
            // in an English language version.
            var previewPath = await FindPreviewPathAsync(imageIds, language, languages, ct);
            if (previewPath != null)
            {
                return PreviewCandidates(previewPath).Select(p => _assetBaseUrl + p).ToList();
            }
        }

        return null;
    }

    /// <summary>
    /// A variant's own image assignments, followed by those of its parent
    /// product.
    /// </summary>
    private async Task<List<string>> FindImageIdsAsync(string productNr, string language, CancellationToken ct)
    {
        var variant = (await QueryAsync(
            $"variants(lang: {Lit(language)}, filter: {Eq("productNr", productNr)}) " +
            $"{{ uniqueId parentUniqueId deleted {AssignmentFields} }}",
            "variants", ct)).FirstOrDefault(IsNotDeleted);
        // Deleted or unknown variants yield no ids, which makes the caller try the next language.
        if (variant == null)
        {
            return new List<string>();
        }

        // The variant's own ids come first, so they take priority over the parent's.
        var ids = CollectImageIds(variant);
        var parentId = variant.Value<string>("parentUniqueId");
        // Customizations of a deleted parent lose cascaded image assignments.
        if (!string.IsNullOrEmpty(parentId))
        {
            var parent = (await QueryAsync(
                $"products(lang: {Lit(language)}, filter: {Eq(UniqueIdField, parentId)}) " +
                $"{{ deleted {AssignmentFields} }}",
                "products", ct)).FirstOrDefault(IsNotDeleted);
            if (parent != null)
            {
                ids.AddRange(CollectImageIds(parent));
            }
        }

        // Duplicates are removed while the first occurrence keeps its place, so priority order
        // survives.
        return ids.Distinct(StringComparer.Ordinal).ToList();
    }

    private async Task<string> FindPreviewPathAsync(List<string> ids, string language, string[] languages, CancellationToken ct)
    {
        // All ids are fetched in one OR-filtered query rather than one request per id.
        var selection = string.Join(", ", ids.Select(i => Eq(UniqueIdField, i)));
        var elements = await QueryAsync(
            $"elements(lang: {Lit(language)}, filter: {{ or: [{selection}] }}) " +
            $"{{ {ElementFields} }}",
            "elements", ct);
        // Deleted elements are dropped. If one id appears twice, only the first record is kept. A
        // missing id is grouped under an empty key.
        var byId = elements.Where(IsNotDeleted)
            .GroupBy(e => e.Value<string>(UniqueIdField) ?? string.Empty, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

        // Primary assignment first; either image element may serve as the
        // preview (an English fallback file works in every language list).
        foreach (var id in ids)
        {
            // An id with no element record is skipped. An element without any path falls back to
            // its language versions.
            if (byId.TryGetValue(id, out var element) &&
                (PreviewPath(element) ?? await FindLanguageVersionPathAsync(id, languages, ct)) is { } path)
            {
                return path;
            }
        }

        return null;
    }

    private static bool IsNotDeleted(JToken token)
    {
        // A missing "deleted" field counts as not deleted.
        var deleted = token[DeletedField];
        return deleted == null || !deleted.Value<bool>();
    }

    /// <summary>
    /// Fallback for element records lacking any preview path field, found by
    /// their language version.
    /// </summary>
    private async Task<string> FindLanguageVersionPathAsync(string containerId, string[] languages, CancellationToken ct)
    {
        // Languages are tried in the caller's order, and the first non-deleted child with a path
        // wins.
        foreach (var language in languages)
        {
            var path = (await QueryAsync(
                $"elements(lang: {Lit(language)}, filter: {Eq("parentElementUniqueId", containerId)}) " +
                $"{{ {ElementFields} }}",
                "elements", ct)).Where(IsNotDeleted).Select(PreviewPath).FirstOrDefault(p => p != null);
            if (path != null)
            {
                return path;
            }
        }

        return null;
    }

    /// <summary>
    /// The items of a target collection in the GraphQL response's "data" object,
    /// empty when nothing matches.
    /// </summary>
    private async Task<List<JToken>> QueryAsync(string selection, string target, CancellationToken ct)
    {
        // The relative URI relies on the client's BaseAddress. The selection is wrapped in braces
        // to form a GraphQL query document.
        using var request = new HttpRequestMessage(HttpMethod.Post, "graphql")
        {
            Content = new StringContent(JsonConvert.SerializeObject(new { query = $"{{ {selection} }}" }), System.Text.Encoding.UTF8, "application/json")
        };
        using var response = await _httpClient.SendAsync(request, ct);
        // A non-success status throws. Callers handle this only through GetVariantImageAsync's
        // catch.
        response.EnsureSuccessStatusCode();

        var payload = JObject.Parse(await response.Content.ReadAsStringAsync(ct));
        // A missing target or "data" node yields an empty list, not null.
        return (payload["data"]?[target]?.Children() ?? Enumerable.Empty<JToken>()).ToList();
    }

    private static List<string> CollectImageIds(JToken entity)
    {
        // An object with no objectType counts as an image. Entries without a uniqueId are skipped.
        return new[] { entity["imageAssignments"], entity["assignments"] }
            .SelectMany(list => list?.Children() ?? Enumerable.Empty<JToken>())
            .SelectMany(a => a["objects"]?.Children() ?? Enumerable.Empty<JToken>())
            .Where(o => !string.IsNullOrEmpty(o.Value<string>(UniqueIdField))
                     && string.Equals(o.Value<string>("objectType") ?? "image", "image", StringComparison.OrdinalIgnoreCase))
            .Select(o => o.Value<string>(UniqueIdField))
            .ToList();
    }

    /// <summary>
    /// Best root-relative web path for an image element: a preview field
    /// (phyPreviewFile, else dsElementPreviewFile), else the source file path
    /// built from phyDirectory and phyFileName, else dsElementFile.
    /// </summary>
    private static string PreviewPath(JToken element)
    {
        // An empty phyPreviewFile does not fall through to dsElementPreviewFile, because ?? checks
        // only for null.
        var preview = element.Value<string>("phyPreviewFile") ?? element.Value<string>("dsElementPreviewFile");
        if (!string.IsNullOrWhiteSpace(preview))
        {
            return preview;
        }

        var fileName = element.Value<string>("phyFileName");
        if (!string.IsNullOrEmpty(fileName))
        {
            // Trailing slashes are removed so the join never doubles them. For example, "img/" and
            // "a.png" give "img/a.png".
            var directory = element.Value<string>("phyDirectory")?.TrimEnd('/');
            return string.IsNullOrEmpty(directory) ? fileName : directory + "/" + fileName;
        }

        // May be null, which tells the caller to look at language versions.
        return element.Value<string>("dsElementFile");
    }

    /// <summary>
    /// Web-link candidates for a path, best first: the path itself, then,
    /// for a versioned preview path, its short form "preview/c/t/f".
    /// </summary>
    private static IEnumerable<string> PreviewCandidates(string path)
    {
        yield return path;

        // For example, "preview/versions/c1/t1/x/y/f.png" also yields "preview/c1/t1/f.png".
        var m = s_versionedPreview.Match(path);
        if (m.Success)
        {
            yield return $"preview/{m.Groups["c"].Value}/{m.Groups["t"].Value}/{m.Groups["f"].Value}";
        }
    }

    /// <summary>
    /// Values are emitted as quoted, escaped JSON strings so they can be embedded in the query
    /// text.
    /// </summary>
    private static string Lit(string value) => JsonConvert.ToString(value);

    /// <summary>
    /// Builds the filter object { field: "...", eq: "..." } with both parts quoted.
    /// </summary>
    private static string Eq(string field, string value) =>
        $"{{ field: {Lit(field)}, eq: {Lit(value)} }}";
}

public interface IEpimAssetService
{
    Task<byte[]> GetVariantImageAsync(string productNr, string lang = "en", CancellationToken ct = default);
    Task<IReadOnlyList<string>> GetImageUrlsAsync(string productNr, string lang = "en", CancellationToken ct = default);
}
