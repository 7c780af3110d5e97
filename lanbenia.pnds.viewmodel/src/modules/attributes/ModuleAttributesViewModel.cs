/*
 * Shows the current module's attribute list for editing and enables the tab only when the UI
 * control service is not in commissioning mode. The constructor reads the module once from the
 * project service. After that, only a module notification received through the weak-reference
 * messenger replaces the list. Ending a cell edit marks the project as changed. The enabled state
 * is recomputed whenever the UI control service raises PropertyChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.service.ui;
using lanbenia.wpfbase.messages.galasoft;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace lanbenia.pnds.viewmodel.modules.attributes
{
    public class ModuleAttributesViewModel : ObservableRecipient
    {
        private bool isTabEnabled;

        public ModuleAttributesViewModel(IProjectService projectService, UIControlService uiControlService)
        {
            IsActive = true;
            ProjectService = projectService;
            // CurrentModule must be non-null here, because its Attributes are read without a null
            // check.
            Module = ProjectService.CurrentModule;
            Attributes = Module.Attributes;

            // The messenger keeps only a weak reference to this instance. The handler ignores the
            // recipient argument and passes the message on.
            WeakReferenceMessenger.Default.Register<NotificationMessage<PnDModule>>(this, (recipient, message) =>
            {
                GetModuleMessage(message);
            });


            UIControlService = uiControlService;
            UIControlService.PropertyChanged += SetEnableDisableControlsState;
            IsTabEnabled = !UIControlService.IsCommisioningMode;
        }

        public PnDModule Module { get => module; set { module = value; OnPropertyChanged(); } }
        public List<PnDKeyValuePair> Attributes { get => attributes; set { attributes = value; OnPropertyChanged(); } }
        public bool IsTabEnabled { get => isTabEnabled; set { isTabEnabled = value; OnPropertyChanged(); } }
        private UIControlService UIControlService { get; set; }
        private IProjectService ProjectService { get => projectService; set { projectService = value;OnPropertyChanged(); } }
        
        public ICommand OnCellEditEnding => new RelayCommand(CellEditEnding);

        private IProjectService projectService;
        private PnDModule module;
        private List<PnDKeyValuePair> attributes;

        /// <summary>
        /// Only the exact notification text with non-null content replaces Attributes. Module keeps
        /// the value read at construction, and all other notifications are ignored.
        /// </summary>
        public void GetModuleMessage(NotificationMessage<PnDModule> notificationMessage)
        {
            if (notificationMessage.Notification == "AccessCurentModuleMessage")
            {
                PnDModule module = notificationMessage.Content;

                if (module != null)
                {
                    Attributes = module.Attributes;
                }
            }
        }

        /// <summary>
        /// The edited value is not checked here. Any finished cell edit only flags the project as
        /// changed.
        /// </summary>
        private void CellEditEnding()
        {
            ProjectService.HasChanged = true;
        }

        /// <summary>
        /// Runs on every property change of the UI control service, whatever its name, and re-reads
        /// the commissioning flag.
        /// </summary>
        private void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e)
        {
            IsTabEnabled = !UIControlService.IsCommisioningMode;
        }
    }


}
