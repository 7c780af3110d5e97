/*
 * A product node that adds its product number to BaseHierarchyEntity. Its VersionNr hides the
 * inherited one, so code holding a BaseHierarchyEntity reference reads a different property.
 */
using Newtonsoft.Json;
using JsonPropertyName = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace lanbenia.pnds.model.epim;

public class Product : BaseHierarchyEntity
{
    [JsonProperty(propertyName: "productNr")]
    [JsonPropertyName("productNr")]
    public string? ProductNr { get; set; }

    [JsonProperty(propertyName: "versionNr")]
    [JsonPropertyName("versionNr")]
    public long? VersionNr { get; set; }
}
