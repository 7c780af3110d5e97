/*
 * Backs a properties panel that shows the property groups of the current module, keeps their last
 * read values current, and lets the user add, import and reorder groups. The constructor
 * subscribes to the project service, the UI control service and two messenger channels. It then
 * sends two request messages whose callbacks hand back the group collection and the module tree
 * view model. Each assignment to ControlsGroup rebuilds a shared comm collection with read
 * commands for the shown object-dictionary entries, and the current system device polls that
 * collection. Poll completions come back through OnValuesUpdated. Moving a group in ControlsGroup
 * rewrites the module's group PositionNo values and re-sorts the module tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.project.comm;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.ui;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.wpfbase.messages.galasoft;

namespace lanbenia.pnds.viewmodel.parameters
{
    public class PropertiesHolderViewModel : ObservableRecipient
    {
        /// <summary>
        /// Kept in step with _commEntriesProjectService: ReloadLastReadedValues adds each accepted
        /// entry to both, and OnValuesUpdated compares their counts to decide whether to rebuild.
        /// </summary>
        private readonly ObservableCollection<IObjectDictionaryElement> dataEntryList =
            new ObservableCollection<IObjectDictionaryElement>();

        private ObservableCollection<string> comboBoxLists = new ObservableCollection<string>();

        private ObservableCollection<PropertiesGroupTreeViewModel> controlsGroup =
            new ObservableCollection<PropertiesGroupTreeViewModel>();

        /// <summary>
        /// Taken from the global singleton under the key "ProjectService-" plus the project
        /// service's hash code; its SyncRoot guards the clear-and-refill done in
        /// ReloadLastReadedValues.
        /// </summary>
        private readonly CommObjectEntryCollection _commEntriesProjectService;

        private bool isExpanded;

        public ObservableCollection<string> ComboBoxLists
        {
            get { return comboBoxLists; }
        }

        public PropertiesHolderViewModel(IProjectService projectService, UIControlService uiControlService)
        {
            IsActive = true;
            _commEntriesProjectService =
                GlobalCurrentValueCommObjectEntryCollection.Instance.GetCollectionFromId("ProjectService-" +
                    projectService.GetHashCode());
            // Removing before adding means this instance never holds two subscriptions to the same
            // collection.
            _commEntriesProjectService.OnOperationCompleted -= OnValuesUpdated;
            _commEntriesProjectService.OnOperationCompleted += OnValuesUpdated;

            ProjectService = projectService;
            ProjectService.PropertyChanged += OnProjectServiceProjectPropertyChanged;

            UIControlService = uiControlService;
            UIControlService.PropertyChanged += OnUiControlServicePropertyChanged;

            WeakReferenceMessenger.Default.Register<PropertyChangedMessage<ModuleTreeViewModel>>(this,
                (recipient, message) => { RefreshGroupsWidgets(message); });

            WeakReferenceMessenger.Default.Register<NotificationMessage>(this,
                (recipient, message) => { ExpandCollapseAllControlsGroups(message); });

            // The sends come after ProjectService and UIControlService are assigned because
            // SenderAction sets ControlsGroup, whose setter rebuilds the read list through
            // ProjectService; if a handler replies during Send, that path already runs here.
            WeakReferenceMessenger.Default.Send<NotificationMessageAction<ObservableCollection<PropertiesGroupTreeViewModel>>>(
                new NotificationMessageAction<ObservableCollection<PropertiesGroupTreeViewModel>>(
                    "ControlsGroupInfoMessage", SenderAction));

            // ModuleViewModel arrives only through this callback; the add and import commands
            // dereference it, so they need a handler to have replied.
            WeakReferenceMessenger.Default.Send<NotificationMessageAction<ModuleTreeViewModel>>(
                new NotificationMessageAction<ModuleTreeViewModel>("AccessModuleTreeViewModel",
                    AccessModuleTreeViewModel));
        }

        private ModuleTreeViewModel ModuleViewModel { get; set; }

        private IProjectService ProjectService { get; set; }

        public bool IsExpanded
        {
            get { return isExpanded; }

            set
            {
                isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// Reads and writes the flag on the loaded project, so it needs ProjectService.Project to
        /// be non-null.
        /// </summary>
        public bool ShowCurrentValues
        {
            get { return ProjectService.Project.ShowCurrentValues; }

            set
            {
                ProjectService.Project.ShowCurrentValues = value;
                OnPropertyChanged(nameof(ShowCurrentValues));
            }
        }

        protected UIControlService UIControlService { get; set; }

        public bool IsSystemConnected
        {
            get { return ProjectService.IsCurrentSystemConnected; }
        }

        /// <summary>
        /// Drag and drop is off in commissioning mode; OnUiControlServicePropertyChanged raises the
        /// change notification for it.
        /// </summary>
        public bool IsEnabledDragAndDrop => !UIControlService.IsCommisioningMode;

        public ObservableCollection<PropertiesGroupTreeViewModel> ControlsGroup
        {
            get { return controlsGroup; }

            set
            {
                // desuscripción del evento anterior
                if (controlsGroup != null)
                {
                    // The old collection is detached so its moves no longer reach
                    // ControlsGroupCollectionChanged; null is allowed and is used when the project
                    // closes.
                    controlsGroup.CollectionChanged -= ControlsGroupCollectionChanged;
                }

                controlsGroup = value;

                // suscripción al nuevo evento
                if (controlsGroup != null)
                {
                    controlsGroup.CollectionChanged += ControlsGroupCollectionChanged;
                }

                // The rebuild runs even when the value is null, in which case the new read list is
                // empty.
                ReConfigureLastReadValueCollection();
                OnPropertyChanged(nameof(ControlsGroup));
            }
        }

        public RelayCommand AddControlGroupCommand
        {
            // A new command is built on every read, and without a canExecute delegate it can
            // always execute.
            get { return new RelayCommand(OnAddControlGroupCommand); }
        }

        public RelayCommand ImportModulesGroupCommand
        {
            get { return new RelayCommand(OnImportModulesGroupCommand); }
        }

        /// <summary>
        /// Strings are returned as a single value even though string is IEnumerable; any other
        /// non-enumerable, including null, becomes a one-element sequence, e.g. 5 yields [5] and
        /// null yields [null].
        /// </summary>
        public static IEnumerable ExtractData(object data)
        {
            if (data is IEnumerable && !(data is string))
                return (IEnumerable)data;

            return Enumerable.Repeat(data, 1);
        }

        /// <summary>
        /// Attached both to the project service and, below, to each loaded project, so it receives
        /// property names from both sources.
        /// </summary>
        private void OnProjectServiceProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ProjectService.IsCurrentSystemConnected)
                || e.PropertyName == "HasChanged")
            {
                OnPropertyChanged(nameof(IsSystemConnected));
                if (ProjectService.IsCurrentSystemConnected)
                {
                    // A HasChanged or connection change rebuilds the read list only while the
                    // current system is connected.
                    ReConfigureLastReadValueCollection();
                }
            }
            else if (e.PropertyName == nameof(ProjectService.Project))
            {
                if (ProjectService.Project == null)
                {
                    // Setting ControlsGroup to null still calls
                    // ReConfigureLastReadValueCollection, but ReloadLastReadedValues returns at
                    // once when no project is loaded.
                    ModuleViewModel = null;
                    ControlsGroup = null;
                    return;
                }

                // Remove-then-add keeps a single subscription if the same project is announced
                // again.
                ProjectService.Project.PropertyChanged -= OnProjectServiceProjectPropertyChanged;
                ProjectService.Project.PropertyChanged += OnProjectServiceProjectPropertyChanged;
            }
            else if (e.PropertyName == nameof(ProjectService.Project.ShowCurrentValues))
            {
                OnPropertyChanged(nameof(ShowCurrentValues));
            }
        }

        /// <summary>
        /// Builds the read list from the groups and rebuilds the comm collection. For example,
        /// items A (AutoRefresh false, ObjectDictionary entry), B (AutoRefresh true) and C
        /// (DataEntry null) give a list holding only A; the ?. skips C.
        /// </summary>
        private void ReConfigureLastReadValueCollection()
        {
            var newDataEntryList = new List<DataEntryBase>();

            if (ControlsGroup != null && ControlsGroup.Count > 0)
            {
                foreach (var TargetControlsGroup in ControlsGroup)
                {
                    if (TargetControlsGroup.ModuleTreeItems != null)
                    {
                        foreach (var treeItem in TargetControlsGroup.ModuleTreeItems)
                        {
                            if (treeItem is ModuleEntryTreeViewModel moduleEntryTreeItem)
                            {
                                if (!moduleEntryTreeItem.ModuleEntry.AutoRefresh && moduleEntryTreeItem.ModuleEntry.DataEntry?.DataEntryType == DataEntryType.ObjectDictionary )
                                    newDataEntryList.Add(moduleEntryTreeItem.ModuleEntry.DataEntry);
                            }
                        }
                    }
                }
            }
            else
            {
                newDataEntryList = new List<DataEntryBase>();
            }

            // The work runs on a pool thread but Wait blocks the caller until the rebuild ends,
            // and an exception inside it surfaces from Wait as an AggregateException.
            Task.Factory.StartNew(() =>
            {
                ReloadLastReadedValues(newDataEntryList);
            }).Wait();
        }

        private void SenderAction(ObservableCollection<PropertiesGroupTreeViewModel> message)
        {
            ControlsGroup = message;
        }

        private void RefreshGroupsWidgets(PropertyChangedMessage<ModuleTreeViewModel> message)
        {
            if (message.PropertyName == "RefreshGroupsWidgets")
            {
                var serviceGroup = message.NewValue.PropertyGroup;
                ControlsGroup = serviceGroup;
                WeakReferenceMessenger.Default.Send<NotificationMessageAction<ModuleTreeViewModel>>(
                    new NotificationMessageAction<ModuleTreeViewModel>("AccessModuleTreeViewModel",
                        AccessModuleTreeViewModel));
            }
        }

        private void ExpandCollapseAllControlsGroups(NotificationMessage notificationMessage)
        {
            if (notificationMessage.Notification == "ExpandAllControlsGroups")
            {
                ControlsGroup?.ToList().ForEach(group => { group.IsExpanded = true; });
            }

            if (notificationMessage.Notification == "CollapseAllControlsGroups")
            {
                ControlsGroup?.ToList().ForEach(group => { group.IsExpanded = false; });
            }
        }

        /// <summary>
        /// Under the SyncRoot lock it detaches, clears and refills the comm collection, then
        /// reattaches it to the current system's device only. With no current system or a zero
        /// polling interval, both lists are left empty.
        /// </summary>
        private void ReloadLastReadedValues(List<DataEntryBase> newDataEntryList)
        {
            if (ProjectService.Project == null)
                return;

            lock (_commEntriesProjectService.SyncRoot)
            {
                foreach (var system in ProjectService.Project.Systems)
                {
                    // Each system's device drops the collection first, so after the rebuild at
                    // most the current system's device gets it back below.
                    system.SystemDevice?.RemoveCommObjectEntryCollection(_commEntriesProjectService);
                }
                
                dataEntryList.Clear();
                _commEntriesProjectService.Clear();

                var device = ProjectService.CurrentSystem;

                if (device != null)
                {
                    // A zero polling interval means nothing is polled; the return leaves the
                    // collection cleared and detached, and the lock is released on exit.
                    if (device.SystemDevice.PollingInterval == 0)
                    {
                        return;
                    }

                    if (newDataEntryList != null)
                    {
                        foreach (var modEntry in newDataEntryList)
                        {
                            // Entries that do not implement IObjectDictionaryElement are skipped;
                            // each accepted entry gets a read command and a place in dataEntryList
                            // together.
                            if (modEntry is IObjectDictionaryElement newDataEntry)
                            {
                                _commEntriesProjectService.AddReadCommandForUC(newDataEntry);
                                dataEntryList.Add(newDataEntry);
                            }
                        }
                    }

                    // The polling interval of the current system's device is passed along when the
                    // collection is reattached.
                    device.SystemDevice.AddCommObjectEntryCollection(
                        _commEntriesProjectService,
                        device.SystemDevice.PollingInterval);
                }
            }
        }

        private void OnValuesUpdated(object sender, CommEventCompletedEventArgs eventArgs)
        {
            // A count mismatch means the two lists drifted apart, so the list is rebuilt before
            // UpdateDataEntries receives them.
            if (_commEntriesProjectService.Count != dataEntryList.Count)
            {
                ReConfigureLastReadValueCollection();
            }

            GlobalCurrentValueCommObjectEntryCollection.Instance.UpdateDataEntries(_commEntriesProjectService,
                dataEntryList);
        }

        private void OnAddControlGroupCommand()
        {
            // The new group goes into the module that is current in the project service.
            var module = ProjectService.CurrentModule;

            // New groups are visible and editable from the Engineer role.
            var controlGroup = new PnDPropertiesGroup(lanbenia.pnds.core.Properties.Resources.common_New_Control_Group)
            {
                Accessibility = UserRoles.Engineer,
                Editability = UserRoles.Engineer
            };

            // The group is registered with the project model before its view model is created and
            // added to the module tree.
            ProjectService.AddControlsGroup(module, controlGroup);

            var newPropertiesTreeView = new PropertiesGroupTreeViewModel(controlGroup, ModuleViewModel)
                { IsGroupExpanded = true, IsExpanded = true };

            ModuleViewModel.ModuleTreeItems.Add(newPropertiesTreeView);

            // This instance is registered for this message too, so its own RefreshGroupsWidgets
            // handler sets ControlsGroup from ModuleViewModel.PropertyGroup and asks again for the
            // module view model.
            WeakReferenceMessenger.Default.Send(new PropertyChangedMessage<ModuleTreeViewModel>(this,
                "RefreshGroupsWidgets", null, ModuleViewModel));
            // If the service raises PropertyChanged for HasChanged,
            // OnProjectServiceProjectPropertyChanged rebuilds the read list while connected.
            ProjectService.HasChanged = true;
        }

        private void OnImportModulesGroupCommand()
        {
            var module = ProjectService.CurrentModule;
            // The dialog starts in the program folder, or in its Groups subfolder when that
            // exists.
            var programmFolder = Application.StartupPath ?? "";

            if(Directory.Exists(programmFolder + "\\Groups"))
            {
                programmFolder += "\\Groups";
            }


            using (var openFileDialog = new OpenFileDialog
            {
                InitialDirectory = programmFolder,
                Filter = Resources
                    .ModuleTreeViewModel_OnImportGroupCommand_Lanbenia_properties_groups___grp,
            })
            {
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    var controlGroup =
                        ProjectService.OpenPropertiesGroupFromFile(openFileDialog.FileName);

                    // IDs are changed before the group is added to the module.
                    controlGroup.ChangeAllIDs();
                    ProjectService.AddControlsGroup(module, controlGroup);

                    var newPropertiesTreeView = new PropertiesGroupTreeViewModel(controlGroup, ModuleViewModel)
                        { IsGroupExpanded = true, IsExpanded = true };

                    ModuleViewModel.ModuleTreeItems.Add(newPropertiesTreeView);

                    // This runs after AddControlsGroup, so GetPnDSystem is called on a group
                    // already placed in the module; its entries are checked against that system
                    // device's dictionary.
                    controlGroup.DataEntriesToODCheck(controlGroup.GetPnDSystem().SystemDevice.DeviceDictionary);
                    
                    WeakReferenceMessenger.Default.Send(new PropertyChangedMessage<ModuleTreeViewModel>(this,
                        "RefreshGroupsWidgets", null, ModuleViewModel));

                    ProjectService.HasChanged = true;
                }
            }
        }

        private void AccessModuleTreeViewModel(ModuleTreeViewModel currentModuleTreeViewModel)
        {
            // Stored for the add and import commands, which add tree items to it.
            ModuleViewModel = currentModuleTreeViewModel;
        }
        
        //MoveControlGroup
        private void ControlsGroupCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Move actions are handled. Each moved group whose parent is a module view model
            // is moved in the current module, and then the PositionNo values of the module's
            // groups are shifted to match.
            if (e.Action == NotifyCollectionChangedAction.Move && e.NewItems != null)
            {
                foreach (var newItems in e.NewItems)
                    if (newItems is PropertiesGroupTreeViewModel newControlGroup)
                        if (newControlGroup.ParentViewModel is ModuleTreeViewModel module)
                        {
                            ProjectService.CurrentModule.MoveItem(e.OldStartingIndex, e.NewStartingIndex);

                            // Moving down, e.g. from 1 to 3 with positions 0,1,2,3: positions 2
                            // and 3 become 1 and 2, and the moved group, whose position 1 lies
                            // outside that range, becomes 3.
                            if (e.OldStartingIndex < e.NewStartingIndex)
                            {
                                foreach (var group in ProjectService.CurrentModule.Groups)
                                    if (group.PositionNo > e.OldStartingIndex
                                        && group.PositionNo <= e.NewStartingIndex)
                                    {
                                        group.PositionNo--;
                                    }
                                    else
                                    {
                                        if (group.PositionNo == e.OldStartingIndex)
                                        {
                                            group.PositionNo = e.NewStartingIndex;
                                        }
                                    }
                            }
                            else if (e.OldStartingIndex > e.NewStartingIndex)
                            {
                                // Moving up, e.g. from 3 to 1: positions 1 and 2 become 2 and 3,
                                // and the group at 3 becomes 1.
                                foreach (var group in ProjectService.CurrentModule.Groups)
                                    if (group.PositionNo >= e.NewStartingIndex
                                        && group.PositionNo < e.OldStartingIndex)
                                    {
                                        group.PositionNo++;
                                    }
                                    else
                                    {
                                        if (group.PositionNo == e.OldStartingIndex)
                                        {
                                            group.PositionNo = e.NewStartingIndex;
                                        }
                                    }
                            }

                            // The module tree is replaced by its group view models sorted by the
                            // new PositionNo; items of any other type are not kept.
                            module.ModuleTreeItems = new ObservableCollection<ObservableRecipient>(
                                module.ModuleTreeItems.OfType<PropertiesGroupTreeViewModel>().OrderBy(x=>x.PropertiesGroup.PositionNo));
                            ProjectService.HasChanged = true;
                        }

                // After any move, every group in controlsGroup is renumbered 0..n-1 in list order,
                // so PositionNo matches the displayed order; an item without a PropertiesGroup
                // still uses up an index.
                var i = 0;
                foreach (var ctrlViewModel in controlsGroup)
                {
                    if (ctrlViewModel.PropertiesGroup != null)
                        ctrlViewModel.PropertiesGroup.PositionNo = i;
                    i++;
                }
            }
        }

        private void OnUiControlServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Commissioning mode decides IsEnabledDragAndDrop, so the view is told to re-read it.
            if (e.PropertyName == nameof(UIControlService.IsCommisioningMode))
            {
                OnPropertyChanged(nameof(IsEnabledDragAndDrop));
            }
        }
    }
}
