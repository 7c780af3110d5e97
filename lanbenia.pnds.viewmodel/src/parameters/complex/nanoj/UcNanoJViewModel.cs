using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;

using lanbenia.pnds.service.modules.nanoj.objects;
using lanbenia.pnds.service.project;
using lanbenia.wpfbase.dialogs;

namespace lanbenia.pnds.viewmodel.parameters.complex.nanoj;

/// <summary>
/// NanoJ console of the project's current NanoJ module entry: the settings name box renames the
/// entry's selected settings when it loses focus (UCNanoJConsole.TextBox_LostFocus).
/// </summary>
public class UcNanoJViewModel : ObservableObject
{
    private readonly IProjectService _projectService;
    private readonly IDialogMessage _dialogMessageService;
    private string _editConfigurationSettingsName;

    public UcNanoJViewModel(IProjectService projectService, IDialogMessage dialogMessageService)
    {
        _projectService = projectService;
        _dialogMessageService = dialogMessageService;
    }

    /// <summary>
    /// The name typed into the settings name box; until something is typed, the selected settings'
    /// own name.
    /// </summary>
    public string EditConfigurationSettingsName
    {
        get => _editConfigurationSettingsName ?? SelectedSettings?.Name ?? string.Empty;
        set => SetProperty(ref _editConfigurationSettingsName, value);
    }

    private NanoJApplicationConfiguration SelectedSettings =>
        _projectService.CurrentNanoJModuleEntry?.AllNanoJSettings?.ElementAtOrDefault(_projectService.CurrentNanoJModuleEntry.SelectedSettingsID);

    /// <summary>
    /// Drops what was typed, so the box shows the name of the current entry's selected settings.
    /// </summary>
    public void Refresh()
    {
        _editConfigurationSettingsName = null;
        OnPropertyChanged(nameof(EditConfigurationSettingsName));
    }

    /// <summary>
    /// Gives the selected settings the edited name, unless other settings of the entry hold it.
    /// </summary>
    public void OnSettingsNameRenameApplyCommand()
    {
        var moduleEntry = _projectService.CurrentNanoJModuleEntry;
        var settings = SelectedSettings;
        if (settings == null || settings.Name == EditConfigurationSettingsName) return;

        if (moduleEntry.AllNanoJSettings.Any(other => other != settings && other.Name == EditConfigurationSettingsName))
        {
            _dialogMessageService.ShowWarning(Properties.Resources.UCNanoJViewModel_OnSettingsNameRenameApplyCommand_There_is_settings_with_such_name_, Properties.Resources.UCNanoJViewModel_NewAppConfigurationItem_Rename_settings_);
            return;
        }

        settings.Name = EditConfigurationSettingsName;
        moduleEntry.IsModified = true;
    }
}
