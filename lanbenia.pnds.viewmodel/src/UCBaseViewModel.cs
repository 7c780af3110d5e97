// <summary>
// UCBaseViewModel.cs
// </summary>
// ============================================================================
// This file is part of the PnDS solution
// ============================================================================

using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.ui;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.wpfbase.interfaces;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel
{
    /// <summary>
    ///     Base View Model wrapper for
    ///     <seealso cref="IUserControlViewModel" />
    /// </summary>
    public abstract partial class UCBaseViewModel : UCBaseSimpleViewModel, IUserControlViewModel, IControlsStateController
    {
        [ObservableProperty]
        private bool _isMouseOver;

        /// <summary>
        /// Starts true, so the menu counts as visible until the first hover, mode or connection
        /// update recomputes it.
        /// </summary>
        [ObservableProperty]
        private bool _isContextMenuVisible = true;


        /// <summary>
        ///     Initializes a new instance of the <see cref="UCBaseViewModel" /> class.
        /// </summary>
        protected UCBaseViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) : base(moduleEntry)
        {
            ParentViewModel = parentViewModel;
            UIControlService = IocHandler.Instance.ServiceProvider.GetRequiredService<UIControlService>();
            ProjectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
            // Removing before adding keeps at most one subscription of this handler for this
            // instance.
            ProjectService.SystemConnectionStateChanged -= ProjectService_SystemConnectionStateChanged;
            ProjectService.SystemConnectionStateChanged += ProjectService_SystemConnectionStateChanged;
            UIControlService.PropertyChanged += SetEnableDisableControlsState;
        }


        /// <summary>
        /// Detaches this instance.
        /// </summary>
        public override void Detach()
        {
            // Unsubscribing keeps the long-lived services from holding and calling into a removed
            // panel.
            ProjectService.SystemConnectionStateChanged -= ProjectService_SystemConnectionStateChanged;
            UIControlService.PropertyChanged -= SetEnableDisableControlsState;
            base.Detach();
        }

        /// <summary>
        /// Gets the project service.
        /// </summary>
        private IProjectService ProjectService { get; }

        /// <summary>
        /// Gets the UI control service.
        /// </summary>
        protected UIControlService UIControlService { get; }

        /// <summary>
        ///     Gets or sets the view model of the module hierarchiechal item of type
        ///     <seealso cref="ModuleEntryTreeViewModel" />.
        /// </summary>
        public ModuleEntryTreeViewModel ParentViewModel { get; set; }


        public virtual bool IsContextMenuEnabled() => !UIControlService.IsCommisioningMode;


        public bool ShowContextMenu { get; set; }

        /// <summary>
        /// Gets the remove widgets command.
        /// </summary>
        public virtual RelayCommand RemoveWidgetsCommand => new RelayCommand(OnRemoveWidgetsCommand);

        /// <summary>
        /// Runs on any UIControlService property change, because the mode and the user level both
        /// feed the menu state.
        /// </summary>
        public virtual void SetEnableDisableControlsState(object? sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsContextMenuEnabled));
            UpdateContextMenuVisibility();
        }


        /// <summary>
        /// Invokes the remove widgets command.
        /// </summary>
        protected virtual void OnRemoveWidgetsCommand()
        {
            // In commissioning mode the command returns without asking or removing anything.
            if (!IsContextMenuEnabled())
            {
                return;
            }

            if (wpfDialog.ShowQuestion(lanbenia.pnds.viewmodel.Properties.Resources.msgAreYouSure, lanbenia.pnds.viewmodel.Properties.Resources.msgDelete))
            {
                // Removes the tree item first, then reads ModuleEntry into a local before Detach,
                // so project removal and disposal run after this instance has stopped listening to
                // both services. Both parent view models must be non-null here.
                ParentViewModel.ParentViewModel.ModuleTreeItems.Remove(ParentViewModel);
                var moduleEntry = ModuleEntry;
                Detach();
                if(moduleEntry is not null)
                {
                    ProjectService.RemoveModuleEntry(moduleEntry);
                    moduleEntry.Dispose();
                }
            }
        }


        private void ProjectService_SystemConnectionStateChanged(PnDSystem system, SystemState state)
        {
            // Passes null sender and args, so overrides of SetEnableDisableControlsState must
            // accept nulls.
            SetEnableDisableControlsState(null, null);
        }

        [RelayCommand]
        private void MouseEnter()
        {
            IsMouseOver = true;
            UpdateContextMenuVisibility();
        }

        [RelayCommand]
        private void MouseLeave()
        {
            IsMouseOver = false;
            UpdateContextMenuVisibility();
        }

        private void UpdateContextMenuVisibility()
        {
            // Shown only while hovered and only for the Expert level, so any other level hides
            // it even on hover.
            IsContextMenuVisible = IsMouseOver && UIControlService.CurrentUserLevel == UserRoles.Expert;
        }


    }
}
