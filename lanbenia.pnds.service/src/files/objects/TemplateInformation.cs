/*
 * Template metadata whose Template object round-trips as JSON text through SerializedTemplate,
 * which itself is left out of serialization.
 */
using Newtonsoft.Json;

namespace lanbenia.pnds.service.files.objects;

public class TemplateInformation
{
    public string Identifier { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string LastUpdate { get; set; } = string.Empty;
    public object Template { get; set; }

    [JsonIgnore]
    public string SerializedTemplate
    {
        get => Template == null ? string.Empty : JsonConvert.SerializeObject(Template);
        set
        {
            // Malformed or null JSON sets Template to null instead of throwing, and a null
            // Template then reads back as an empty string.
            try
            {
                Template = JsonConvert.DeserializeObject(value);
            }
            catch
            {
                Template = null;
            }
        }
    }
}
