using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.service.settings;

namespace lanbenia.pnds.viewmodel.application.settings.visual;

/// <summary>
/// One menu of the settings tree, shown in a flat list indented by its depth; a menu is shown
/// while every menu above it is expanded.
/// </summary>
public partial class SettingsTreeNodeItem : ObservableObject
{
    public SettingsTreeNodeItem(SettingsMenu node, uint depth)
    {
        Node = node;
        Depth = depth;
    }

    public SettingsMenu Node { get; }

    public uint Depth { get; }

    public string Name => Node.Name;

    public bool HasChildren => Node.Children.Count > 0;

    [ObservableProperty] private bool _isExpanded = true;

    [ObservableProperty] private bool _isVisible = true;

    /// <summary>
    /// The editable items of this menu's options, one per option.
    /// </summary>
    public List<MenuOptionItem> GenerateMenuItems()
    {
        return Node.Options.Select(option => new MenuOptionItem(option)).ToList();
    }
}
