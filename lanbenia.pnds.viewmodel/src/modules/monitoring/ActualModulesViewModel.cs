/*
 * Presents one monitoring module as four columns of actual-value groups, rebuilt from the module
 * model and kept in sync with it. It also polls the device for the module's manually refreshed
 * data entries while monitoring runs. The constructor hooks the monitoring service, the comm
 * service, the module's comm collection, the four column collections and the messenger. Every path
 * that changes monitoring state or the set of entries ends in UpdateMonitoringState, which
 * registers the comm collection on the current system's device or removes it. Read results are
 * copied under the collection's SyncRoot, and Detach undoes the hooks and drops the module's comm
 * collection from the global registry.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.project.comm;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.pnds.viewmodel.parameters.single;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace lanbenia.pnds.viewmodel.modules.monitoring
{
    public class ActualModulesViewModel : ActualBaseViewModel, IPropertiesParameter
    {
        private bool _isSelected;

        /// <summary>
        /// Comm collection looked up in the global current-value registry under the key
        /// "MonitoringModule-{Module.ID}". Its SyncRoot guards it together with dataEntryList,
        /// because completions are applied on a pool thread.
        /// </summary>
        private readonly CommObjectEntryCollection _commEntriesMonitoringModule;

        private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();

        /// <summary>
        /// Object dictionary elements that currently have a read command in
        /// _commEntriesMonitoringModule. It is passed with that collection to UpdateDataEntries so
        /// read results reach these elements. ReloadLastReadedValues rebuilds it and
        /// StopReloadLastReadedValues empties it.
        /// </summary>
        private readonly ObservableCollection<IObjectDictionaryElement> dataEntryList = [];

        /// <summary>
        /// Backing lists for the four view columns, mirroring Module.ActualValuesGroup0 to 3. A
        /// list's number is the ColumnIndex written into every group added to it.
        /// </summary>
        private readonly ObservableCollection<ActualGroupsViewModel> actualValuesGroup0 = [];
        private readonly ObservableCollection<ActualGroupsViewModel> actualValuesGroup1 = [];
        private readonly ObservableCollection<ActualGroupsViewModel> actualValuesGroup2 = [];
        private readonly ObservableCollection<ActualGroupsViewModel> actualValuesGroup3 = [];

        private readonly IClipboardService _clipboard = IocHandler.Instance.ServiceProvider.GetRequiredService<IClipboardService>();
        private readonly IMonitoringService _monitoringService = IocHandler.Instance.ServiceProvider.GetRequiredService<IMonitoringService>();
        private readonly ICommService _commService = IocHandler.Instance.ServiceProvider.GetRequiredService<ICommService>();

        public ActualModulesViewModel(PnDMonitoringModule module) : base(module)
        {
            // Removing each handler before adding it keeps it attached once; removing a handler
            // that is not attached does nothing.
            _monitoringService.MonitoringActiveChanged -= _monitoringService_MonitoringActiveChanged;
            _monitoringService.MonitoringActiveChanged += _monitoringService_MonitoringActiveChanged;

            _commService.SystemDeviceConnectionStateUpdated -= OnSystemDeviceConnected;
            _commService.SystemDeviceConnectionStateUpdated += OnSystemDeviceConnected;

            _commEntriesMonitoringModule = GlobalCurrentValueCommObjectEntryCollection.Instance
                .GetCollectionFromId($"MonitoringModule-{Module.ID}");
            _commEntriesMonitoringModule.OnOperationCompleted -= OnValuesUpdated;
            _commEntriesMonitoringModule.OnOperationCompleted += OnValuesUpdated;

            // These handlers are attached before RefreshGroups fills the lists, so the initial
            // groups already get their ColumnIndex written.
            ActualValuesGroup0.CollectionChanged -= ActualValuesCollection0Changed;
            ActualValuesGroup1.CollectionChanged -= ActualValuesCollection1Changed;
            ActualValuesGroup2.CollectionChanged -= ActualValuesCollection2Changed;
            ActualValuesGroup3.CollectionChanged -= ActualValuesCollection3Changed;

            ActualValuesGroup0.CollectionChanged += ActualValuesCollection0Changed;
            ActualValuesGroup1.CollectionChanged += ActualValuesCollection1Changed;
            ActualValuesGroup2.CollectionChanged += ActualValuesCollection2Changed;
            ActualValuesGroup3.CollectionChanged += ActualValuesCollection3Changed;

            // Both handlers receive every notification and each checks the Notification text, so
            // only the matching one acts on a given message.
            WeakReferenceMessenger.Default.Register<lanbenia.wpfbase.messages.galasoft.NotificationMessage<ActualGroupsViewModel>>(this, (recipient, message) =>
            {
                RemoveActualValuesGroupMessage(message);
                CopyActualValuesGroupMessage(message);
            });

            // Goes through the setter, so the module's IsSelected is written back with the same
            // value.
            IsSelected = module.IsSelected;
            
            RefreshGroups();
            RefreshProjectProperties();

            // Starts or stops polling according to the monitoring service's state at construction.
            _monitoringService_MonitoringActiveChanged();
        }

        private void OnSystemDeviceConnected(object sender, SystemConnectionState connectionState)
        {
            UpdateMonitoringState();
        }

        private void _monitoringService_MonitoringActiveChanged()
        {
            UpdateMonitoringState();
        }
        
        /// <summary>
        /// Polling runs only while monitoring is active and not paused. Reload rebuilds the read
        /// list from scratch, so calling this after any change to groups or controls also picks up
        /// added or removed entries.
        /// </summary>
        private void UpdateMonitoringState()
        {
            if (_monitoringService.Active && !_monitoringService.Paused)
            {
                ReloadLastReadedValues();
            }
            else
            {
                StopReloadLastReadedValues();
            }
        }

        /// <summary>
        /// Unhooks OnValuesUpdated before stopping, so no completion is applied while the lists are
        /// being cleared. It then detaches each group view model, closes modeless dialogs opened
        /// for this module and removes the module's entry from the global registry.
        /// </summary>
        public override void Detach()
        {
            _monitoringService.MonitoringActiveChanged -= _monitoringService_MonitoringActiveChanged;

            _commService.SystemDeviceConnectionStateUpdated -= OnSystemDeviceConnected;

            _commEntriesMonitoringModule.OnOperationCompleted -= OnValuesUpdated;
            StopReloadLastReadedValues();

            ActualValuesGroup0.CollectionChanged -= ActualValuesCollection0Changed;
            ActualValuesGroup1.CollectionChanged -= ActualValuesCollection1Changed;
            ActualValuesGroup2.CollectionChanged -= ActualValuesCollection2Changed;
            ActualValuesGroup3.CollectionChanged -= ActualValuesCollection3Changed;

            ActualValuesGroup0.ToList().ForEach(x => x.Detach());
            ActualValuesGroup1.ToList().ForEach(x => x.Detach());
            ActualValuesGroup2.ToList().ForEach(x => x.Detach());
            ActualValuesGroup3.ToList().ForEach(x => x.Detach());

            ModelessDialogService.CloseModelessDialogs(this, DataObject);

            GlobalCurrentValueCommObjectEntryCollection.Instance.RemoveCollectionById($"MonitoringModule-{Module.ID}");

            base.Detach();
        }

        /// <summary>
        /// Used together with this view model to find the modeless dialogs that belong to this
        /// module when closing them.
        /// </summary>
        public object DataObject => StructureModule;

        /// <summary>
        /// Each getter builds a new command. Raising PropertyChanged for a command name (see
        /// CopyActualValuesGroupMessage) therefore makes bindings fetch a fresh command, and its
        /// CanExecute is checked again.
        /// </summary>
        public RelayCommand AddActualValuesGroupCommand => new(OnAddActualValuesGroup, IsEnabledDragAndDropMethod);
        public RelayCommand PasteActualValuesGroupCommand => new(OnPasteActualValuesGroup, CanPasteActualValuesGroup);
        public RelayCommand ExportActualValueModuleCommand => new(OnExportActualValueModule, IsEnabledDragAndDropMethod);
        public RelayCommand ActualValueModuleClickCommand => new(OnActualValueModuleClickCommand);
        public RelayCommand PropertiesActualValuesModulesCommand => new(OnPropertiesActualValuesModules, IsEnabledDragAndDropMethod);
        public RelayCommand RemoveMonitoringModuleCommand => new(OnRemoveMonitoringModule);

        public PnDMonitoringModule Module => (PnDMonitoringModule)StructureModule;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                Module.IsSelected = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<ActualGroupsViewModel> ActualValuesGroup0 => actualValuesGroup0;
        public ObservableCollection<ActualGroupsViewModel> ActualValuesGroup1 => actualValuesGroup1;
        public ObservableCollection<ActualGroupsViewModel> ActualValuesGroup2 => actualValuesGroup2;
        public ObservableCollection<ActualGroupsViewModel> ActualValuesGroup3 => actualValuesGroup3;

        public string Name => Module.Name;

        private void OnPropertiesActualValuesModules()
        {
            WeakReferenceMessenger.Default.Send(new ChangePropertiesMessage(this, true));
        }

        private void OnRemoveMonitoringModule()
        {
            // Only after the user confirms does the module leave its system and get disposed; this
            // view model is not detached here.
            if (_dialogMessageService.ShowQuestion(viewmodel.Properties.Resources.msgAreYouSure, viewmodel.Properties.Resources.msgDelete))
            {
                Module.GetPnDSystem().RemoveMonitoringModule(Module);
                Module.Dispose();
            }
        }

        /// <summary>
        /// Writes column 0 into every group that arrives in this list, so moving a group view model
        /// into another column changes the model's column. Removals and resets carry no NewItems
        /// and are ignored. The three handlers below do the same for columns 1 to 3.
        /// </summary>
        private void ActualValuesCollection0Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (var item in e.NewItems)
                    if (item is ActualGroupsViewModel group)
                        group.Group.ColumnIndex = 0;
        }

        private void ActualValuesCollection1Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (var item in e.NewItems)
                    if (item is ActualGroupsViewModel group)
                        group.Group.ColumnIndex = 1;
        }

        private void ActualValuesCollection2Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (var item in e.NewItems)
                    if (item is ActualGroupsViewModel group)
                        group.Group.ColumnIndex = 2;
        }

        private void ActualValuesCollection3Changed(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (var item in e.NewItems)
                    if (item is ActualGroupsViewModel group)
                        group.Group.ColumnIndex = 3;
        }
               
        /// <summary>
        /// A new group always starts in column 0. The columns are then rebuilt from the model, and
        /// polling is rebuilt to include its entries.
        /// </summary>
        private void OnAddActualValuesGroup()
        {
            var module = Module;

            var group = new PnDActualValuesGroup
            {
                Name = viewmodel.Properties.Resources.ActualModulesViewModel_OnAddActualValuesGroup_New_group,
                ColumnIndex = 0
            };

            module.AddActualValuesGroup(group);

            ProjectService.HasChanged = true;
                       
            RefreshGroups();
            UpdateMonitoringState();
        }

        /// <summary>
        /// The group is removed from the module and disposed before the columns are rebuilt, so its
        /// old view model is detached by RefreshGroups. A message with null content is ignored.
        /// </summary>
        private void RemoveActualValuesGroupMessage(wpfbase.messages.galasoft.NotificationMessage<ActualGroupsViewModel> message)
        {
            if (message.Notification == "RemoveActualValuesGroupMessage")
            {
                var group = message.Content;

                if (group is not null)
                {
                    Module.RemoveActualValuesGroup(group.Group);
                    group.Group.Dispose();

                    ProjectService.HasChanged = true;

                    RefreshGroups();
                    UpdateMonitoringState();
                }
            }
        }

        private void CopyActualValuesGroupMessage(wpfbase.messages.galasoft.NotificationMessage<ActualGroupsViewModel> message)
        {
            if (message.Notification == "CopyActualValuesGroupMessage")
            {
                var group = message.Content;

                if (group is not null)
                {
                    _clipboard.CopyTreeDataStructure(group.Group);
                    // The paste command's CanExecute depends on clipboard content, so this makes
                    // bindings take a new command whose state is checked again.
                    OnPropertyChanged(nameof(PasteActualValuesGroupCommand));
                    UpdateMonitoringState();
                }
            }
        }

        /// <summary>
        /// A null result from the clipboard means nothing suitable was stored, and nothing changes.
        /// Otherwise the pasted group is added to the module and its entries are checked against
        /// the device dictionary of the module's system. A refresh notification is broadcast for
        /// other views before the columns and polling are rebuilt.
        /// </summary>
        private void OnPasteActualValuesGroup()
        {
            var actualValuesGroup = _clipboard.PasteTreeDataStructure<PnDActualValuesGroup>();

            if (actualValuesGroup is not null)
            {
                var group = actualValuesGroup;
                Module.AddActualValuesGroup(group);

                group.DataEntriesToODCheck(Module.GetPnDSystem().SystemDevice.DeviceDictionary);

                ProjectService.HasChanged = true;

                WeakReferenceMessenger.Default.Send(new wpfbase.messages.galasoft.NotificationMessage("RefreshActualValuesListMessage"));

                RefreshGroups();
                UpdateMonitoringState();
            }
        }

        private bool CanPasteActualValuesGroup()
        {
            return _clipboard.IsAvailableTreeDataStructure<PnDActualValuesGroup>();
        }

        /// <summary>
        /// Creates an ActualValuesModules folder under the application's startup path if needed and
        /// opens the save dialog there. The default file name is formatted from the module name.
        /// </summary>
        private void OnExportActualValueModule()
        {
            if (!System.IO.Directory.Exists($"{System.Windows.Forms.Application.StartupPath}\\ActualValuesModules"))
                System.IO.Directory.CreateDirectory($"{System.Windows.Forms.Application.StartupPath}\\ActualValuesModules");

            using var sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.InitialDirectory = $"{System.Windows.Forms.Application.StartupPath}\\ActualValuesModules";
            sfd.Filter = viewmodel.Properties.Resources.ActualModulesViewModel_OnExportActualValueModule_Actual_values_modules___avm;
            sfd.FileName = string.Format(viewmodel.Properties.Resources.ActualModulesViewModel_OnExportActualValueModule__0__avm, Name);

            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // If the chosen file's extension differs from the extension resource, the whole
                // name is passed through the same format resource used for the default file name.
                if (System.IO.Path.GetExtension(sfd.FileName) != viewmodel.Properties.Resources.ActualModulesViewModel_OnExportActualValueModule__avm)
                    sfd.FileName = string.Format(viewmodel.Properties.Resources.ActualModulesViewModel_OnExportActualValueModule__0__avm, sfd.FileName);

                IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>().SaveMonitoringModuleToFile(sfd.FileName, Module);
            }
        }

        private void OnActualValueModuleClickCommand()
        {
            ModelessDialogService.Show(this);
        }

        /// <summary>
        /// Rebuilds all four columns from the model. Handlers on the old groups' Controls are
        /// removed first and the old view models detached, so stale groups raise no updates. Clear
        /// raises a reset without NewItems, and each Add writes the list's number back as
        /// ColumnIndex. Example: a model group in Module.ActualValuesGroup2 is wrapped, added to
        /// actualValuesGroup2 and gets ColumnIndex 2 again. Controls handlers are attached only to
        /// the new view models.
        /// </summary>
        private void RefreshGroups()
        {
            foreach (var item in actualValuesGroup0)
                item.Controls.CollectionChanged -= Controls_CollectionChanged;

            foreach (var item in actualValuesGroup1)
                item.Controls.CollectionChanged -= Controls_CollectionChanged;

            foreach (var item in actualValuesGroup2)
                item.Controls.CollectionChanged -= Controls_CollectionChanged;

            foreach (var item in actualValuesGroup3)
                item.Controls.CollectionChanged -= Controls_CollectionChanged;

            actualValuesGroup0.ToList().ForEach(x => x.Detach());
            actualValuesGroup0.Clear();
            Module.ActualValuesGroup0.ToList().ForEach(x => actualValuesGroup0.Add(new ActualGroupsViewModel(x)));

            actualValuesGroup1.ToList().ForEach(x => x.Detach());
            actualValuesGroup1.Clear();
            Module.ActualValuesGroup1.ToList().ForEach(x => actualValuesGroup1.Add(new ActualGroupsViewModel(x)));

            actualValuesGroup2.ToList().ForEach(x => x.Detach());
            actualValuesGroup2.Clear();
            Module.ActualValuesGroup2.ToList().ForEach(x => actualValuesGroup2.Add(new ActualGroupsViewModel(x)));

            actualValuesGroup3.ToList().ForEach(x => x.Detach());
            actualValuesGroup3.Clear();
            Module.ActualValuesGroup3.ToList().ForEach(x => actualValuesGroup3.Add(new ActualGroupsViewModel(x)));

            foreach (var item in actualValuesGroup0)
                item.Controls.CollectionChanged += Controls_CollectionChanged;

            foreach (var item in actualValuesGroup1)
                item.Controls.CollectionChanged += Controls_CollectionChanged;

            foreach (var item in actualValuesGroup2)
                item.Controls.CollectionChanged += Controls_CollectionChanged;

            foreach (var item in actualValuesGroup3)
                item.Controls.CollectionChanged += Controls_CollectionChanged;
        }

        /// <summary>
        /// Any change to a group's controls rebuilds the polled entries.
        /// </summary>
        private void Controls_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateMonitoringState();
        }

        /// <summary>
        /// Registers the read list on the current system's device only.
        /// </summary>
        private void ReloadLastReadedValues()
        {
            if (!_monitoringService.Active)
                return;

            if (ProjectService.Project == null)
                return;

            // The whole rebuild runs under SyncRoot so OnValuesUpdated never sees a half-built
            // list.
            lock (_commEntriesMonitoringModule.SyncRoot)
            {
                // The collection is first removed from every system's device, so it ends up
                // registered at most once, and only on the current system.
                foreach (var system in ProjectService.Project.Systems)                
                    system.SystemDevice?.RemoveCommObjectEntryCollection(_commEntriesMonitoringModule);
                
                var systemFirst = ProjectService.CurrentSystem;

                if (systemFirst != null)
                {
                    // A polling interval of 0 returns with the collection unregistered, and the
                    // previous entries are left in the lists.
                    if (systemFirst.SystemDevice.PollingInterval == 0)
                        return;

                    dataEntryList.Clear();
                    _commEntriesMonitoringModule.Clear();

                    var dataEntriesList = new List<DataEntryBase>();

                    // Only entries with AutoRefresh off are gathered, across all groups of the
                    // module in every column.
                    foreach (var group in Module.ActualValuesGroups)
                        group.ActualValuesModuleEntries.ToList().Where(x => !x.AutoRefresh).ToList().ForEach(x => dataEntriesList.Add(x.DataEntry));

                    foreach (var dataEntry in dataEntriesList)
                    {
                        if (dataEntry is IObjectDictionaryElement item)
                        {
                            // An entry with its own hardware connectivity gets notifications
                            // enabled; any other entry is linked to this module's connectivity
                            // instead. Entries that are not object dictionary elements are skipped
                            // and never read.
                            if (dataEntry.GetRealHardwareConnectivity() != null)
                                dataEntry.EnableHardwareConnectivityNotification(true);
                            else
                                dataEntry.LinkToAnotherHardwareConnectivity(Module);

                            _commEntriesMonitoringModule.AddReadCommandForUC(item);
                            dataEntryList.Add(item);
                        }
                    }

                    // Registration uses the device's own polling interval. Example: with an
                    // interval of 500, the collection is added with 500 after all read commands
                    // are queued.
                    systemFirst.SystemDevice.AddCommObjectEntryCollection(_commEntriesMonitoringModule, systemFirst.SystemDevice.PollingInterval);
                }
            }
        }

        /// <summary>
        /// Removes the collection from every system's device whenever a project is open. The lists
        /// are emptied only when a current system exists.
        /// </summary>
        private void StopReloadLastReadedValues()
        {
            if (ProjectService.Project == null)
                return;

            lock (_commEntriesMonitoringModule.SyncRoot)
            {
                foreach (var system in ProjectService.Project.Systems)                
                    system.SystemDevice?.RemoveCommObjectEntryCollection(_commEntriesMonitoringModule);
                
                if (ProjectService.CurrentSystem != null)
                {
                    dataEntryList.Clear();
                    _commEntriesMonitoringModule.Clear();
                }
            }
        }
        
        /// <summary>
        /// Runs the copy of read results on a pool thread but blocks the raising thread with Wait
        /// until it finishes. The lock keeps Reload or Stop from clearing the lists during the
        /// copy.
        /// </summary>
        private void OnValuesUpdated(object sender, CommEventCompletedEventArgs eventArgs)
        {
            Task.Factory.StartNew(() =>
            {
                lock (_commEntriesMonitoringModule.SyncRoot)
                {
                    GlobalCurrentValueCommObjectEntryCollection.Instance.UpdateDataEntries(_commEntriesMonitoringModule, dataEntryList);
                }
            }).Wait();
        }

        /// <summary>
        /// Setting does not replace Properties. For each incoming pair with a matching key, only
        /// the value is copied into the existing entry. Keys not already present are ignored, and
        /// an empty input changes nothing.
        /// </summary>
        ObservableCollection<PnDKeyValuePair> IPropertiesParameter.Properties
        {
            get => Properties;
            set
            {
                foreach (var kvp in value)
                {
                    var el = Properties.FirstOrDefault(el => (el.Key == kvp.Key));
                    if (el != null)
                    {
                        el.Value = kvp.Value;
                    }
                }
            }
        }
    }
}
