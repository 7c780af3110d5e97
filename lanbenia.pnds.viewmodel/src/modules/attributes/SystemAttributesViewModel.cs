/*
 * Shows the current system's attribute list in a tab. It reads the system and its attributes from
 * the project service at construction. A matching messenger notification replaces the list, and
 * the end of a cell edit marks the project as changed. The tab is enabled outside commissioning
 * mode. Detach removes the handler it attached to the UI control service.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.service.ui;
using lanbenia.wpfbase.messages.galasoft;
using lanbenia.wpfbase.ioc;
using CommunityToolkit.Mvvm.Messaging;

namespace lanbenia.pnds.viewmodel.modules.attributes;

public class SystemAttributesViewModel : BaseDetachableViewModel
{
    private List<PnDKeyValuePair> attributes;

    private IProjectService projectService;
    private PnDSystem system;
    private bool isTabEnabled;

    /// <summary>
    /// ProjectService must be assigned before System is read. CurrentSystem must be non-null here,
    /// because its Attributes are read immediately.
    /// </summary>
    public SystemAttributesViewModel(IProjectService projectService, UIControlService uiControlService)
    {
        ProjectService = projectService;
        System = this.ProjectService.CurrentSystem;
        Attributes = System.Attributes;

        // This handler receives every NotificationMessage of PnDSystem on the default messenger;
        // filtering happens in GetSystemMessage.
        WeakReferenceMessenger.Default.Register<NotificationMessage<PnDSystem>>(this,
            (recipient, message) => { GetSystemMessage(message); });

        UIControlService = uiControlService;
        // The UI control service keeps a reference to this view model until Detach removes the
        // handler.
        UIControlService.PropertyChanged += SetEnableDisableControlsState;
        // Sets the initial state, because the handler only reacts to later changes.
        IsTabEnabled = !UIControlService.IsCommisioningMode;
    }

    /// <summary>
    /// Removes the event handler before the base detach logic runs.
    /// </summary>
    public override void Detach()
    {
        UIControlService.PropertyChanged -= SetEnableDisableControlsState;
        base.Detach();
    }

    public bool IsTabEnabled
    {
        get => isTabEnabled;
        set
        {
            isTabEnabled = value;
            OnPropertyChanged();
        }
    }

    public PnDSystem System
    {
        get => system;
        set
        {
            system = value;
            OnPropertyChanged();
        }
    }

    public List<PnDKeyValuePair> Attributes
    {
        get => attributes;
        set
        {
            attributes = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Each read of this property creates a new command, but they all call the same method.
    /// </summary>
    public ICommand OnCellEditEnding => new RelayCommand(CellEditEnding);
    public UIControlService UIControlService { get; set; }

    private IProjectService ProjectService
    {
        get => projectService;
        set
        {
            projectService = value;
            OnPropertyChanged();
        }
    }

    public void GetSystemMessage(NotificationMessage<PnDSystem> notificationMessage)
    {
        // Exact, case-sensitive match; other notifications are ignored.
        if (notificationMessage.Notification == "AccessCurentSystemMessage")
        {
            var currentSystem = notificationMessage.Content;
            // Null content keeps the previous list. Only Attributes is replaced; System keeps its
            // earlier value.
            if (currentSystem != null) Attributes = currentSystem.Attributes;
        }
    }

    private void CellEditEnding()
    {
        // Sets the flag on every edit end, without checking whether any value actually changed.
        ProjectService.HasChanged = true;
    }

    private void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e)
    {
        // Runs on any property change of the service, whatever e.PropertyName is.
        IsTabEnabled = !UIControlService.IsCommisioningMode;
    }
}
