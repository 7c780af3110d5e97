/*
 * Holds the fields shared by the epim entities: identity, locale codes, name and type. Each is a
 * nullable string or long, mapped under the same key for both serializers.
 */
using System;
using Newtonsoft.Json;
using JsonPropertyName = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace lanbenia.pnds.model.epim;

public class BaseEntity
{
    /// <summary>
    /// The timestamp is kept as the received text; nothing here parses or compares it.
    /// </summary>
    [JsonProperty(propertyName: "timestamp")]
    [JsonPropertyName("timestamp")]
    public string? Timestamp { get; set; }

    [JsonProperty(propertyName: "uniqueId")]
    [JsonPropertyName("uniqueId")]
    public string? UniqueId { get; set; }

    /// <summary>
    /// This numeric id sits beside the string UniqueId; Assignment declares the same two keys
    /// without deriving from this class.
    /// </summary>
    [JsonProperty(propertyName: "epimId")]
    [JsonPropertyName("epimId")]
    public long? EpimId { get; set; }

    [JsonProperty(propertyName: "geoCode")]
    [JsonPropertyName("geoCode")]
    public string? GeoCode { get; set; }

    [JsonProperty(propertyName: "langIso")]
    [JsonPropertyName("langIso")]
    public string? LangIso { get; set; }

    [JsonProperty(propertyName: "locationCode")]
    [JsonPropertyName("locationCode")]
    public string? LocationCode { get; set; }

    [JsonProperty(propertyName: "name")]
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonProperty(propertyName: "type")]
    [JsonPropertyName("type")]
    public string? Type { get; set; }

}
