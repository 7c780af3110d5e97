using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace lanbenia.pnds.viewmodel.application.startup.guided;

/// <summary>
/// Possible kinds of a node in the template structure tree.
/// </summary>
public enum TemplateStructureNodeKind
{
    /// <summary>The system root.</summary>
    System,

    /// <summary>A group of modules.</summary>
    ModuleGroup,

    /// <summary>A module of the template.</summary>
    Module,

    /// <summary>A logical group of control properties of a module.</summary>
    ControlGroup,

    /// <summary>A control property that defines a description (a parameter) of a module.</summary>
    Parameter
}

/// <summary>
/// View-model node of the deterministic template structure preview.
/// </summary>
public partial class TemplateStructureNode : ObservableObject
{
    /// <summary>Gets or sets the node kind.</summary>
    public TemplateStructureNodeKind Kind { get; set; }

    /// <summary>Gets or sets the (inline) display text of the node.</summary>
    [ObservableProperty]
    private string _name = string.Empty;

    /// <summary>Gets or sets the child nodes.</summary>
    public List<TemplateStructureNode> Children { get; set; } = new();
}
