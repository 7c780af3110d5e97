using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace lanbenia.pnds.service.files;

/// <summary>
/// Fetches the device catalog (system template maps) from the Lanbenia Cloud.
/// </summary>
public class SystemTemplatesCloudClient : ISystemTemplatesCloudService
{
    /// <summary>
    /// Maximum response body size for the cloud catalog (64 MiB).
    /// </summary>
    public const long MaxResponseBytes = 64L * 1024 * 1024;

    private readonly string SystemTemplatesUrl = CloudApiConstants.Resolve("https://products.example/pnds/systemtemplates");

    private readonly ILogger<SystemTemplatesCloudClient> _logger;
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Time budget for one catalog request.
    /// </summary>
    public static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Creates a new instance of the SystemTemplatesCloudClient class.
    /// </summary>
    /// <param name="logger">The logger instance used for logging.</param>
    public SystemTemplatesCloudClient(ILogger<SystemTemplatesCloudClient> logger, HttpClient httpClient)
    {
        _logger = logger;
        _httpClient = httpClient;
    }

    /// <inheritdoc />
    public async Task<List<SystemTemplateCloudEntry>?> GetSystemTemplatesAsync(string version,
        CancellationToken ct = default)
    {
        try
        {
            // The version travels in a POST body rather than the query string; the response is
            // disposed when the method returns.
            using var response = await _httpClient.PostAsJsonAsync(SystemTemplatesUrl, new SystemTemplatesRequest
            {
                Version = version
            }, ct);

            response.EnsureSuccessStatusCode();

            // A body that is JSON null yields null here as well, so callers see the same result as
            // a failed request.
            return await response.Content.ReadFromJsonAsync<List<SystemTemplateCloudEntry>>(ct);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException or NotSupportedException)
        {
            _logger.LogWarning(ex, "Failed to fetch the system templates for version '{Version}' from the Lanbenia Cloud", version);
            return null;
        }
    }

    // Request body sent to the cloud endpoint.
    private sealed class SystemTemplatesRequest
    {
        /// <summary>
        /// Pins the JSON key to "Version" whatever naming policy the serializer options use.
        /// </summary>
        [JsonPropertyName("Version")]
        public string Version { get; set; } = string.Empty;
    }
}
