using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.wpfbase.dialogs;

namespace lanbenia.pnds.viewmodel.application.usermanagement;

/// <summary>
/// The user level configuration dialog of the open project: for each system, module group and
/// module, the lowest user role that sees it and the one that edits it. Applied on OK.
/// </summary>
public partial class UserLevelConfigurationViewModel : ObservableObject, IDialogRequestClose
{
    private readonly IProjectService _projectService;

    public UserLevelConfigurationViewModel(IProjectService projectService)
    {
        _projectService = projectService;
        Items = projectService.Project?.Systems
            .SelectMany(system => new ItemViewModel[] { system }.Concat(system.GetAllItemsWithoutDataEntries().Where(item => item is PnDModulesGroup or PnDModule)))
            .Select(item => new UserLevelItem(item))
            .ToList() ?? [];
    }

    public event EventHandler<DialogCloseRequestEventArgs>? CloseRequested;

    public IReadOnlyList<UserRoles> Roles { get; } = Enum.GetValues<UserRoles>();

    /// <summary>
    /// Read from the project when the dialog is made (one dialog each time it is opened).
    /// </summary>
    public List<UserLevelItem> Items { get; }

    [RelayCommand]
    private void Ok()
    {
        foreach (var item in Items.Where(item => item.IsChanged))
        {
            item.Apply();
            _projectService.HasChanged = true;
        }

        CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(true));
    }

    [RelayCommand]
    private void Cancel() => CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(false));
}

/// <summary>
/// One project item with the roles chosen for it in the dialog.
/// </summary>
public partial class UserLevelItem(ItemViewModel item) : ObservableObject
{
    public string Name => item.Name;

    [ObservableProperty] private UserRoles _accessibility = item.Accessibility;

    [ObservableProperty] private UserRoles _editability = item.Editability;

    public bool IsChanged => Accessibility != item.Accessibility || Editability != item.Editability;

    public void Apply()
    {
        item.Accessibility = Accessibility;
        item.Editability = Editability;
    }
}
