/*
 * Holds the device error catalogue read from JSON. It has one list of error number records and one
 * list of error code texts, each a flat record mapped to snake_case keys. Both lists start empty,
 * so a document missing either key still gives a usable empty list.
 */
using lanbenia.pnds.model.json.converters;
using System.Text.Json.Serialization;

namespace lanbenia.pnds.model.device.errors;

public class DeviceErrorsData
{
    [JsonPropertyName("error_numbers")]
    public List<ErrorNumber> ErrorNumbers { get; set; } = new List<ErrorNumber>();
        
    [JsonPropertyName("error_codes_descriptions")]
    public List<ErrorCodeDescription> ErrorCodesDescriptions { get; set; } = new List<ErrorCodeDescription>();
}

public class ErrorCodeDescription
{
    /// <summary>
    /// The code is read and written through HexConverter rather than as a plain JSON number, and so
    /// are Number and CiaCode below.
    /// </summary>
    [JsonConverter(typeof(HexConverter))]
    [JsonPropertyName("error_code")]
    public uint Code { get; set; }
        
    [JsonPropertyName("description")]
    public string? Description { get; set; }
}

public class ErrorNumber
{
    [JsonPropertyName("error_case")]
    public string? ErrorCase { get; set; }
        
    [JsonConverter(typeof(HexConverter))]
    [JsonPropertyName("number")]
    public uint Number { get; set; }
        
    /// <summary>
    /// JsonStringEnumConverter stores the group as its member name text.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [JsonPropertyName("cia_group")]
    public CiaErrorGroup CiaGroup { get; set; }
        
    [JsonConverter(typeof(HexConverter))]
    [JsonPropertyName("cia_code")]
    public uint CiaCode { get; set; }
        
    [JsonPropertyName("pn_ch_err_type")]
    public string? ChannelErrorType { get; set; }
        
    [JsonPropertyName("description")]
    public string? Description { get; set; }
}
