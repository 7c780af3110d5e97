/*
 * Adds hierarchy placement to BaseEntity: a language id, object and parent ids, an order number, a
 * reference, assignments, a version, a deleted flag and child hierarchy links. Hierarchy, Product
 * and VariantEntity derive from it.
 */
using Newtonsoft.Json;
using JsonPropertyName = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace lanbenia.pnds.model.epim;

public class BaseHierarchyEntity : BaseEntity
{
    [JsonProperty(propertyName: "langId")]
    [JsonPropertyName("langId")]
    public long? LangId { get; set; }

    [JsonProperty(propertyName: "objectId")]
    [JsonPropertyName("objectId")]
    public long? ObjectId { get; set; }

    [JsonProperty(propertyName: "objectUniqueId")]
    [JsonPropertyName("objectUniqueId")]
    public string? ObjectUniqueId { get; set; }

    [JsonProperty(propertyName: "orderNr")]
    [JsonPropertyName("orderNr")]
    public long? OrderNr { get; set; }

    [JsonProperty(propertyName: "parentHierarchy")]
    [JsonPropertyName("parentHierarchy")]
    public long? ParentHierarchy { get; set; }

    [JsonProperty(propertyName: "parentHierarchyUniqueId")]
    [JsonPropertyName("parentHierarchyUniqueId")]
    public string? ParentHierarchyUniqueId { get; set; }

    [JsonProperty(propertyName: "referenceId")]
    [JsonPropertyName("referenceId")]
    public long? ReferenceId { get; set; }

    [JsonProperty(propertyName: "referenceUniqueId")]
    [JsonPropertyName("referenceUniqueId")]
    public string? ReferenceUniqueId { get; set; }

    [JsonProperty(propertyName: "assignments")]
    [JsonPropertyName("assignments")]
    public List<Assignment>? Assignments { get; set; }

    /// <summary>
    /// Product declares its own VersionNr with the same key, which hides this one.
    /// </summary>
    [JsonProperty(propertyName: "versionNr")]
    [JsonPropertyName("versionNr")]
    public long? VersionNr { get; set; }

    /// <summary>
    /// Deleted is a plain bool, so a missing key reads as false.
    /// </summary>
    [JsonProperty(propertyName: "deleted")]
    [JsonPropertyName("deleted")]
    public bool Deleted { get; set; }

    /// <summary>
    /// Hierarchies starts as an empty list. An absent key leaves it empty, but an explicit JSON
    /// null replaces it with null.
    /// </summary>
    [JsonProperty(propertyName: "hierarchies")]
    [JsonPropertyName("hierarchies")]
    public List<ChildHierarchy> Hierarchies { get; set; } = [];

}
