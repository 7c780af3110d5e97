using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using lanbenia.pnds.core;
using lanbenia.pnds.model.startup.guided;
using Serilog;

namespace lanbenia.pnds.service.files;

/// <summary>
/// Service to load system templates (.json files from the "SystemTemplates" folder).
/// The built-in (bundled) templates are loaded at construction; an external provider (the Lanbenia
/// Cloud, see <see cref="ISystemTemplatesCloudService"/>) can replace them with RefreshFromCloudAsync.
/// On a Cloud failure the currently loaded templates are kept untouched; after a successful
/// refresh GetTemplateFileBase64 still finds templates of the superseded set.
/// </summary>
public class SystemTemplatesService
{
    /// <summary>
    /// Maximum size accepted once a single OriginalData GZip payload is decompressed. Guards against
    /// decompression bombs (e.g. a tiny GZip stream expanding to gigabytes).
    /// </summary>
    private const int MaxDecompressedOriginalDataBytes = 50 * 1024 * 1024;

    /// <summary>
    /// Upper bound on the number of system templates accepted from the cloud, so a rogue
    /// endpoint cannot flood the templates dialog.
    /// </summary>
    internal const int MaxCloudTemplateCount = 100;

    /// <summary>
    /// Upper bound on text that is copied into warning messages and log lines. Longer values
    /// are cut and get "..." appended.
    /// </summary>
    private const int MaxCloudLogValueLength = 100;

    /// <summary>
    /// Identifier of the neutral "Blank" entry that is available for every device type.
    /// </summary>
    public const string BlankTemplateId = "__blank__";

    private static readonly string[] SupportedFormatVersions = { "2.0", "2.1" };

    private readonly ISystemTemplatesCloudService _cloudService;

    /// <summary>
    /// A complete, consistent snapshot of the inclusion map and the raw templates.
    /// Published atomically (single volatile write) so GetTemplatesForProductCode and
    /// GetTemplateFileBase64 always see a matching pair: a reader can never observe a
    /// partially replaced set or RawData/InclusionMap from different generations.
    /// </summary>
    private volatile TemplateSet _templates = new();

    /// <summary>
    /// The previously loaded template set, retained after a successful cloud refresh so a
    /// TemplateSource recorded against the superseded set (because version/project-code
    /// selection ran before the refresh) can still be materialized. Only ever replaced on the
    /// next successful refresh (at most one superseded generation is kept, so memory stays
    /// bounded even with repeated refreshes).
    /// </summary>
    private volatile TemplateSet _supersededTemplates = new();

    /// <summary>
    /// Total decompression budget (in bytes) for one cloud refresh. Every OriginalData
    /// decompression of that refresh draws from it, so the total uncompressed amount is
    /// bounded per refresh. It is intentionally much higher than the per-file limit.
    /// Reset per attempt.
    /// </summary>
    internal long MaxCloudDecompressedBytes { get; set; } = 100L * 1024 * 1024;

    /// <summary>
    /// Initializes a new instance of the <see cref="SystemTemplatesService"/> class.
    /// </summary>
    /// <param name="cloudService">
    /// The provider checked by RefreshFromCloudAsync.
    /// </param>
    public SystemTemplatesService(ISystemTemplatesCloudService cloudService)
    {
        _cloudService = cloudService;
        LoadData();
    }

    /// <summary>
    /// Gets the list of raw template data loaded from the bundled templates folder and,
    /// after <see cref="RefreshFromCloudAsync"/>, from the Lanbenia Cloud (in which case the
    /// bundled entries are replaced wholesale).
    /// </summary>
    public List<SystemTemplateMapDataRaw> RawData => _templates.RawData;

    /// <summary>
    /// Gets the inclusion map of the currently loaded templates.
    /// </summary>
    public Dictionary<SystemTemplateInfo, SystemTemplateMapInfo> InclusionMap => _templates.InclusionMap;

    /// <summary>
    /// Attempts to replace the currently loaded system templates with the ones operated by the
    /// Lanbenia Cloud. On success the cloud templates become the loaded set (only those that
    /// match the running process version are fetched); on any failure - network error, empty
    /// answer, no cloud entry containing a usable template - the currently loaded templates are
    /// kept untouched.
    /// </summary>
    /// <returns>
    /// True when the cloud templates were loaded, false when the bundled/offline ones remain.
    /// </returns>
    public async Task<bool> RefreshFromCloudAsync(CancellationToken ct = default)
    {
        try
        {
            // The process version is used on purpose: the cloud filters the catalog down to the
            // system templates for THIS PNDS software version.
            var version = AppConfig.Version4Digit;
            var entries = await _cloudService.GetSystemTemplatesAsync(version, ct);

            // Null and empty are treated alike: the loaded set stays as it is and the caller gets
            // false.
            if (entries == null || entries.Count == 0)
            {
                Log.Information("No system templates received from the Lanbenia Cloud for version {Version} - keeping the local ones", version);
                return false;
            }

            if (entries.Count > MaxCloudTemplateCount)
            {
                Log.Warning("The Lanbenia Cloud delivered {Count} system templates for version {Version} - only the first {Max} are used",
                    entries.Count, version, MaxCloudTemplateCount);
            }

            // A fresh set with its own budget is filled before anything is published, so a
            // half-built cloud set is never visible to readers.
            var loaded = new TemplateSet { RemainingDecompressedBytes = MaxCloudDecompressedBytes };
            // Take applies the cap after the warning above, so the first 100 entries are used in
            // the order the cloud sent them.
            foreach (var entry in entries.Take(MaxCloudTemplateCount))
            {
                AddCloudTemplate(loaded, entry);
            }

            // Entries that were all skipped count as a failure, so an unusable answer cannot
            // replace a working set with an empty one.
            if (loaded.RawData.Count == 0)
            {
                Log.Warning("None of the {Count} system template(s) received from the Lanbenia Cloud for version {Version} is usable - keeping the local ones", entries.Count, version);
                return false;
            }

            // Keep exactly one superseded generation: a TemplateSource recorded against the
            // previous set (selection made just before this refresh completed) can
            // still be materialized, while repeated refreshes never stack sets.
            _supersededTemplates = _templates;
            // The superseded set is written first; a lookup running between the two writes still
            // finds the old set in one of the two fields.
            _templates = loaded;
            Log.Information("Replaced the local system templates with {Count} template(s) from the Lanbenia Cloud for version {Version}",
                loaded.RawData.Count, version);
            return true;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Refreshing the system templates from the Lanbenia Cloud failed - keeping the local ones");
            return false;
        }
    }

    private void LoadData()
    {
        // The empty set is published before the folder is read and filled in place; readers during
        // construction may see a partly loaded set.
        var local = new TemplateSet();
        _templates = local;

        var templatesFolder = AppConfig.Paths.SystemTemplatesFolder;
        if (!Directory.Exists(templatesFolder))
        {
            Log.Warning("System templates folder not found: {Folder}", templatesFolder);
            return;
        }

        // One broken file is logged and skipped, so the remaining files still load.
        foreach (var filePath in Directory.EnumerateFiles(templatesFolder, "*.json"))
        {
            try
            {
                LoadTemplateFile(local, filePath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to load system template file '{File}'", filePath);
            }
        }
    }

    /// <summary>
    /// Parses a single system template file and registers its inclusion map entry and raw data
    /// in the target set.
    /// </summary>
    private static void LoadTemplateFile(TemplateSet target, string filePath)
    {
        var fileContent = File.ReadAllText(filePath);
        var document = JsonSerializer.Deserialize<SystemTemplateExportDocument>(fileContent);
        var templateIdBase = Path.GetFileNameWithoutExtension(filePath);
        // The file name without extension is used both as the template id base and as the fallback
        // display name.
        AddTemplate(target, document, filePath, templateIdBase, templateIdBase, null);
    }

    /// <summary>
    /// Adds a single cloud template to the target set. Entries without an identifier, or whose
    /// identifier was already received, are skipped.
    /// </summary>
    private static void AddCloudTemplate(TemplateSet target, SystemTemplateCloudEntry? entry)
    {
        // The identifier is cloud-controlled: sanitize it before it goes into log lines.
        var source = "cloud template '" + SanitizeForLog(entry?.Identifier) + "'";
        try
        {
            if (entry == null || string.IsNullOrWhiteSpace(entry.Identifier))
            {
                Log.Warning("Skipping a system template received from the Lanbenia Cloud: it has no identifier");
                return;
            }

            // "id - System {n}" expansions are still identity prefixes of physically distinct
            // entries: a second entry with the same id (or whose suffixed TemplateId equals an
            // earlier expansion) would cause materialization to pick the wrong map or file.
            if (target.RawData.Exists(raw => raw.TemplateId == entry.Identifier ||
                                             raw.TemplateId.StartsWith(entry.Identifier + " - System ", StringComparison.Ordinal)))
            {
                Log.Warning("Skipping {Source}: its identifier was already received", source);
                return;
            }

            AddTemplate(target, entry.Template, source, entry.Identifier, entry.Name ?? entry.Identifier, entry.Description);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Warning(ex, "Skipping {Source}: it could not be read", source);
        }
    }

    /// <summary>
    /// Adds a single template document to the target set. Exports that hold several systems
    /// in one document are split into one template per system so devices can be assigned
    /// to individual systems: templates are registered under "templateIdBase - System {n}" and
    /// each carries only the JSON of its own system.
    /// </summary>
    private static void AddTemplate(TemplateSet target, SystemTemplateExportDocument? document, string source, string templateIdBase, string fallbackName, string? fallbackDescription)
    {
        if (document == null)
        {
            Log.Warning("Skipping system template '{Source}': could not be parsed", source);
            return;
        }

        if (!IsSupportedFormatVersion(document.FormatVersion))
        {
            Log.Warning("Skipping system template '{Source}': unsupported FormatVersion '{Version}' (supported: {Supported})",
                source, SanitizeForLog(document.FormatVersion), string.Join(", ", SupportedFormatVersions));
            return;
        }

        if (document.OriginalData == null || string.IsNullOrEmpty(document.OriginalData.Data))
        {
            Log.Warning("Skipping system template '{Source}': missing OriginalData", source);
            return;
        }

        var base64FileContent = document.OriginalData.Data;

        // Decompress the OriginalData GZip payload, bounded by the per-file limit and by what is
        // left of the load pass' total budget.
        var maxBytes = (int)Math.Clamp(target.RemainingDecompressedBytes, 0L, MaxDecompressedOriginalDataBytes);
        var decompressed = DecompressOriginalData(base64FileContent, maxBytes, out var decompressedBytes);
        // Only charged after a successful decompression; a payload that throws does not reduce the
        // budget.
        target.RemainingDecompressedBytes -= decompressedBytes;
        using var projectDocument = JsonDocument.Parse(decompressed);

        // With a single assignment the id and name carry no " - System n" suffix; with none,
        // nothing is added for this document.
        var multiple = document.SystemAssignments.Count > 1;
        var documentTitle = !string.IsNullOrWhiteSpace(document.Title) ? document.Title : fallbackName;
        var fallbackDescriptionOrSource = !string.IsNullOrWhiteSpace(fallbackDescription) ? fallbackDescription : document.SourceFileName;
        // Prefer the document's own description; fall back to the catalog description or the
        // source file name.
        var documentDescription = !string.IsNullOrWhiteSpace(document.Description)
            ? document.Description
            : fallbackDescriptionOrSource;

        for (var i = 0; i < document.SystemAssignments.Count; i++)
        {
            var assignment = document.SystemAssignments[i];

            // The full decompressed text is passed so a root that is itself the system is returned
            // unchanged.
            var systemJson = FindSystemJson(projectDocument.RootElement, assignment.SystemID, decompressed);
            if (systemJson == null)
            {
                Log.Warning("Skipping system assignment '{SystemId}' in '{Source}': matching system not found in OriginalData",
                    SanitizeForLog(assignment.SystemID), source);
                continue;
            }

            // A multi-system document is split into one template per system; the suffix is the
            // one-based position of the system assignment in the document.
            var templateId = multiple ? $"{templateIdBase} - System {i + 1}" : templateIdBase;
            var name = multiple ? $"{documentTitle} - System {i + 1}" : documentTitle;

            // The indexer overwrites an existing key instead of throwing on a duplicate.
            target.InclusionMap[new SystemTemplateInfo
            {
                Name = name,
                Description = documentDescription,
                TemplateId = templateId
            }] = new SystemTemplateMapInfo
            {
                Include = assignment.IncludePatterns,
                Exclude = assignment.ExcludePatterns
            };

            target.RawData.Add(new SystemTemplateMapDataRaw
            {
                TemplateId = templateId,
                Include = assignment.IncludePatterns,
                Exclude = assignment.ExcludePatterns,
                FileBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(systemJson)),
                ControlOverrides = document.ControlOverrides
            });
        }
    }

    /// <summary>
    /// Returns true when the given FormatVersion is one of the supported SysTmplt schema versions.
    /// </summary>
    internal static bool IsSupportedFormatVersion(string? formatVersion)
    {
        // Exact, case-sensitive comparison; null matches no supported version.
        return Array.Exists(SupportedFormatVersions, version => version == formatVersion);
    }

    /// <summary>
    /// Returns the UTF-8 text of a Base64-encoded GZip payload (SysTmplt OriginalData),
    /// bounded to the per-file limit (50 MiB). Delegates to the parameterized overload; the
    /// reported byte count is discarded.
    /// </summary>
    internal static string DecompressOriginalData(string base64GzipData)
    {
        return DecompressOriginalData(base64GzipData, MaxDecompressedOriginalDataBytes, out _);
    }

    /// <summary>
    /// Returns the UTF-8 text of a Base64-encoded GZip payload, or throws
    /// InvalidDataException once the decompressed output exceeds maxBytes (guards against
    /// decompression bombs). The number of decompressed bytes is reported back.
    /// </summary>
    internal static string DecompressOriginalData(string base64GzipData, int maxBytes, out long decompressedBytes)
    {
        using var compressedStream = new MemoryStream(Convert.FromBase64String(base64GzipData));
        using var gzipStream = new GZipStream(compressedStream, CompressionMode.Decompress);
        using var decompressedStream = new MemoryStream();

        var buffer = new byte[81920];
        long totalDecompressed = 0;
        int read;
        // Checked per chunk before writing, so at most maxBytes bytes are ever buffered in memory.
        while ((read = gzipStream.Read(buffer, 0, buffer.Length)) > 0)
        {
            totalDecompressed += read;
            // Equal to maxBytes is still accepted; one byte more throws.
            if (totalDecompressed > maxBytes)
            {
                throw new InvalidDataException(
                    $"Decompressed OriginalData exceeds the {maxBytes} byte limit.");
            }

            decompressedStream.Write(buffer, 0, read);
        }

        decompressedBytes = totalDecompressed;
        return Encoding.UTF8.GetString(decompressedStream.ToArray());
    }

    /// <summary>
    /// Sanitizes a string that originates from the cloud or from a template file before it is
    /// interpolated into a warning or log message: the length is capped at 100 characters
    /// (with "..." appended), then every control character is replaced with '?'.
    /// Null/empty input returns <see cref="string.Empty"/>.
    /// </summary>
    internal static string SanitizeForLog(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        // Truncation happens before replacement, so the result is at most 103 characters.
        var truncated = value.Length > MaxCloudLogValueLength
            ? value[..MaxCloudLogValueLength] + "..."
            : value;

        var sanitized = truncated.Select(c => char.IsControl(c) ? '?' : c).ToArray();
        return new string(sanitized);
    }
    /// <summary>
    /// Searches a parsed JSON tree for a system element with the given ID: the root itself or
    /// one of its "Systems" entries. Returns the raw JSON text of that system (the whole
    /// document when the root matches), or null when no matching system is found.
    /// </summary>
    private static string? FindSystemJson(JsonElement root, string systemId, string rootRawText)
    {
        // GetString throws when "ID" is present but is not a string or null.
        if (root.TryGetProperty("ID", out var idProp) && idProp.GetString() == systemId)
        {
            return rootRawText;
        }

        // Only direct children of "Systems" are searched; the first matching ID wins.
        if (root.TryGetProperty("Systems", out var systemsProp) && systemsProp.ValueKind == JsonValueKind.Array)
        {
            foreach (var systemElement in systemsProp.EnumerateArray())
            {
                if (systemElement.TryGetProperty("ID", out var childId) && childId.GetString() == systemId)
                {
                    return systemElement.GetRawText();
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the "Blank" template followed by every loaded template whose include/exclude
    /// patterns admit the given product code.
    /// </summary>
    public List<SystemTemplateInfo> GetTemplatesForProductCode(string productCode)
    {
        // Blank always comes first, even when no loaded template matches.
        var templates = new List<SystemTemplateInfo> { BlankTemplateInfo };
        templates.AddRange(InclusionMap
            .Where(mapEntry => IsProductCodeIncludedForTemplate(productCode, mapEntry.Value))
            .Select(mapEntry => mapEntry.Key));
        return templates;
    }

    /// <summary>
    /// A product code is included when no include pattern is set or one of them matches, and
    /// none of the exclude patterns matches.
    /// </summary>
    private static bool IsProductCodeIncludedForTemplate(string productCode, SystemTemplateMapInfo map)
    {
        // A null list counts as empty: no include patterns admit every code, no exclude patterns
        // reject none.
        var include = map.Include ?? new List<string>();
        var exclude = map.Exclude ?? new List<string>();
        var isIncluded = include.Count == 0 || include.Any(pattern => MatchesPattern(productCode, pattern));
        var isExcluded = exclude.Any(pattern => MatchesPattern(productCode, pattern));
        return isIncluded && !isExcluded;
    }

    /// <summary>
    /// Case-insensitive wildcard match ('*' and '?'). A pattern starting with '!' must match the
    /// whole product code; any other pattern may match anywhere inside it.
    /// </summary>
    private static bool MatchesPattern(string productCode, string pattern)
    {
        // "12" becomes "*12*" and matches "A12B"; "!12" matches only "12".
        var wildcard = pattern.StartsWith('!') ? pattern[1..] : "*" + pattern + "*";
        var regex = "^" + Regex.Escape(wildcard).Replace("\\*", ".*").Replace("\\?", ".") + "$";
        // The regex is built on every call; the 100 ms timeout throws RegexMatchTimeoutException
        // rather than hanging on a pathological pattern.
        return Regex.IsMatch(productCode, regex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(100));
    }

    /// <summary>
    /// Returns the Base64 file content of the given template, looked up in the current and
    /// the superseded set.
    /// </summary>
    /// <exception cref="TemplateNotFoundException">No template with this id is loaded.</exception>
    public string GetTemplateFileBase64(string templateId)
    {
        var template = FindRawTemplate(templateId);
        if (template == null)
        {
            throw new TemplateNotFoundException(templateId);
        }

        return template.FileBase64;
    }

    /// <summary>
    /// Returns the ControlOverrides of the given template, or an empty list when it is unknown.
    /// </summary>
    public List<ControlOverrideExport> GetControlOverrides(string templateId)
    {
        return FindRawTemplate(templateId)?.ControlOverrides ?? new List<ControlOverrideExport>();
    }

    private SystemTemplateMapDataRaw? FindRawTemplate(string templateId)
    {
        // The current set wins when both hold the same id. The Blank id is in neither set, so it
        // throws here.
        return _templates.RawData.FirstOrDefault(x => x.TemplateId == templateId)
               ?? _supersededTemplates.RawData.FirstOrDefault(x => x.TemplateId == templateId);
    }

    /// <summary>
    /// "Blank" neutral template offered for every device type.
    /// Its TemplateId does not correspond to any loaded SystemTemplates data.
    /// </summary>
    private static readonly SystemTemplateInfo BlankTemplateInfo = new()
    {
        Name = "Blank",
        Description = "Creates an empty system.",
        TemplateId = BlankTemplateId
    };



    /// <summary>
    /// Generation of the loaded templates: the inclusion map and the corresponding raw data
    /// are replaced together (see <see cref="SystemTemplatesService._templates"/>), so a reader
    /// that captured one generation always sees both halves consistent with each other.
    /// </summary>
    private sealed class TemplateSet
    {
        /// <summary>Raw template data belonging to this generation.</summary>
        public List<SystemTemplateMapDataRaw> RawData { get; } = new();

        /// <summary>Inclusion map belonging to this generation.</summary>
        public Dictionary<SystemTemplateInfo, SystemTemplateMapInfo> InclusionMap { get; } = new();

        /// <summary>
        /// Remaining decompression budget (in bytes) for the load pass that owns this set.
        /// Unbounded by default (the local folder load); the cloud refresh installs
        /// <see cref="SystemTemplatesService.MaxCloudDecompressedBytes"/> for its pass.
        /// The per-file limit applies in either case.
        /// </summary>
        public long RemainingDecompressedBytes { get; set; } = long.MaxValue;

    }
}

/// <summary>
/// Raw template data, including the optional ControlOverrides parsed from the SysTmplt file.
/// </summary>
public class SystemTemplateMapDataRaw
{
    public string TemplateId { get; set; } = string.Empty;

    public List<string>? Include { get; set; }

    public List<string>? Exclude { get; set; }

    public string FileBase64 { get; set; } = string.Empty;

    public List<ControlOverrideExport> ControlOverrides { get; set; } = new();
}
