/*
 * Keeps one system node per system of the open project in a bound list. BuildTree rebuilds the
 * whole list from the project service, while the SystemAdded and SystemRemoved events add or
 * remove single nodes matched by system ID. The add, import and paste commands only hand a system
 * to the project service and flag the project as changed; they never touch the node list
 * themselves. Messenger notifications clear the tree or recheck whether Paste can run.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using lanbenia.pnds.core;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.pnds.viewmodel.modules;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.messages.galasoft;
using lanbenia.wpfbase.utils;

namespace lanbenia.pnds.viewmodel.application.areas.navigation;

/// <summary>
/// The root of the project navigation tree: one system node per system of the open project,
/// rebuilt when a project is loaded and kept in step as systems are added (new, imported,
/// pasted or from the guided start-up) and removed.
/// </summary>
public partial class ProjectsTreeViewModel : ObservableRecipient, IRecipient<NotificationMessage>
{
    private readonly IProjectService _projectService;
    private readonly IClipboardService _clipboard;
    private readonly IDialogMessage _dialogMessage;

    public ProjectsTreeViewModel(IProjectService projectService, IClipboardService clipboard, IDialogMessage dialogMessage)
    {
        _projectService = projectService;
        _clipboard = clipboard;
        _dialogMessage = dialogMessage;
        // A project is loaded off the UI thread; the bound node lists change on it.
        _projectService.ProjectLoaded += () => WpfApplicationInvoker.Invoke(BuildTree);
        _projectService.SystemAdded += system => WpfApplicationInvoker.Invoke(() => OnSystemAdded(system));
        _projectService.SystemRemoved += system => WpfApplicationInvoker.Invoke(() => OnSystemRemoved(system));
        // Activating registers this recipient with the messenger, so Receive gets the clear-tree
        // and copy-system notifications.
        IsActive = true;
        // Builds at once for a project that is already open at construction; ProjectLoaded covers
        // projects loaded later.
        BuildTree();
    }

    public ObservableCollection<ObservableRecipient> ModuleTreeItems { get; } = [];

    [ObservableProperty] private bool _isExpanded = true;

    [ObservableProperty] private string _projectTreeItemName = string.Empty;

    private void BuildTree()
    {
        // Clearing first means a reload with no open project leaves an empty list and an empty
        // name.
        ClearTree();
        if (_projectService.Project is not { } project)
            return;

        ProjectTreeItemName = project.Name;
        foreach (var system in project.Systems)
        {
            ModuleTreeItems.Add(new ModuleSystemTreeViewModel(system, this));
        }
    }

    private void ClearTree()
    {
        // Detach is called on each node that supports it before the list drops it; for tree item
        // nodes this removes their handlers on the tree item and on their child list.
        foreach (var item in ModuleTreeItems.OfType<IDetachable>().ToList())
        {
            item.Detach();
        }

        ModuleTreeItems.Clear();
        ProjectTreeItemName = string.Empty;
    }

    private void OnSystemAdded(PnDSystem system)
    {
        // A system whose ID is already shown is ignored, so the same system never gets two nodes.
        if (ModuleTreeItems.OfType<ModuleSystemTreeViewModel>().Any(node => node.ModuleSystem.ID == system.ID))
            return;

        // The node for a newly added system starts selected, and it is expanded once it is in the
        // list.
        var node = new ModuleSystemTreeViewModel(system, this) { IsSelected = true };
        ModuleTreeItems.Add(node);
        node.IsExpanded = true;
    }

    private void OnSystemRemoved(PnDSystem system)
    {
        // ToList copies the matches first, because removing from the live collection while
        // enumerating it would throw; every node with that ID is removed.
        foreach (var node in ModuleTreeItems.OfType<ModuleSystemTreeViewModel>().Where(node => node.ModuleSystem.ID == system.ID).ToList())
        {
            ModuleTreeItems.Remove(node);
            node.Detach();
        }
    }

    public void Receive(NotificationMessage message)
    {
        switch (message.Notification)
        {
            case "ClearProjectTree":
                ClearTree();
                break;
            case "CopySystemMessage":
                // A copied system may now be on the clipboard, so CanPasteSystem is asked again to
                // enable or disable Paste.
                PasteSystemCommand.NotifyCanExecuteChanged();
                break;
        }
    }

    [RelayCommand]
    private void AddSystem()
    {
        _projectService.AddSystem(new PnDSystem { Name = Resources.ProjectsTreeViewModel_OnAddSystemCommand_New_System });
        _projectService.HasChanged = true;
    }

    [RelayCommand]
    private void ImportSystem()
    {
        var openFileDialog = new OpenFileDialog
        {
            Filter = Resources.ProjectsTreeViewModel_OnImportSystemCommand_Lanbenia_projects___nsys,
            InitialDirectory = AppConfig.Paths.ProjectFolder,
        };

        // ShowDialog returns true only on OK; on cancel or close nothing is imported.
        if (openFileDialog.ShowDialog() == true)
        {
            _projectService.OpenSystemFromFile(openFileDialog.FileName);
            _projectService.HasChanged = true;
        }
    }

    private bool CanPasteSystem() => _clipboard.IsAvailableTreeDataStructure<PnDSystem>();

    [RelayCommand(CanExecute = nameof(CanPasteSystem))]
    private void PasteSystem()
    {
        // Nothing changes when the clipboard yields no PnDSystem.
        if (_clipboard.PasteTreeDataStructure<PnDSystem>() is PnDSystem system)
        {
            _projectService.AddSystem(system);
            _projectService.HasChanged = true;
        }
    }

    /// <summary>
    /// Adds systems to the open project through the guided start-up, which scans the buses
    /// itself: connected systems are disconnected first.
    /// </summary>
    [RelayCommand]
    private void AddSystemAssisted()
    {
        if (_projectService.IsAnySystemConnected())
        {
            _dialogMessage.ShowWarning(Resources.ProjectsTreeViewModel_AddSystemAssisted_DisconnectMessage,
                Resources.ProjectsTreeViewModel_AddSystemAssisted_DisconnectTitle);
            return;
        }

        // FromProjectTree tells the guided start-up that its systems go into the open project.
        WeakReferenceMessenger.Default.Send(new OpenGuidedStartupWindowMessage { IsOpened = true, FromProjectTree = true });
    }
}
