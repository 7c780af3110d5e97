/*
 * Shows the open project's attribute list and keeps it current when the project service reports a
 * new project. A tab-enabled flag tracks the inverse of the UI control service's commissioning
 * mode. Ending a cell edit sets the project's changed flag. Both service subscriptions are made in
 * the constructor and stay in place for the lifetime of the instance.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.service.ui;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace lanbenia.pnds.viewmodel.modules.attributes
{
    public class ProjectAttributesViewModel : ObservableRecipient
    {
        private bool isTabEnabled;

        public ProjectAttributesViewModel(IProjectService projectService, UIControlService uiControlService)
        {
            IsActive = true;
            ProjectService = projectService;
            Project = projectService.Project;

            // Removing the handler before adding it keeps this instance's handler attached at most
            // once.
            ProjectService.PropertyChanged -= OnProjectServiceProjectPropertyChanged;
            ProjectService.PropertyChanged += OnProjectServiceProjectPropertyChanged;

            // With no project open, Attributes stays null until the Project property changes.
            if (Project != null)
            {
                Attributes = Project.Attributes;
            }

            UIControlService = uiControlService;
            UIControlService.PropertyChanged -= SetEnableDisableControlsState;
            UIControlService.PropertyChanged += SetEnableDisableControlsState;
            IsTabEnabled = !UIControlService.IsCommisioningMode;
        }

        public bool IsTabEnabled { get => isTabEnabled; set { isTabEnabled = value; OnPropertyChanged(); } }
        
        public UIControlService UIControlService { get; set; }
        
        public PnDProject Project { get => project; set { project = value; OnPropertyChanged(); } }
        
        public List<PnDKeyValuePair> Attributes { get => attributes; set { attributes = value; OnPropertyChanged(); } }
        
        public ICommand OnCellEditEnding => new RelayCommand(CellEditEnding);

        private IProjectService projectService;
        private PnDProject project;
        private List<PnDKeyValuePair> attributes;
        
        private IProjectService ProjectService { get => projectService; set { projectService = value; OnPropertyChanged(); } }

        private void CellEditEnding()
        {
            ProjectService.HasChanged = true;
        }

        /// <summary>
        /// Updates only when Project changes while HasProject is true. When a project is closed,
        /// the previous Project and Attributes are kept. A null Project after the change also
        /// leaves the old Attributes in place.
        /// </summary>
        private void OnProjectServiceProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProjectService.Project) && ProjectService.HasProject)
            {
                Project = ProjectService.Project;
                if (Project != null)
                {
                    Attributes = Project.Attributes;
                }
            }
        }

        /// <summary>
        /// Fires for any property change of the UI control service and re-reads the commissioning
        /// flag.
        /// </summary>
        private void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e)
        {
            IsTabEnabled = !UIControlService.IsCommisioningMode;
        }
    }
}
