/*
 * One value of an epim attribute, with a unit, dictionary links, a change date, an order number
 * and the raw value. Because ValueObject is typed object, System.Text.Json fills it with a
 * JsonElement and Newtonsoft.Json with a JToken. The text Value returns therefore depends on which
 * serializer loaded the record.
 */
using Newtonsoft.Json;
using System;
using JsonIgnore = System.Text.Json.Serialization.JsonIgnoreAttribute;
using JsonPropertyName = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace lanbenia.pnds.model.epim;

public class ValueEntity
{
    [JsonProperty(propertyName: "seleShortcut")]
    [JsonPropertyName("seleShortcut")]
    public string? SeleShortcut { get; set; }

    [JsonProperty(propertyName: "unit")]
    [JsonPropertyName("unit")]
    public string? Unit { get; set; }

    [JsonProperty(propertyName: "coop")]
    [JsonPropertyName("coop")]
    public string? Coop { get; set; }
    [JsonProperty(propertyName: "valueString")]
    [JsonPropertyName("valueString")]
    public string? ValueString { get; set; }

    [JsonProperty(propertyName: "dictShortcut")]
    [JsonPropertyName("dictShortcut")]
    public string? DictShortcut { get; set; }

    /// <summary>
    /// The reading serializer parses this date, and text that is not a valid date fails the whole
    /// deserialization.
    /// </summary>
    [JsonProperty(propertyName: "changeDate")]
    [JsonPropertyName("changeDate")]
    public DateTime? ChangeDate { get; set; }

    [JsonProperty(propertyName: "dictId")]
    [JsonPropertyName("dictId")]
    public int? DictId { get; set; }

    [JsonProperty(propertyName: "seqorderNr")]
    [JsonPropertyName("seqorderNr")]
    public int? SeqorderNr { get; set; }

    /// <summary>
    /// The underlying value which can be a string, object or array
    /// </summary>
    [JsonProperty(propertyName: "value")]
    [JsonPropertyName("value")]
    public object? ValueObject { get; set; }

    /// <summary>
    /// String representation of the value, null when no value is set
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    [@JsonIgnore]
    public string? Value => ValueObject?.ToString();
}
