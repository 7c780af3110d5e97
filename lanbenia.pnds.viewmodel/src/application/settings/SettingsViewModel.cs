/*
 * Builds a settings editor over the service's menu tree. The tree is flattened into a pre-order
 * list, and expansion is shown by toggling each node's IsVisible. Picking a node writes the old
 * page's edits back into its SettingsOption objects and then builds option items for the new node.
 * ApplySettings parses every option's string value into a typed object by key and hands the
 * dictionary to the service. Registered messages update matching items on the page that is
 * showing.
 */
using System.Collections.Generic;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using lanbenia.pnds.core;
using lanbenia.pnds.service.settings;
using lanbenia.pnds.viewmodel.application.settings;
using lanbenia.pnds.viewmodel.application.settings.visual;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.messages;
using lanbenia.pnds.viewmodel.messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace lanbenia.pnds.viewmodel.application.settings;

/// <summary>
/// Viewmodel for application settings services.
/// </summary>
public partial class SettingsViewModel : ObservableRecipient, IRecipient<SettingsOptionChangedMessage<bool>>, IRecipient<SettingsOptionChangedMessage<int>>, IRecipient<SettingsOptionChangedMessage<double>>, IRecipient<SettingsOptionChangedMessage<string>>
{
    private readonly SettingsService _settingsService;
    private readonly IDialogMessage _dialogMessageService;

    /// <summary>
    /// Flat, depth-first list of every generated node; nesting is expressed by each node's depth
    /// and IsVisible, not by child collections.
    /// </summary>
    [ObservableProperty]
    public partial List<SettingsTreeNodeItem> SettingsMenuTreeItems { get; set; } = [];

    /// <summary>
    /// Get or sets selected node.
    /// </summary>
    [ObservableProperty]
    public partial SettingsTreeNodeItem? SelectedSettingsMenuTreeItem { get; set; }

    /// <summary>
    /// Get or sets list of available options from menu node.
    /// </summary>
    [ObservableProperty]
    public partial List<MenuOptionItem> MenuOptionItems { get; set; } = [];

    /// <summary>
    /// Get or sets selected menu option item.
    /// </summary>
    [ObservableProperty]
    public partial MenuOptionItem SelectedMenuOptionItem { get; set; }

    /// <summary>
    /// Initializes new class instance of <see cref="SettingsViewModel"/> class.
    /// </summary>
    /// <param name="settingsService">Instance of settings service.</param>
    /// <param name="dialogMessage">Instance of dialog message service.</param>
    public SettingsViewModel(SettingsService settingsService, IDialogMessage dialogMessage)
    {
        // Activating the recipient registers the four IRecipient handlers with the messenger, so
        // option-change messages are received from construction on.
        IsActive = true;

        _settingsService = settingsService;
        _dialogMessageService = dialogMessage;

        SettingsMenuTreeItems = GenerateTreeItems(_settingsService.RootMenu, 0);
        // Setting this runs OnSelectedSettingsMenuTreeItemChanging, which fills MenuOptionItems
        // for the root node.
        SelectedSettingsMenuTreeItem = SettingsMenuTreeItems.FirstOrDefault();
    }

    /// <summary>
    /// Copies edited values from the page's option items into the given node's options; an item
    /// with a validation error is skipped, so its option keeps its previous string.
    /// </summary>
    private void UpdateOptionValues(SettingsTreeNodeItem menuNodeItem)
    {
        foreach (MenuOptionItem item in MenuOptionItems)
        {
            if (!item.HasValidationError) // if hasvalidationerror -> non valid value
            {
                foreach (SettingsOption option in menuNodeItem.Node.Options)
                {
                    if (item.Option is not null && item.Option == option)
                    {
                        option.Value = item.SelectedValue;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Write-back is attempted for every node, but MenuOptionItems only holds the showing page's
    /// items, so only that page's options can match.
    /// </summary>
    [RelayCommand]
    private void ApplySettings()
    {
        foreach (SettingsTreeNodeItem settingsTreeItem in SettingsMenuTreeItems)
        {
            UpdateOptionValues(settingsTreeItem); // save changed values...
        }

        Dictionary<string, object> typeMappings = [];

        foreach (SettingsTreeNodeItem settingsTreeItem in SettingsMenuTreeItems)
        {
            foreach (SettingsOption option in settingsTreeItem.Node.Options)
            {
                object value;
                switch (option.Type)
                {
                    // int.Parse uses the current culture, while Double parses with the invariant
                    // culture to match the invariant string written by the double receiver; a
                    // malformed value throws and stops the whole apply.
                    case SettingsOptionType.Int:
                        value = int.Parse(option.Value);
                        break;
                    case SettingsOptionType.Double:
                        value = double.Parse(option.Value, CultureInfo.InvariantCulture);
                        break;
                    case SettingsOptionType.Checkbox:
                        value = bool.Parse(option.Value);
                        break;
                    default:
                        value = option.Value;
                        break;
                }

                // Add throws if two options share a key, so keys must be unique across the whole
                // tree.
                typeMappings.Add(option.Key, value);
            }
        }

        _settingsService.UpdateSettings(typeMappings);
    }

    [RelayCommand]
    private void RestoreDefaultSettings()
    {
        // A declined confirmation leaves both the page and the stored values unchanged.
        if (!_dialogMessageService.ShowQuestion(Resources.Settings_restore_defaults_message, Resources.Settings_restore_factory_defaults))
        {
            return;
        }

        // update view model bindings
        foreach (MenuOptionItem item in MenuOptionItems)
        {
            // Resets the visible page's items first, because ApplySettings later copies these item
            // values back over the options.
            item.SelectedValue = item.DefaultValue;
        }

        // update settings bindings
        foreach (SettingsTreeNodeItem settingsTreeItem in SettingsMenuTreeItems)
        {
            foreach (SettingsOption option in settingsTreeItem.Node.Options)
            {
                // ignore SettingsOptionType Path
                if (option.Type != SettingsOptionType.Path)
                {
                    // Default is an object, and formatting it with the invariant culture gives the
                    // stored string form; for example, a bool default becomes "True", which
                    // bool.Parse accepts.
                    option.Value = Convert.ToString(option.Default, CultureInfo.InvariantCulture) ?? string.Empty;
                }
            }
        }

        // Pushes the restored defaults through the same parse-and-update path used for a normal
        // apply.
        ApplySettings();
    }

    /// <summary>
    /// Generates visible tree menu nodes from menu settings options.
    /// </summary>
    /// <param name="menu">Instance of settings menu option class.</param>
    /// <param name="depth">Item nested depth.</param>
    /// <returns><see cref="List{SettingsTreeNodeItem}"/> class instance value.</returns>
    private static List<SettingsTreeNodeItem> GenerateTreeItems(SettingsMenu menu, uint depth)
    {
        // admin menus are only generated in admin mode...
        List<SettingsTreeNodeItem> items = [];

        // Example: a root with children A (admin) and B, outside admin mode, yields [root at depth
        // 0, B at depth 1, then B's descendants]; A and its whole subtree are skipped.
        SettingsTreeNodeItem node = new(menu, depth);
        items.Add(node);

        foreach (SettingsMenu child in menu.Children)
        {
            if (AppConfig.IsAdminMode || !child.IsAdmin)
            {
                items.AddRange(GenerateTreeItems(child, depth + 1));
            }
        }

        return items;
    }

    [RelayCommand]
    private void ChangeNodeExpantion(SettingsTreeNodeItem item)
    {
        // Toggles only this node; its descendants are then shown or hidden to match.
        item.IsExpanded = !item.IsExpanded;

        ChangeItemsVisibility(item);
    }

    [RelayCommand]
    private void SelectPath(MenuOptionItem currentItem)
    {
        SelectedMenuOptionItem = currentItem;
        // The chosen item is kept in SelectedMenuOptionItem so that the dialog's result is written
        // to that item.
        OpenFolderDialog openFolderDialog = new()
        {
            Multiselect = false,
            Title = Resources.Dialog_Select_folder
        };

        // ShowDialog returns a nullable bool, so a cancelled or closed dialog leaves the stored
        // path unchanged.
        if (openFolderDialog.ShowDialog() == true)
        {
            SelectedMenuOptionItem.SelectedValue = openFolderDialog.FolderName;
        }
    }

    private void ChangeItemsVisibility(SettingsTreeNodeItem parentItem)
    {
        foreach (SettingsMenu child in parentItem.Node.Children)
        {
            // Children that were filtered out as admin-only have no tree item and are skipped.
            SettingsTreeNodeItem? item = SettingsMenuTreeItems.FirstOrDefault(x => x.Node == child);
            if (item is null)
            {
                continue;
            }

            // A node is shown only when its parent is both expanded and visible, so collapsing a
            // node hides every level below it, while deeper nodes keep their own IsExpanded flag.
            item.IsVisible = parentItem.IsExpanded && parentItem.IsVisible;

            ChangeItemsVisibility(item);
        }
    }

    [RelayCommand]
    public void WindowClosed()
    {
        // Broadcasts on the default messenger that this window type has closed.
        WeakReferenceMessenger.Default.Send(new WindowStateMessage { State = WindowStateInformation.Closed, WindowType = GetType() });
    }

    #region Message receivers

    public void Receive(SettingsOptionChangedMessage<bool> message)
    {
        // Lookup covers only the showing page's items, so a message for an option on another page
        // is ignored.
        MenuOptionItem? item = MenuOptionItems.FirstOrDefault(x => x.Option.Key == message.Key);
        if (item is not null && item.Type == SettingsOptionType.Checkbox) // only change bool value...
        {
            // bool.ToString gives "True" or "False", which bool.Parse in ApplySettings accepts.
            item.SelectedValue = message.Value.ToString() ?? string.Empty;
        }
    }

    public void Receive(SettingsOptionChangedMessage<int> message)
    {
        MenuOptionItem? item = MenuOptionItems.FirstOrDefault(x => x.Option.Key == message.Key);
        if (item is not null && item.Type == SettingsOptionType.Int) // only change int value...
        {
            item.SelectedValue = message.Value.ToString() ?? string.Empty;
        }
    }

    public void Receive(SettingsOptionChangedMessage<double> message)
    {
        MenuOptionItem? item = MenuOptionItems.FirstOrDefault(x => x.Option.Key == message.Key);
        if (item is not null && item.Type == SettingsOptionType.Double) // only change double value...
        {
            // Invariant formatting keeps the decimal separator a dot, matching the invariant parse
            // in ApplySettings.
            item.SelectedValue = message.Value.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }

    public void Receive(SettingsOptionChangedMessage<string> message)
    {
        MenuOptionItem? item = MenuOptionItems.FirstOrDefault(x => x.Option.Key == message.Key);
        // Unlike the typed receivers, a string message updates the item whatever its option type.
        if (item is not null) // add or change any type...
        {
            item.SelectedValue = message.Value.ToString() ?? string.Empty;
        }
    }

    #endregion

    #region Partial methods

    /// <summary>
    /// The toolkit calls this before the new selection is stored, so oldValue is still the page
    /// being left and its edits are saved before MenuOptionItems is replaced.
    /// </summary>
    partial void OnSelectedSettingsMenuTreeItemChanging(SettingsTreeNodeItem? oldValue, SettingsTreeNodeItem? newValue)
    {
        UpdateOptionValues(oldValue);

        if (newValue is null)
        {
            // With no node selected the option list is emptied, so no option items remain bound.
            MenuOptionItems = [];
            return;
        }
        MenuOptionItems = newValue.GenerateMenuItems();
    }

    #endregion
}
