using System.Net.Http;

namespace lanbenia.pnds.service.files;

/// <summary>
/// Central registry of all Lanbenia cloud endpoints and authentication key values.
/// Every <see cref="System.Net.Http.HttpClient"/> created anywhere in the codebase
/// MUST use these constants instead of hardcoding URLs or keys.
/// </summary>
public static class CloudApiConstants
{
    /// <summary>Azure APIM base domain for the Lanbenia cloud subscription.</summary>
    public const string BaseDomain = "cloud-api.example";

    /// <summary>
    /// HTTP header name for the APIM subscription key.
    /// Use this constant with <c>DefaultRequestHeaders.Add</c> — NEVER hardcode
    /// the header string in calling code.
    /// </summary>
    public const string SubscriptionKeyHeader = "Ocp-Apim-Subscription-Key";

    /// <summary>
    /// APIM subscription key for the Lanbenia cloud subscription.
    /// </summary>
    public const string SubscriptionKey = "YOUR_SUBSCRIPTION_KEY";

    /// <summary>Base URL for the datastore endpoint (templates, nanojexamples, products).</summary>
    public const string DataStoreUrl = "https://cloud-api.example/datastore";

    /// <summary>
    /// The setting (an environment variable) that points every cloud address at another server,
    /// e.g. "http://127.0.0.1:5080/" for the replacement server in stubs/cloud.
    /// </summary>
    public const string BaseAddressSetting = "PNDS_CLOUD_BASE_ADDRESS";

    /// <summary>
    /// Scheme, host and port that replace those of every cloud address; null keeps the addresses
    /// the code names.
    /// </summary>
    public static string? BaseAddress { get; set; } = Environment.GetEnvironmentVariable(BaseAddressSetting);

    /// <summary>
    /// The address itself, or its path on <see cref="BaseAddress"/> when that is set.
    /// </summary>
    public static string Resolve(string address)
    {
        return string.IsNullOrEmpty(BaseAddress) ? address : new Uri(new Uri(BaseAddress), new Uri(address).PathAndQuery).ToString();
    }

    /// <summary>
    /// An HttpClient for a cloud address (resolved through <see cref="BaseAddress"/>) that sends
    /// the subscription key, with the request time and response size a client allows.
    /// </summary>
    public static HttpClient CreateHttpClient(string baseAddress, TimeSpan timeout, long maxResponseBytes)
    {
        var client = new HttpClient { BaseAddress = new Uri(Resolve(baseAddress)), Timeout = timeout, MaxResponseContentBufferSize = maxResponseBytes };
        client.DefaultRequestHeaders.Add(SubscriptionKeyHeader, SubscriptionKey);
        return client;
    }
}
