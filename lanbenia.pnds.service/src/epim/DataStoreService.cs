/*
 * Each public getter sends one GraphQL query for a target collection with a fixed field list, the
 * language and an optional filter. It maps the answer's data.<target> array onto the model type.
 * GetUniqueAttributesAsync builds on the unfiltered attribute query and narrows the result in
 * memory.
 */
using System.Net.Http;
using System.Text;
using lanbenia.pnds.model.epim;
using lanbenia.techbase.data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Attribute = lanbenia.pnds.model.epim.Attribute;

namespace lanbenia.pnds.service.epim;

/// <summary>
/// Loads EPIM entities from the cloud datastore's GraphQL endpoint ("graphql" on the HttpClient's
/// BaseAddress), the same endpoint and answer shape that <see cref="EpimAssetServiceClient"/> uses.
/// </summary>
public class DataStoreService : IDataStoreService
{
    /// <summary>
    /// Field selections sent with each query; properties outside these lists stay at their defaults
    /// in the returned objects.
    /// </summary>
    private const string HierarchyFields = "uniqueId name type level shortcut parentHierarchyUniqueId";
    private const string ProductFields = "uniqueId name type productNr versionNr parentHierarchyUniqueId";
    private const string VariantFields = "uniqueId name type productNr parentUniqueId";
    private const string AttributeFields =
        "uniqueId name type datatype parentUniqueId parentType values { valueString unit } collections { collectionName }";

    private readonly HttpClient _httpClient;

    public DataStoreService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public Task<List<Hierarchy>> GetHierarchiesAsync(string lang, Filter filter = null, CancellationToken ct = default) =>
        QueryAsync<Hierarchy>("hierarchies", HierarchyFields, lang, filter, ct);

    public Task<List<Product>> GetProductsAsync(string lang, Filter filter = null, CancellationToken ct = default) =>
        QueryAsync<Product>("products", ProductFields, lang, filter, ct);

    public Task<List<VariantEntity>> GetVariantsAsync(string lang, Filter filter = null, CancellationToken ct = default) =>
        QueryAsync<VariantEntity>("variants", VariantFields, lang, filter, ct);

    public Task<List<Attribute>> GetAttributesAsync(string lang, Filter filter = null, CancellationToken ct = default) =>
        QueryAsync<Attribute>("attributes", AttributeFields, lang, filter, ct);

    /// <summary>
    /// The attributes of the "ProductFit" collection that are not in "FirmwareFunctions", one per
    /// name and type.
    /// </summary>
    public async Task<List<Attribute>> GetUniqueAttributesAsync(string lang, CancellationToken ct = default)
    {
        // An attribute with null collections counts as not in the collection, because null == true
        // is false.
        bool InCollection(Attribute attribute, string name) =>
            attribute.Collections?.Any(c => c.CollectionName == name) == true;

        // Grouping keeps the first attribute of each name and type, in the order the endpoint
        // returned them.
        return (await GetAttributesAsync(lang, null, ct))
            .Where(a => InCollection(a, "ProductFit") && !InCollection(a, "FirmwareFunctions"))
            .GroupBy(a => (a.Name, a.Type))
            .Select(g => g.First())
            .ToList();
    }

    private async Task<List<T>> QueryAsync<T>(string target, string fields, string lang, Filter filter, CancellationToken ct)
    {
        // JsonConvert.ToString quotes and escapes the strings. With lang "en" and a name filter,
        // the query reads { variants(lang: "en", filter: { field: "name", eq: "X" }) { ... } }.
        var arguments = $"lang: {JsonConvert.ToString(lang)}" + (filter == null ? string.Empty : $", filter: {Literal(filter)}");
        using var request = new HttpRequestMessage(HttpMethod.Post, "graphql")
        {
            Content = new StringContent(JsonConvert.SerializeObject(new { query = $"{{ {target}({arguments}) {{ {fields} }} }}" }),
                Encoding.UTF8, "application/json")
        };
        using var response = await _httpClient.SendAsync(request, ct);
        // A non-success status throws HttpRequestException rather than returning an empty list.
        response.EnsureSuccessStatusCode();

        var payload = JObject.Parse(await response.Content.ReadAsStringAsync(ct));
        // An answer without data or without the target yields an empty list.
        return payload["data"]?[target]?.ToObject<List<T>>() ?? new List<T>();
    }

    /// <summary>
    /// The filter as a GraphQL input object: { field: "...", eq: "...", or: [...], and: [...] }.
    /// </summary>
    private static string Literal(Filter filter)
    {
        // Only the members that are set are emitted, in the order field, eq, or, and. Or and And
        // recurse for nested filters, and a filter with nothing set becomes "{  }".
        var parts = new List<string>();
        if (filter.Field != null) parts.Add($"field: {JsonConvert.ToString(filter.Field)}");
        if (filter.Eq != null) parts.Add($"eq: {JsonConvert.ToString(filter.Eq)}");
        if (filter.Or != null) parts.Add($"or: [{string.Join(", ", filter.Or.Select(Literal))}]");
        if (filter.And != null) parts.Add($"and: [{string.Join(", ", filter.And.Select(Literal))}]");
        return "{ " + string.Join(", ", parts) + " }";
    }
}
