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
}
