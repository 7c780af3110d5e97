using Newtonsoft.Json;
using JsonPropertyName = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace lanbenia.pnds.model.epim
{
    /// <summary>
    /// Represents the visibility configuration for a product parameter in a specific variant context.
    /// </summary>
    public class EpimVisibility
    {
        /// <summary>
        /// Gets or sets the root system.
        /// </summary>
        [JsonPropertyName("root")]
        [JsonProperty(propertyName: "root")]
        public string? Root { get; set; }

        /// <summary>
        /// Gets or sets the hierarchy path.
        /// </summary>
        [JsonPropertyName("hierarchy")]
        [JsonProperty(propertyName: "hierarchy")]
        public string? Hierarchy { get; set; }

        /// <summary>
        /// Gets or sets the product identifier.
        /// </summary>
        [JsonPropertyName("product")]
        [JsonProperty(propertyName: "product")]
        public string? Product { get; set; }

        /// <summary>
        /// Gets or sets the variant identifier.
        /// </summary>
        [JsonPropertyName("variant")]
        [JsonProperty(propertyName: "variant")]
        public string? Variant { get; set; }
    }
}
