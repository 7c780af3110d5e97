/*
 * Plain data classes describing a system template package as JSON, read and written with
 * System.Text.Json. The root document holds descriptive text, an optional original-data payload,
 * and lists of system assignments and control overrides. Each property has an explicit
 * JsonPropertyName equal to its C# name, so the JSON keys stay fixed even if a naming policy is
 * configured. A key missing from the JSON leaves the property at its initializer value, so strings
 * come back empty and lists come back empty rather than null.
 */
using System.Text.Json.Serialization;

namespace lanbenia.pnds.service.files;

// Root element for a portable system template package.
public class SystemTemplateExportDocument
{
	[JsonPropertyName("FormatVersion")]
	public string FormatVersion { get; set; } = string.Empty;

	[JsonPropertyName("SourceFileName")]
	public string SourceFileName { get; set; } = string.Empty;

	[JsonPropertyName("Title")]
	public string Title { get; set; } = string.Empty;

	[JsonPropertyName("Description")]
	public string Description { get; set; } = string.Empty;

	/// <summary>
	/// The only property of the root that is null when its key is absent, so readers must check it
	/// before use.
	/// </summary>
	[JsonPropertyName("OriginalData")]
	public OriginalDataExport? OriginalData { get; set; }

	[JsonPropertyName("SystemAssignments")]
	public List<SystemAssignmentExport> SystemAssignments { get; set; } = new();

	[JsonPropertyName("ControlOverrides")]
	public List<ControlOverrideExport> ControlOverrides { get; set; } = new();
}

// Portable snapshot of a system assignment.
public class SystemAssignmentExport
{
	[JsonPropertyName("SystemID")]
	public string SystemID { get; set; } = string.Empty;

	[JsonPropertyName("IncludePatterns")]
	public List<string> IncludePatterns { get; set; } = new();

	[JsonPropertyName("ExcludePatterns")]
	public List<string> ExcludePatterns { get; set; } = new();
}

// Compressed source payload for round-trip preservation.
public class OriginalDataExport
{
	[JsonPropertyName("Compression")]
	public string Compression { get; set; } = string.Empty;

	/// <summary>
	/// Both values are plain strings that nothing in these classes checks or decodes.
	/// </summary>
	[JsonPropertyName("Data")]
	public string Data { get; set; } = string.Empty;
}

// Portable snapshot of a control properties override.
public class ControlOverrideExport
{
	[JsonPropertyName("ControlID")]
	public string ControlID { get; set; } = string.Empty;

	[JsonPropertyName("DefaultValue")]
	public string DefaultValue { get; set; } = string.Empty;

	[JsonPropertyName("Attribute")]
	public string Attribute { get; set; } = string.Empty;

	/// <summary>
	/// Unlike the other strings, an absent key yields "Motor" rather than an empty string.
	/// </summary>
	[JsonPropertyName("TargetType")]
	public string TargetType { get; set; } = "Motor";

	[JsonPropertyName("SameAttributeForMotorAndController")]
	public bool SameAttributeForMotorAndController { get; set; } = false;

	/// <summary>
	/// The Controller* properties mirror the Motor* ones, so a change to one group usually needs
	/// the same change in the other.
	/// </summary>
	[JsonPropertyName("ControllerDefaultValue")]
	public string ControllerDefaultValue { get; set; } = string.Empty;

	[JsonPropertyName("ControllerAttribute")]
	public string ControllerAttribute { get; set; } = string.Empty;

	[JsonPropertyName("MotorAdditionalParsing")]
	public bool MotorAdditionalParsing { get; set; } = false;

	[JsonPropertyName("MotorParsingType")]
	public string MotorParsingType { get; set; } = string.Empty;

	[JsonPropertyName("MotorMathExpression")]
	public string MotorMathExpression { get; set; } = string.Empty;

	[JsonPropertyName("ControllerAdditionalParsing")]
	public bool ControllerAdditionalParsing { get; set; } = false;

	[JsonPropertyName("ControllerParsingType")]
	public string ControllerParsingType { get; set; } = string.Empty;

	[JsonPropertyName("ControllerMathExpression")]
	public string ControllerMathExpression { get; set; } = string.Empty;
}
