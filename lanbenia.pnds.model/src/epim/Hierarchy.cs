/*
 * A hierarchy node: the BaseHierarchyEntity fields plus its level and shortcut, the same two keys
 * ChildHierarchy uses.
 */
using Newtonsoft.Json;
using JsonPropertyName = System.Text.Json.Serialization.JsonPropertyNameAttribute;


namespace lanbenia.pnds.model.epim
{
    public class Hierarchy : BaseHierarchyEntity
    {
        [JsonProperty(propertyName: "level")]
        [JsonPropertyName("level")]
        public int? Level { get; set; }

        [JsonProperty(propertyName: "shortcut")]
        [JsonPropertyName("shortcut")]
        public string? Shortcut { get; set; }
    }
}
