/*
 * Shows the attribute list of the project's current module group and follows that group as it
 * changes. The group is read at construction and read again whenever the project service reports a
 * change to CurrentModuleGroup. The tab is enabled only while the UI control service is not in
 * commissioning mode, and ending a cell edit marks the project as changed.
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
    public class ModuleGroupAttributesViewModel : ObservableRecipient
    {
        private bool isTabEnabled;

        public ModuleGroupAttributesViewModel(IProjectService projectService, UIControlService uiControlService)
        {
            IsActive = true;
            ProjectService = projectService;
            ModuleGroup = ProjectService.CurrentModuleGroup;
            // The null-conditional lets construction succeed with no group selected. In that case
            // Attributes stays null until a group is chosen.
            Attributes = ModuleGroup?.Attributes;

            UIControlService = uiControlService;
            UIControlService.PropertyChanged += SetEnableDisableControlsState;
            ProjectService.PropertyChanged += ProjectServicePropertyChanged;
            IsTabEnabled = !UIControlService.IsCommisioningMode;
        }

        /// <summary>
        /// Every other property name is ignored. On a group change both ModuleGroup and Attributes
        /// are refreshed, so a null group also clears Attributes.
        /// </summary>
        private void ProjectServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(ProjectService.CurrentModuleGroup))
            {
                ModuleGroup = ProjectService.CurrentModuleGroup;
                Attributes = ModuleGroup?.Attributes;
            }
        }

        public PnDModulesGroup ModuleGroup { get => moduleGroup; set { moduleGroup = value; OnPropertyChanged(); } }
        public List<PnDKeyValuePair> Attributes { get => attributes; set { attributes = value; OnPropertyChanged(); } }
        public bool IsTabEnabled { get => isTabEnabled; set { isTabEnabled = value; OnPropertyChanged(); } }
        public UIControlService UIControlService { get;  set; }
        
        public ICommand OnCellEditEnding => new RelayCommand(CellEditEnding);

        private IProjectService projectService;
        private PnDModulesGroup moduleGroup;
        private List<PnDKeyValuePair> attributes;

        private  IProjectService ProjectService { get => projectService; set { projectService = value; OnPropertyChanged(); } }

        private void CellEditEnding()
        {
            ProjectService.HasChanged = true;
        }

        /// <summary>
        /// Recomputed on any property change of the UI control service, not only the commissioning
        /// flag.
        /// </summary>
        private void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e)
        {
            IsTabEnabled = !UIControlService.IsCommisioningMode;
        }
    }


}
