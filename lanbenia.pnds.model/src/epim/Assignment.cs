/*
 * Describes one assignment record in the epim JSON. Each property carries a Newtonsoft.Json and a
 * System.Text.Json name attribute with the same camelCase key, so either serializer reads and
 * writes the same shape. All properties are nullable, so keys absent from the input stay null
 * rather than becoming zero or false.
 */
using Newtonsoft.Json;
using JsonIgnore = System.Text.Json.Serialization.JsonIgnoreAttribute;
using JsonPropertyName = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace lanbenia.pnds.model.epim;

public class Assignment
{
    [JsonProperty(propertyName: "assignmentType")]
    [JsonPropertyName("assignmentType")]
    public int? AssignmentType { get; set; }

    [JsonProperty(propertyName: "epimId")]
    [JsonPropertyName("epimId")]
    public long? EpimId { get; set; }

    [JsonProperty(propertyName: "isInherited")]
    [JsonPropertyName("isInherited")]
    public bool? IsInherited { get; set; }

    [JsonProperty(propertyName: "isResolved")]
    [JsonPropertyName("isResolved")]
    public bool? IsResolved { get; set; }

    /// <summary>
    /// Numeric and string identifiers come in separate keys, and nothing here checks them against
    /// each other.
    /// </summary>
    [JsonProperty(propertyName: "objectId")]
    [JsonPropertyName("objectId")]
    public long? ObjectId { get; set; }

    [JsonProperty(propertyName: "objectType")]
    [JsonPropertyName("objectType")]
    public string? ObjectType { get; set; }

    [JsonProperty(propertyName: "objectUniqueId")]
    [JsonPropertyName("objectUniqueId")]
    public string? ObjectUniqueId { get; set; }

    [JsonProperty(propertyName: "uniqueId")]
    [JsonPropertyName("uniqueId")]
    public string? UniqueId { get; set; }
}
