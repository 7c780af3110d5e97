using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.wpfbase.messages.galasoft;

namespace lanbenia.pnds.viewmodel.parameters.complex.nanoj;

/// <summary>
/// Control of a NanoJ program entry in the project tree. Selecting it hands its NanoJ module entry to
/// the NanoJ variables panel (UCNanoJVariablesControlsViewModel), which shows that entry's settings.
/// It shows the variable groups of the entry's selected settings and rebuilds them when the panel
/// applies new settings for this entry; a click on one of the variables activates its project.
/// </summary>
public partial class PrototypeNanoJControlViewModel : UCBaseViewModel, IRecipient<ApplyNanoJSettingsMessage>, IRecipient<NotificationMessage>
{
    public PrototypeNanoJControlViewModel(NanoJComplexParameterModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) : base(moduleEntry, parentViewModel)
    {
        NanoJModuleEntry = moduleEntry;
        LoadNanoJGroupsControls();
    }

    public NanoJComplexParameterModuleEntry NanoJModuleEntry { get; }

    /// <summary>
    /// One group control for each variable group of the entry's selected settings.
    /// </summary>
    public ObservableCollection<UCNanoJGroupsControlsViewModel> NanoJGroupsControls { get; } = [];

    public void Receive(ApplyNanoJSettingsMessage message)
    {
        if (message.ModuleEntry == NanoJModuleEntry)
            LoadNanoJGroupsControls();
    }

    /// <summary>
    /// A variable control (UCNanoJBaseViewModel) was clicked; only the controls of the module shown
    /// have clickable variables.
    /// </summary>
    public void Receive(NotificationMessage message)
    {
        if (message.Notification == "ActivateProjectMessageAction" && NanoJModuleEntry.Path.Contains(project.CurrentModule))
            ActivateProject();
    }

    private void LoadNanoJGroupsControls()
    {
        NanoJGroupsControls.Clear();
        var settings = NanoJModuleEntry.AllNanoJSettings?.ElementAtOrDefault(NanoJModuleEntry.SelectedSettingsID);
        foreach (var group in settings?.ApplicationGlobals ?? [])
            NanoJGroupsControls.Add(new UCNanoJGroupsControlsViewModel(group));
    }

    /// <summary>
    /// The main window makes this entry the current NanoJ entry and shows the NanoJ editor with its program.
    /// </summary>
    [RelayCommand]
    private void ActivateProject() => WeakReferenceMessenger.Default.Send(new LoadProjectInNanoJEditorMessage(NanoJModuleEntry));

    /// <summary>
    /// The entry becomes the current NanoJ entry first, so the variables panel loads this entry when
    /// the properties area is told to show this control.
    /// </summary>
    [RelayCommand]
    private void ControlProperties()
    {
        Properties = ModuleEntry.Properties;
        WeakReferenceMessenger.Default.Send(new OpenNanoJPropertiesMessage(NanoJModuleEntry));
        WeakReferenceMessenger.Default.Send(new ChangePropertiesMessage(this, true));
    }
}
