/*
 * One child hierarchy link held in BaseHierarchyEntity.Hierarchies. It gives the hierarchy name,
 * shortcut, level and ids, under keys read by both serializers.
 */
using Newtonsoft.Json;
using JsonPropertyName = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace lanbenia.pnds.model.epim;

public class ChildHierarchy
{
    [JsonProperty(propertyName: "hierarchy")]
    [JsonPropertyName("hierarchy")]
    public string? Hierarchy { get; set; }

    [JsonProperty(propertyName: "shortcut")]
    [JsonPropertyName("shortcut")]
    public string? Shortcut { get; set; }

    [JsonProperty(propertyName: "level")]
    [JsonPropertyName("level")]
    public int? Level { get; set; }

    /// <summary>
    /// Id is an int, unlike the long ids elsewhere, so a number beyond the int range fails
    /// deserialization.
    /// </summary>
    [JsonProperty(propertyName: "id")]
    [JsonPropertyName("id")]
    public int? Id { get; set; }

    [JsonProperty(propertyName: "uniqueId")]
    [JsonPropertyName("uniqueId")]
    public string? UniqueId { get; set; }
}
