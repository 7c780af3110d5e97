/*
 * An attribute record from the epim JSON. It adds ids, a data type, a parent link, a version and
 * three nested lists to the BaseEntity fields. Each key is named for both Newtonsoft.Json and
 * System.Text.Json.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using JsonPropertyName = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace lanbenia.pnds.model.epim;

/// <summary>
/// Inside the lanbenia.pnds.model.epim namespace, the bare name Attribute resolves to this class,
/// not System.Attribute, so code there must qualify the system type.
/// </summary>
public class Attribute : BaseEntity
{
    [JsonProperty(propertyName: "attributeId")]
    [JsonPropertyName("attributeId")]
    public long? AttributeId { get; set; }

    [JsonProperty(propertyName: "attributeUniqueId")]
    [JsonPropertyName("attributeUniqueId")]
    public string? AttributeUniqueId { get; set; }

    [JsonProperty(propertyName: "datatype")]
    [JsonPropertyName("datatype")]
    public string? Datatype { get; set; }
    [JsonProperty(propertyName: "parentId")]
    [JsonPropertyName("parentId")]
    public long? ParentId { get; set; }
    [JsonProperty(propertyName: "parentUniqueId")]
    [JsonPropertyName("parentUniqueId")]
    public string? ParentUniqueId { get; set; }

    [JsonProperty(propertyName: "parentType")]
    [JsonPropertyName("parentType")]
    public string? ParentType { get; set; }
    [JsonProperty(propertyName: "versionNr")]
    [JsonPropertyName("versionNr")]
    public long? VersionNr { get; set; }

    /// <summary>
    /// Each list stays null when its key is absent, so check for null before iterating.
    /// </summary>
    [JsonProperty(propertyName: "values")]
    [JsonPropertyName("values")]
    public List<ValueEntity>? Values { get; set; }

    [JsonProperty(propertyName: "collections")]
    [JsonPropertyName("collections")]
    public List<Collection>? Collections { get; set; }

    [JsonProperty(propertyName: "epimVisibility")]
    [JsonPropertyName("epimVisibility")]
    public List<EpimVisibility>? EpimVisibility { get; set; }

}
