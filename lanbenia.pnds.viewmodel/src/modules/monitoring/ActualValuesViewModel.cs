/*
 * Shows the monitoring modules of the project's current system as a collection of per-module view
 * models, and reports the errors and warnings gathered from those modules. It listens to the
 * project service, and when the service's current system changes it moves its subscription from
 * the old system to the new one. Changes raised by the system itself then refresh either the
 * module list or the error and warning flags. Weak-messenger notifications switch a modal
 * overlay's z-index and ask for the list to be rebuilt. The add and import commands put a module
 * into the current system and mark the project as changed.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages;
using lanbenia.wpfbase.messages.galasoft;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace lanbenia.pnds.viewmodel.modules.monitoring;

public class ActualValuesViewModel : BaseErrorWarningReporterViewModel
{
    #region Fields

    /// <summary>
    /// The same instance is reused for every read of Modules, which detaches, clears and refills
    /// it, so bindings keep holding one collection.
    /// </summary>
    private readonly ObservableCollection<ActualModulesViewModel> currentModulesViewModels = [];

    /// <summary>
    /// The project service
    /// </summary>
    private readonly IProjectService projectService;

    /// <summary>
    /// Kept apart from projectService.CurrentSystem so the handler can still unsubscribe from the
    /// old system after the service has already switched to a new one.
    /// </summary>
    private lanbenia.pnds.service.tree.PnDSystem? currentSystem = null;

    private bool _modalDialogActive = false;

    #endregion Fields

    #region Constructors

    public ActualValuesViewModel()
    {
        this.projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();

        projectService.PropertyChanged += OnProjectServicePropertyChanged;

        this.currentSystem = projectService.CurrentSystem;

        if (this.currentSystem != null)
        {
            this.currentSystem.PropertyChanged += OnCurrentSystemPropertyChange;
        }

        // Every plain NotificationMessage reaches this handler, but only the refresh notification
        // text has any effect there.
        WeakReferenceMessenger.Default.Register<NotificationMessage>(this, (recipient, message) =>
        {
            RefreshMonitoringPanelMessage(message);
        }
        );

        WeakReferenceMessenger.Default.Register<NotificationMessage<bool>>(this, (recipient, message) =>
        {
            // Only this notification text drives the overlay; other bool notifications received
            // here are ignored.
            if (message.Notification == "ModalDialogActive")
            {
                ModalDialogActive = message.Content;
            }
        }
        );
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets the RelayCommand for initiate the Window closing.
    /// </summary>
    public RelayCommand WindowClosedCommand => new RelayCommand(OnWindowClosed);

    /// <summary>
    /// Each read of the property builds a new command instance.
    /// </summary>
    public RelayCommand AddMonitoringModuleCommand => new RelayCommand(OnAddMonitoringModule);

    public RelayCommand IportMonitoringModuleCommand => new RelayCommand(OnIportMonitoringModule);

    public bool ModalDialogActive
    {
        get => _modalDialogActive;
        set
        {
            _modalDialogActive = value;

            // True puts the modal background at z-index 100, above the content; false sends it to
            // -1, behind the content.
            if (_modalDialogActive)
            {
                ModalBackgroundZIndex = 100;
            }
            else
            {
                ModalBackgroundZIndex = -1;
            }

            OnPropertyChanged(nameof(ModalDialogActive));
        }
    }
    public int ModalBackgroundZIndex
    {
        get => _modalBackgroundZIndex;
        private set
        {
            _modalBackgroundZIndex = value; OnPropertyChanged(nameof(ModalBackgroundZIndex));
        }
    }
    private int _modalBackgroundZIndex = -1;

    /// <summary>
    /// Tells other listeners that the monitoring tab is no longer a separate window and is checked,
    /// sending the two messages in that order.
    /// </summary>
    public override void HandleWindowClosing()
    {
        WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(false, "TabMonitoringIsSeparateWindow"));

        WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "TabMonitoringIsChecked"));
    }

    #endregion Properties

    #region Methods

    private void OnWindowClosed()
    {
        WindowStateMessage msg = new WindowStateMessage()
        {
            State = WindowStateInformation.Closed,
            WindowType = this.GetType()
        };
        WeakReferenceMessenger.Default.Send<WindowStateMessage>(msg);
    }

    private void OnAddMonitoringModule()
    {
        // With no current system the command does nothing, and HasChanged is left as it was.
        if (projectService.CurrentSystem == null)
            return;

        this.projectService.HasChanged = true;

        PnDSystem sys = projectService.CurrentSystem;

        PnDMonitoringModule entry = new PnDMonitoringModule();
        entry.Name = "New monitor";

        sys.AddMonitoringModule(entry);
    }

    public bool CanAddMonitoringModule
    {
        get
        {
            bool result = projectService?.CurrentSystem != null;
            return result;
        }
    }

    private void OnIportMonitoringModule()
    {
        if (projectService.CurrentSystem == null)
            return;

        // The dialog opens in the application startup folder, or in its ActualValuesModules
        // subfolder when that folder exists.
        string? startupPath = System.Windows.Forms.Application.StartupPath;
        string fileName = startupPath + @"";

        if (Directory.Exists(startupPath + @"\ActualValuesModules"))
            fileName += @"\ActualValuesModules";

        using System.Windows.Forms.OpenFileDialog openFileDialog1 = new()
        {
            InitialDirectory = fileName,
            Filter="Actual values modules|*.avm"
        };
        if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            // The module is loaded from the chosen file; its IDs are then regenerated before it
            // joins the system.
            PnDMonitoringModule newModule = projectService.OpenMonitoringModuleFromFile(openFileDialog1.FileName);

            //Remove duplicated IDs
            newModule.ChangeAllIDs();

            projectService.CurrentSystem.AddMonitoringModule(newModule);

            // The imported module's data entries are checked against the current system's device
            // dictionary only after the module has been added.
            newModule.DataEntriesToODCheck(projectService.CurrentSystem.SystemDevice.DeviceDictionary);
            projectService.HasChanged = true;
        }
    }

    public bool CanIportMonitoringModule
    {
        get
        {
            bool result = projectService?.CurrentSystem != null;
            return result;
        }
    }

    /// <summary>
    /// Reading this property has side effects: each get detaches every old view model, builds one
    /// new view model per monitoring module, and selects the first one if none is selected. Reading
    /// it twice therefore produces two sets of fresh instances.
    /// </summary>
    public ObservableCollection<ActualModulesViewModel> Modules
    {
        get
        {
            currentModulesViewModels.ToList().ForEach(x => x.Detach());

            currentModulesViewModels.Clear();

            PnDSystem? system = projectService.CurrentSystem;

            if (system == null)
                return currentModulesViewModels;

            system.MonitoringModules.ToList().ForEach(x =>
            {
                currentModulesViewModels.Add(new ActualModulesViewModel(x));
            }
            );

            // The count check keeps the index-0 access below from running on an empty list.
            if (projectService.CurrentSystem?.MonitoringModules.Count > 0)
            {
                bool sel = false;

                currentModulesViewModels.ToList().ForEach(x => sel = sel || x.IsSelected);

                // For example, with three modules and none selected, the first view model becomes
                // selected.
                if (!currentModulesViewModels.Any(cvm => cvm.IsSelected))
                    currentModulesViewModels[0].IsSelected = true;
            }

            return currentModulesViewModels;
        }
    }
    #endregion Methods
    #region Error List Handling

    /// <summary>
    /// True when any module of the subscribed system reports errors; false when there is no system.
    /// </summary>
    public override bool HasErrors
    {
        get
        {
            if (currentSystem != null)
                return currentSystem.MonitoringModules.Any(x => x.HasErrors);

            return false;
        }
    }

    public override bool HasWarnings
    {
        get
        {
            if (currentSystem != null)
                return currentSystem.MonitoringModules.Any(x => x.HasWarnings);

            return false;
        }
    }

    /// <summary>
    /// This method is called by the Project Service whenever the project Tree Changes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnProjectServicePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {

        // Other property names only re-announce the two Can flags below; only a CurrentSystem
        // change swaps the subscription and rebuilds Modules.
        if (e.PropertyName == "CurrentSystem")
        {
            if (this.currentSystem != null)
            {
                this.currentSystem.PropertyChanged -= OnCurrentSystemPropertyChange;
            }

            this.currentSystem = projectService.CurrentSystem;

            if (this.currentSystem != null)
            {
                projectService.CurrentSystem.PropertyChanged += OnCurrentSystemPropertyChange;
            }

            // The list is rebuilt even when the new system is null, in which case Modules returns
            // an empty collection.
            OnPropertyChanged("Modules");
        }

        OnPropertyChanged("CanAddMonitoringModule");
        OnPropertyChanged("CanIportMonitoringModule");
    }

    /// <summary>
    /// This method is called by points in the Tree whenever an item was changed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnCurrentSystemPropertyChange(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Translates system property names into this view model's own notifications, so tooltips
        // refresh together with their flags.
        if (e.PropertyName == nameof(PnDSystem.MonitoringModules))
        {
            OnPropertyChanged(nameof(Modules));
        }
        else if (e.PropertyName == "HasErrors")
        {
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(ErrorToolTipMessage));
        }
        else if (e.PropertyName == "HasWarnings")
        {
            OnPropertyChanged(nameof(HasWarnings));
            OnPropertyChanged(nameof(WarningToolTipMessage));
        }
    }

    private void RefreshMonitoringPanelMessage(NotificationMessage notificationMessage)
    {
        if (notificationMessage.Notification == "RefreshActualValuesListMessage")
        {
            OnPropertyChanged(nameof(Modules));
        }
    }

    /// <summary>
    /// A HashSet merges the modules' errors so that each type appears only once; for example,
    /// modules reporting {A, B} and {B} give {A, B}. With no system the result is an empty list.
    /// </summary>
    protected override System.Collections.Generic.IEnumerable<lanbenia.pnds.model.enums.PnDErrorType> GetProjectTreeErrors()
    {
        if (currentSystem != null)
        {
            HashSet<model.enums.PnDErrorType> errors = new HashSet<model.enums.PnDErrorType>();
            foreach (PnDMonitoringModule module in currentSystem.MonitoringModules)
            {
                errors.UnionWith(module.CollectTreeErrors());
            }
            List<model.enums.PnDErrorType> result = errors.ToList();
            return result;
        }
        else
            return new List<model.enums.PnDErrorType>();
    }

    /// <summary>
    /// Works the same way as the error collection: warning types are merged without duplicates, and
    /// an empty list is returned when there is no system.
    /// </summary>
    protected override System.Collections.Generic.IEnumerable<lanbenia.pnds.model.enums.PnDWarningType> GetProjectTreeWarnings()
    {
        if (currentSystem != null)
        {
            HashSet<model.enums.PnDWarningType> warnings = new HashSet<model.enums.PnDWarningType>();
            foreach (PnDMonitoringModule module in currentSystem.MonitoringModules)
            {
                warnings.UnionWith(module.CollectTreeWarnings());
            }
            List<model.enums.PnDWarningType> result = warnings.ToList();
            return result;
        }
        else
            return new List<model.enums.PnDWarningType>();
    }

    #endregion Error List Handling
}
