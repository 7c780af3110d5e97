using System.Collections.Generic;
using lanbenia.pnds.model.startup.guided;

namespace lanbenia.pnds.viewmodel.application.startup.guided;

/// <summary>
/// Message requesting navigation back from the template selection
/// </summary>
public class TemplateSelectionBackNavigationMessage
{
}

/// <summary>
/// Message for sending selected items
/// </summary>
public class TemplateSelectionMessage(List<ObservableDeviceInfo> selectedDevices)
{
    /// <summary>
    /// Gets the value of the <see cref="SelectedDevices"/> property.
    /// </summary>
    public List<ObservableDeviceInfo> SelectedDevices { get; set; } = selectedDevices;
}

/// <summary>
/// Message for sending selected items
/// </summary>
public class TemplateSelectionNextNavigationMessage
{
    /// <summary>
    /// Gets the value of the <see cref="TemplateSelectionInfo"/> property.
    /// </summary>
    public Dictionary<string, TemplateSelectionInfo> TemplateSelectionInfo { get; }
    /// <summary>
    /// With this constructor TemplateSelectionInfo stays null, so receivers must check for it.
    /// </summary>
    public TemplateSelectionNextNavigationMessage()
    {
    }
    /// <summary>
    /// Holds the same dictionary instance the sender keeps, not a copy.
    /// </summary>
    public TemplateSelectionNextNavigationMessage(Dictionary<string, TemplateSelectionInfo> templateSelectionInfo)
    {
        TemplateSelectionInfo = templateSelectionInfo;
    }
}

/// <summary>
/// Sent when the view loads so other parts can react once the step is shown.
/// </summary>
internal class TemplateSelectionLoadedMessage
{
}
