using Newtonsoft.Json;
using JsonPropertyName = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace lanbenia.pnds.model.epim;

/// <summary>
/// Variant record linking to its parent by id and unique id, and carrying its product number.
/// </summary>
public class VariantEntity : BaseHierarchyEntity
{
    [JsonProperty(propertyName: "parentId")]
    [JsonPropertyName("parentId")]
    public long? ParentId { get; set; }

    [JsonProperty(propertyName: "parentUniqueId")]
    [JsonPropertyName("parentUniqueId")]
    public string? ParentUniqueId { get; set; }

    [JsonProperty(propertyName: "productNr")]
    [JsonPropertyName("productNr")]
    public string? ProductNr { get; set; }

}
