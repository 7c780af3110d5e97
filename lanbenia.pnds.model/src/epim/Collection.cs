/*
 * Names a collection tied to an attribute id. Attribute.Collections holds a list of these, and
 * each key maps the same way for either serializer.
 */
using Newtonsoft.Json;
using JsonPropertyName = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace lanbenia.pnds.model.epim
{
    public class Collection
    {
        [JsonPropertyName("attributeId")]
        [JsonProperty(propertyName: "attributeId")]
        public long? AttributeId { get; set; }

        [JsonPropertyName("collectionName")]
        [JsonProperty(propertyName: "collectionName")]
        public string? CollectionName { get; set; }
    }
}
