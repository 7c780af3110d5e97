/*
 * Data-only types: a selection references one template record and three names, while the separate
 * map type holds two string lists that stay null unless assigned.
 */
namespace lanbenia.pnds.model.startup.guided;

public class SystemTemplateInfo
{
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string TemplateId { get; set; } = string.Empty;
}

public class SystemTemplateMapInfo
{
    public List<string>? Include { get; set; }

    public List<string>? Exclude { get; set; }
}

public class TemplateSelectionInfo
{
    /// <summary>
    /// Starts null, whereas the name strings start empty.
    /// </summary>
    public SystemTemplateInfo? SelectedTemplate { get; set; }
    public string SystemName { get; set; } = string.Empty;
    public string ControllerDeviceName { get; set; } = string.Empty;
    public string MotorDeviceName { get; set; } = string.Empty;
}
