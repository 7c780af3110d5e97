using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.ui;
using lanbenia.pnds.service.usermanagement;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;

namespace lanbenia.pnds.viewmodel.application.areas.navigation;

/// <summary>
/// A node of the project navigation tree (system, module group, module, properties group) over
/// the project tree item it shows: its child nodes, its selection, its properties and the errors
/// and warnings of its subtree.
/// </summary>
public abstract partial class ProjectTreeItemBaseViewModel : BasePropertiesParameter
{
    protected ProjectTreeItemBaseViewModel(PnDProjectDataStructure projectDataStructure, ObservableRecipient parentViewModel)
    {
        PnDProjectDataStructure = projectDataStructure;
        ParentViewModel = parentViewModel;
        Properties = projectDataStructure.Properties;
        ProjectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
        CommService = IocHandler.Instance.ServiceProvider.GetRequiredService<ICommService>();
        UserLevelService = IocHandler.Instance.ServiceProvider.GetRequiredService<IUserLevelService>();
        UIControlService = IocHandler.Instance.ServiceProvider.GetRequiredService<UIControlService>();
        ModelessDialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IModelessDialogService>();
        DialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogService>();
        ModuleTreeItems.CollectionChanged += ModuleTreeItemsCollectionChanged;
        PnDProjectDataStructure.PropertyChanged += OnTreeItemPropertyChanged;
    }

    /// <summary>
    /// The project tree item this node shows.
    /// </summary>
    public PnDProjectDataStructure PnDProjectDataStructure { get; }

    /// <summary>
    /// The node above this one (the projects tree for a system).
    /// </summary>
    public ObservableRecipient ParentViewModel { get; }

    /// <summary>
    /// The child nodes; a properties group holds the module entry nodes.
    /// </summary>
    public ObservableCollection<ObservableRecipient> ModuleTreeItems
    {
        get => _moduleTreeItems;
        set
        {
            _moduleTreeItems.CollectionChanged -= ModuleTreeItemsCollectionChanged;
            _moduleTreeItems = value;
            _moduleTreeItems.CollectionChanged += ModuleTreeItemsCollectionChanged;
            OnPropertyChanged();
        }
    }

    private ObservableCollection<ObservableRecipient> _moduleTreeItems = [];

    [ObservableProperty] private string _projectTreeItemName = string.Empty;

    /// <summary>
    /// Selecting a node is announced to the other nodes, which answer it (context menus).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedRecipients]
    private bool _isSelected;

    /// <summary>
    /// A selected node makes its module group or module, and its system, the project's current
    /// ones, which the property pages and the main window's device commands act on; the attribute
    /// pages, the main window and the module's control groups are told, and a module's controls
    /// tab is brought to the front.
    /// </summary>
    partial void OnIsSelectedChanged(bool value)
    {
        if (!value)
            return;
        if (PnDProjectDataStructure is PnDModulesGroup group)
            ProjectService.CurrentModuleGroup = group;
        if (PnDProjectDataStructure switch { PnDSystem s => s, PnDModulesGroup g => g.GetPnDSystem(), PnDModule m => m.GetPnDSystem(), PnDPropertiesGroup p => p.GetPnDSystem(), _ => null } is { } system)
        {
            ProjectService.CurrentSystem = system;
            WeakReferenceMessenger.Default.Send(new NotificationMessage<PnDSystem>(system, "AccessCurentSystemMessage"));
        }
        if (this is ModuleTreeViewModel moduleNode)
        {
            ProjectService.CurrentModule = moduleNode.Module;
            WeakReferenceMessenger.Default.Send(new NotificationMessage<PnDModule>(moduleNode.Module, "AccessCurentModuleMessage"));
            WeakReferenceMessenger.Default.Send(new NotificationMessage<ModuleTreeViewModel>(moduleNode, "AccessModuleTreeViewModel"));
            WeakReferenceMessenger.Default.Send(new NotificationMessage<PnDModule>(moduleNode.Module, "Refresh current module"));
            WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "TabControlsIsSelected"));
        }
    }

    protected IProjectService ProjectService { get; }

    protected ICommService CommService { get; }

    protected IUserLevelService UserLevelService { get; set; }

    protected UIControlService UIControlService { get; }

    protected IModelessDialogService ModelessDialogService { get; }

    protected IDialogService DialogService { get; }

    public override bool HasErrors => PnDProjectDataStructure.HasErrors;

    public override bool HasWarnings => PnDProjectDataStructure.HasWarnings;

    protected override IEnumerable<PnDErrorType> GetProjectTreeErrors() => PnDProjectDataStructure.CollectTreeErrors();

    protected override IEnumerable<PnDWarningType> GetProjectTreeWarnings() => PnDProjectDataStructure.CollectTreeWarnings();

    /// <summary>
    /// Runs for every change of <see cref="ModuleTreeItems"/>; a node that keeps its tree item's
    /// children in step with its child nodes overrides it.
    /// </summary>
    public virtual void ModuleTreeItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
    }

    private void OnTreeItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(ItemViewModel.HasErrors) or nameof(ItemViewModel.HasWarnings))
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName == nameof(ItemViewModel.HasErrors) ? nameof(ErrorToolTipMessage) : nameof(WarningToolTipMessage));
        }
        else if (e.PropertyName == nameof(ItemViewModel.Name))
        {
            ProjectTreeItemName = PnDProjectDataStructure.Name;
        }
    }

    public override void Detach()
    {
        ModuleTreeItems.CollectionChanged -= ModuleTreeItemsCollectionChanged;
        PnDProjectDataStructure.PropertyChanged -= OnTreeItemPropertyChanged;
        base.Detach();
    }
}
