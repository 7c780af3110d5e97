/*
 * Models a whole project as the root of an item tree whose direct children (Siblings) are systems
 * and oscilloscope settings entries, and converts it to and from a ProjectDataItem for saving and
 * loading. Reading DataObject rebuilds the data item from the live tree, while assigning it
 * rebuilds the tree, creating system and oscilloscope nodes and loading object dictionary XML for
 * the systems that oscilloscopes refer to. A lazily built oscilloscope list merges each system's
 * oscilloscopes with project-level ones and is kept in step by the add, insert and remove methods.
 * Query properties scan the tree on each access and return fresh collections. The project also
 * derives an overall activity state from its systems and passes an emergency stop on to every
 * emergency-stoppable item below it.
 */
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.shared;
using lanbenia.wpfbase.ioc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree
{
    [Serializable]
    [XmlRoot]
    public class PnDProject : PnDProjectDataStructure, interfaces.IEmergencyStoppable, IPersistable
    {
        /// <summary>
        /// Resolved once in the constructor and used while loading, to read the object dictionary
        /// XML of systems that saved oscilloscopes point to.
        /// </summary>
        private readonly lanbenia.pnds.service.od.IObjectDictionaryService _odService;

        private ProjectState projectState;
        /// <summary>
        /// Backing field for CurrentSystem; the getter fills it lazily with the first system when
        /// it is null.
        /// </summary>
        [NonSerialized] private PnDSystem currentSystem;
        /// <summary>
        /// Index of the selected oscilloscope, persisted through SelectedOscilloscope in
        /// WriteDataItem and ReadDataItem.
        /// </summary>
        [NonSerialized] private byte _selectedOscilloscope;
        /// <summary>
        /// Cache behind the Oscilloscopes property; while it is null, AddSystem, RemoveSystem,
        /// AddOscilloscopeSettingsDataEntry and UpdateOscilloscopes skip their list updates, and
        /// DeleteOscilloscope does nothing at all.
        /// </summary>
        [NonSerialized] private ObservableCollection<dataentries.OscilloscopeSettingsDataEntry> oscilloscopes;
        /// <summary>
        /// Created up front so that PnDVersion and FieldbusDefinition, which read and write
        /// straight through to it, work before any data item has been assigned.
        /// </summary>
        [NonSerialized] private ProjectDataItem _dataObject = new ProjectDataItem();

        /// <summary>
        /// Global project settings that apply to all controllers in this project.
        /// </summary>
        public ProjectSettings ProjectSettings { get; set; } = new ProjectSettings();

        /// <summary>
        /// Pairs converted one by one to KeyValuePairDataItem on write and rebuilt through
        /// KeyValuePairConverter on read.
        /// </summary>
        [XmlArray] public ObservableCollection<PnDKeyValuePair> StandardUiModulesVersions { get; set; }
            = new ObservableCollection<PnDKeyValuePair>();

        public PnDProject()
        {
            // Created here so that ReadDataItem can assign its DataObject without a null check.
            CommunicationsSettings = new DeviceDescriptor();
            // GetRequiredService throws if the service is not registered, so the IoC container
            // must be set up before any project is created, including one made by Clone.
            _odService = IocHandler.Instance.ServiceProvider.GetRequiredService<od.IObjectDictionaryService>();
        }

        /// <summary>
        /// Passes false, so only the base cleanup runs; handler removal and oscilloscope disposal
        /// happen only on an explicit Dispose(true).
        /// </summary>
        ~PnDProject() => Dispose(false);

        #region DataItemHandler

        [XmlIgnore]
        public override DataItem DataObject
        {
            get
            {
                // Every read rebuilds the data item from the current tree, so the returned object
                // always reflects the live state, but each access walks all siblings and their own
                // DataObjects.
                WriteDataItem(_dataObject);
                return _dataObject;
            }
            set
            {
                // The field must be assigned before ReadDataItem runs, because that method reads
                // _dataObject rather than its argument.
                _dataObject = (ProjectDataItem)value;
                ReadDataItem(_dataObject);
            }
        }

        /// <summary>
        /// Fills _dataObject from the properties and the direct children, then lets the base class
        /// write the common fields into the item passed in.
        /// </summary>
        public void WriteDataItem(DataItem item)
        {
            _dataObject.CommunicationsSettings = (DeviceDescriptorDataItem)CommunicationsSettings.DataObject;
            _dataObject.StandardUiModulesVersions = StandardUiModulesVersions.Select(s => (KeyValuePairDataItem)s.DataObject).ToList();

            // Both lists are replaced on each call, so children removed since the last write
            // disappear from the saved data.
            _dataObject.Systems = new List<SystemDataItem>();
            _dataObject.OscilloscopeSettings = new List<lanbenia.pnds.model.persistance.tree.module.OscilloscopeSettingsDataItem>();
            _dataObject.ProjectSettings = ProjectSettings;

            // Only systems and oscilloscope settings entries may sit directly under the project;
            // any other kind of child throws an ArgumentException and stops the write.
            foreach (interfaces.ITreeNode<ItemViewModel> sibling in Siblings)
            {
                if (sibling is PnDSystem pnDSystem)
                {
                    _dataObject?.Systems?.Add(pnDSystem.DataObject as SystemDataItem);
                }
                else if (sibling is dataentries.OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry)
                {
                    _dataObject?.OscilloscopeSettings?.Add(oscilloscopeSettingsDataEntry.DataObject as lanbenia.pnds.model.persistance.tree.module.OscilloscopeSettingsDataItem);
                }
                else
                {
                    throw new ArgumentException("Illegal format");
                }
            }

            _dataObject.ShowCurrentValues = ShowCurrentValues;
            _dataObject.SelectedOscilloscope = SelectedOscilloscope;

            base.WriteDataItem(item);
        }

        /// <summary>
        /// Restores the project from _dataObject, which the DataObject setter has already assigned,
        /// and then builds the child nodes.
        /// </summary>
        public void ReadDataItem(DataItem item)
        {
            CommunicationsSettings.DataObject = _dataObject.CommunicationsSettings;
            // Replaced rather than cleared, so any binding held on the previous collection no
            // longer sees updates.
            StandardUiModulesVersions = new ObservableCollection<PnDKeyValuePair>();

            ShowCurrentValues = _dataObject.ShowCurrentValues;
            SelectedOscilloscope = _dataObject.SelectedOscilloscope;

            // A data item without ProjectSettings keeps the current settings instead of setting
            // them to null.
            if (_dataObject.ProjectSettings != null)
                ProjectSettings = _dataObject.ProjectSettings;

            foreach (KeyValuePairDataItem keyValuePair in _dataObject.StandardUiModulesVersions)
            {
                StandardUiModulesVersions.Add(helpers.KeyValuePairConverter.FromDataItem(keyValuePair));
            }

            // The base fields are read before any child nodes are added.
            base.ReadDataItem(item);

            // Oscilloscope settings stored inside a system's SnapIn are moved to the project-level
            // list, and the SnapIn list is emptied so they are not also restored with the system.
            // For example, a system with two snap-in oscilloscopes adds two entries to
            // _dataObject.OscilloscopeSettings and then carries an empty list.
            foreach (SystemDataItem systemDataItem in _dataObject.Systems)
            {
                if (systemDataItem.SnapIn != null && systemDataItem.SnapIn.OscilloscopeSettings.Count > 0)
                {
                    foreach (lanbenia.pnds.model.persistance.tree.module.OscilloscopeSettingsDataItem oscilloscopeSettingsDataItem in systemDataItem.SnapIn.OscilloscopeSettings)
                    {
                        _dataObject.OscilloscopeSettings.Add(oscilloscopeSettingsDataItem);
                    }

                    systemDataItem.SnapIn.OscilloscopeSettings = new List<lanbenia.pnds.model.persistance.tree.module.OscilloscopeSettingsDataItem>();
                }

                // Assigning DataObject makes the new system load its own subtree from the data
                // item before it is added to the project.
                PnDSystem pSystem = new PnDSystem { DataObject = systemDataItem };
                AddNode(pSystem);
            }

            // This also covers the entries moved out of the systems above, since they were
            // appended to the same list.
            if (_dataObject.OscilloscopeSettings != null)
            {
                foreach (lanbenia.pnds.model.persistance.tree.module.OscilloscopeSettingsDataItem oscilloscopeSettingsDataItem in _dataObject.OscilloscopeSettings)
                {
                    // Only the first channel is used to find the system whose object dictionary is
                    // loaded; settings with no channels load none.
                    var oscilloscopeChannel = oscilloscopeSettingsDataItem.Channels.FirstOrDefault();

                    if (oscilloscopeChannel != null)
                    {
                        SystemDataItem? systemDataItem = _dataObject.Systems?.Find(system => system.ID == oscilloscopeChannel.SystemID);
                        if (systemDataItem != null)
                        {
                            // The dictionary is loaded before the entry is created and given its
                            // data item.
                            _odService.LoadOdXml(systemDataItem);
                        }
                    }

                    var oscilloscopeSettingsDataEntry = new dataentries.OscilloscopeSettingsDataEntry
                    {
                        DataObject = oscilloscopeSettingsDataItem,
                    };

                    AddNode(oscilloscopeSettingsDataEntry);
                    // On first use Oscilloscopes builds its cache from the systems' oscilloscopes,
                    // and then this entry is appended to it.
                    Oscilloscopes.Add(oscilloscopeSettingsDataEntry);
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the PnD version information of this project
        /// </summary>
        public string PnDVersion
        {
            get { return _dataObject.PnDVersion; }
            set { _dataObject.PnDVersion = value; }
        }

        /// <summary>
        /// The stored System names for the combobox
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<KeyValuePair<object, string>> SystemNames
        {
            // Builds a new list on each read, so bindings see changes only when a Systems change
            // is raised.
            get { return GetSystemNames(); }
        }

        /// <summary>
        /// Gets or sets a link to the master fieldbus definition file (can be empty)
        /// </summary>
        [XmlElement]
        public string FieldbusDefinition
        {
            get => _dataObject.FieldbusDefinition;
            set => _dataObject.FieldbusDefinition = value;
        }

        /// <summary>
        /// Gets or sets the device descriptor with the communications settings
        /// </summary>
        [XmlElement]
        public DeviceDescriptor CommunicationsSettings { get; set; }

        [XmlIgnore]
        /// <summary>
        /// Gets or sets an indication whether this <see cref="PnDProject"/> has been modified
        /// </summary>
        public override bool IsModified
        {
            get
            {
                // isModified is the base-class field; this override only changes how a reset to
                // false spreads.
                return isModified;
            }
            set
            {
                // Setting the same value again does nothing and raises no notification.
                if (value != isModified)
                {
                    isModified = value;

                    // Clearing the flag on the project clears it on every item in the tree, as
                    // after a save; setting it to true does not spread to the children.
                    if (!isModified)
                    {
                        List<ItemViewModel> allItems = GetAllItems()
                            .ToList();

                        allItems.ForEach((item) =>
                        {
                            // Skipping the project itself keeps this setter from calling itself
                            // again.
                            if (item != this)
                            {
                                item.IsModified = false;
                            }
                        });
                    }

                    OnPropertyChanged(nameof(IsModified));
                }
            }
        }

        [XmlIgnore]
        public bool ShowCurrentValues
        {
            // Saved in WriteDataItem and restored in ReadDataItem.
            get { return _showCurrentValues; }
            set
            {
                _showCurrentValues = value;
                OnPropertyChanged(nameof(ShowCurrentValues));
            }
        }

        [XmlIgnore]
        public byte SelectedOscilloscope
        {
            get { return _selectedOscilloscope; }
            set
            {
                _selectedOscilloscope = value;
                OnPropertyChanged(nameof(SelectedOscilloscope));
            }
        }


        /// <summary>
        /// Gets or sets the project state
        /// </summary>
        [XmlIgnore]
        public ProjectState State
        {
            // Set only through SetProjectState inside this class.
            get => projectState;
            set
            {
                projectState = value;
                OnPropertyChanged(nameof(State));
            }
        }
        /// <summary>
        /// Gets or sets the current system
        /// </summary>
        [XmlIgnore]
        public PnDSystem CurrentSystem
        {
            get
            {
                // When no system is selected yet, the first system becomes current and listeners
                // are told, so the getter can raise a notification; after disposal it stays null.
                if (currentSystem == null && !Disposed)
                {
                    if (Systems.Any())
                    {
                        currentSystem = Systems.First();
                        OnPropertyChanged(nameof(CurrentSystem));
                    }
                }

                return currentSystem;
            }
            set
            {
                // Null is always accepted, and any value is accepted while none is current.
                // Otherwise a system that is not in Systems, or has the same ID as the current
                // one, is silently ignored.
                if ((currentSystem != null) && (value != null))
                {
                    if (!Systems.Contains(value) || (currentSystem.ID == value.ID))
                    {
                        return;
                    }
                }

                currentSystem = value;
                OnPropertyChanged(nameof(CurrentSystem));
            }
        }

        /// <summary>
        /// Gets an enumeration of the <see cref="PnDSystem"/> elements
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<PnDSystem> Systems => new ObservableCollection<PnDSystem>(Siblings.OfType<PnDSystem>());

        /// <summary>
        /// Gets an enumeration of the <see cref="PnDSystem"/> elements
        /// </summary>
        [XmlIgnore]
        public IEnumerable<PnDSystem> SystemsEnumerable => Systems;

        /// <summary>
        /// Gets an enumeration of the <see cref="OscilloscopeSettingsDataEntry"/> elements
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<OscilloscopeSettingsDataEntry> Oscilloscopes
        {
            get
            {
                // Built once on first read and then kept up to date by the add, insert and remove
                // methods; after disposal it is not rebuilt and stays null.
                if ((oscilloscopes == null) && !Disposed)
                {
                    // GetOscilloscopes fills the field and returns it, and the result is then
                    // copied into a new collection that replaces the field.
                    oscilloscopes = new ObservableCollection<OscilloscopeSettingsDataEntry>(GetOscilloscopes());
                }

                return oscilloscopes;
            }
        }

        /// <summary>
        /// Gets an enumeration of the <see cref="PnDModulesGroup"/> elements
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<PnDModulesGroup> ModuleGroups
        {
            get
            {
                ObservableCollection<PnDModulesGroup> treeNodes = new ObservableCollection<PnDModulesGroup>();

                // This and the next three properties scan the tree without data entries on each
                // read and return a new collection of the matching node type.
                foreach (ItemViewModel item in GetAllItemsWithoutDataEntries())
                {
                    if (item is PnDModulesGroup pnDModulesGroup)
                    {
                        treeNodes.Add(pnDModulesGroup);
                    }
                }

                return treeNodes;
            }
        }

        /// <summary>
        /// Gets an enumeration of the <see cref="PnDModule"/> elements
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<PnDModule> Modules
        {
            get
            {
                ObservableCollection<PnDModule> treeNodes = new ObservableCollection<PnDModule>();

                foreach (ItemViewModel item in GetAllItemsWithoutDataEntries())
                {
                    if (item is PnDModule pnDModule)
                    {
                        treeNodes.Add(pnDModule);
                    }
                }

                return treeNodes;
            }
        }

        /// <summary>
        /// Gets an enumeration of the <see cref="PnDPropertiesGroup"/> elements
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<PnDPropertiesGroup> Groups
        {
            get
            {
                ObservableCollection<PnDPropertiesGroup> treeNodes = new ObservableCollection<PnDPropertiesGroup>();

                foreach (ItemViewModel item in GetAllItemsWithoutDataEntries())
                {
                    if (item is PnDPropertiesGroup pnDPropertiesGroup)
                    {
                        treeNodes.Add(pnDPropertiesGroup);
                    }
                }

                return treeNodes;
            }
        }
        /// <summary>
        /// Gets an enumeration of the <see cref="ModuleEntry"/> elements
        /// </summary>
        [XmlIgnore]
        public override ObservableCollection<ModuleEntry> ModuleEntries
        {
            get
            {
                ObservableCollection<ModuleEntry> moduleEntries = new ObservableCollection<ModuleEntry>();

                foreach (ItemViewModel item in GetAllItemsWithoutDataEntries())
                {
                    if (item is ModuleEntry moduleEntry)
                    {
                        moduleEntries.Add(moduleEntry);
                    }
                }

                return moduleEntries;
            }
        }

        /// <summary>
        /// Gets an enumeration of the <see cref="DataEntryBase"/> elements
        /// </summary>
        [XmlIgnore]
        public override ObservableCollection<dataentries.DataEntryBase> DataEntries
        {
            get
            {
                ObservableCollection<dataentries.DataEntryBase> dataEntries = new ObservableCollection<dataentries.DataEntryBase>();

                // Unlike the properties above, this scans every item, including data entries.
                foreach (ItemViewModel item in GetAllItems())
                {
                    if (item is dataentries.DataEntryBase dataEntry)
                    {
                        dataEntries.Add(dataEntry);
                    }
                }

                return dataEntries;
            }
        }

        /// <summary>
        /// Gets an enumeration of the monitoring modules
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<PnDMonitoringModule> MonitoringModules => new ObservableCollection<PnDMonitoringModule>(GetAllItems().OfType<PnDMonitoringModule>().ToList());

        /// <summary>
        /// Gets an enumeration of the actual values module groups
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<PnDActualValuesGroup> ActualValuesGroups => new ObservableCollection<PnDActualValuesGroup>(GetAllItems().OfType<PnDActualValuesGroup>().ToList());

        /// <summary>
        /// Gets an enumeration of the actual values module modules
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<PnDActualValueModuleEntry> ActualValuesModuleEntries => new ObservableCollection<PnDActualValueModuleEntry>(GetAllItems().OfType<PnDActualValueModuleEntry>().ToList());

        /// <summary>
        /// True only while EmergencyStopActivated is passing the stop on to the items below.
        /// </summary>
        [XmlIgnore]
        public bool EmergencyStopIsActive { get; private set; } = false;

        #endregion

        #region Method

        /// <summary>
        /// Adds a system to the project
        /// </summary>
        /// <param name="system">System to add</param>
        public void AddSystem(PnDSystem system)
        {
            // The system's PropertyChanged is hooked so that any change to it raises a Systems
            // notification.
            AddTreeNode(system);
            system.PropertyChanged += this.OnSystemPropertyChanged;
            // The system's oscilloscopes are added to the end of the cached list only when the
            // cache already exists; otherwise they are picked up when Oscilloscopes is first read.
            if (oscilloscopes != null)
            {
                ReadOnlyObservableCollection<dataentries.OscilloscopeSettingsDataEntry> collection = system.Oscilloscopes;
                ((System.Collections.Specialized.INotifyCollectionChanged)collection).CollectionChanged += OnSystemOscilloscopesCollectionChanged;
                foreach (dataentries.OscilloscopeSettingsDataEntry child in collection)
                {
                    oscilloscopes.Add(child);
                }
            }

            // A newly added system always becomes the current one, unless a current system exists
            // and the new one has the same ID.
            CurrentSystem = system;
            SystemsChanged();
        }
        /// <summary>
        /// Inserts a system to the project
        /// </summary>
        /// <param name="index">index position for the system</param>
        /// <param name="system">System to add</param>
        public void InsertSystem(int index, PnDSystem system)
        {
            // PositionNo is set before insertion so that the system already carries its index when
            // it is placed.
            system.PositionNo = index;
            InsertTreeNode(index, system);
            system.PropertyChanged += this.OnSystemPropertyChanged;
            // The whole oscilloscope list is rebuilt from the tree order instead of appending, so
            // the oscilloscopes follow the order of the systems.
            UpdateOscilloscopes();

            CurrentSystem = system;
            SystemsChanged();
        }
        /// <summary>
        /// Removes a system from the project
        /// </summary>
        /// <param name="system">System to remove</param>
        public void RemoveSystem(PnDSystem system)
        {
            // Unhooked first, so that removing the system raises no further Systems notifications
            // through this handler.
            system.PropertyChanged -= this.OnSystemPropertyChanged;

            RemoveNode(system);
            if (oscilloscopes != null)
            {
                ReadOnlyObservableCollection<dataentries.OscilloscopeSettingsDataEntry> collection = system.Oscilloscopes;
                ((System.Collections.Specialized.INotifyCollectionChanged)collection).CollectionChanged -= OnSystemOscilloscopesCollectionChanged;
                foreach (dataentries.OscilloscopeSettingsDataEntry child in collection)
                {
                    oscilloscopes.Remove(child);
                }
            }

            // When the current system is removed, the first system still among the children
            // becomes current, or none if the project is now empty.
            if (currentSystem == system)
            {
                IEnumerable<PnDSystem> children = Siblings.OfType<PnDSystem>();

                if (children.Any())
                {
                    system = children.First();
                }
                else
                {
                    system = null;
                }

                // Assigning null works because the setter always accepts null.
                CurrentSystem = system;
            }

            SystemsChanged();
        }

        public dataentries.OscilloscopeSettingsDataEntry CreateOscilloscope()
        {
            // The format string gets a running number; counting starts at 1 and increases until
            // the name is unused. For example, with numbers 1 and 2 already taken, the new
            // oscilloscope is given number 3.
            string nameFormat = lanbenia.pnds.service.Properties.Resources.PnDSystem_CreateOscilloscope_New_Oscilloscope__0_;
            int oscilloscopeNumber = 1;
            string oscilloscopeName = string.Format(nameFormat, oscilloscopeNumber);
            // Reading Oscilloscopes here builds the cache if needed, so
            // AddOscilloscopeSettingsDataEntry always finds it set unless the project is disposed.
            while (Oscilloscopes.Any((oscilloscope) => oscilloscope.Name == oscilloscopeName))
            {
                oscilloscopeNumber++;
                oscilloscopeName = string.Format(nameFormat, oscilloscopeNumber);
            }

            var oscilloscopeSettingsDataEntry = new dataentries.OscilloscopeSettingsDataEntry();
            oscilloscopeSettingsDataEntry.Name = oscilloscopeName;
            AddOscilloscopeSettingsDataEntry(oscilloscopeSettingsDataEntry);
            return oscilloscopeSettingsDataEntry;
        }

        /// <summary>
        /// Adds a OscilloscopeSettingsDataEntry to the tree and the collection
        /// </summary>
        /// <param name="oscilloscopeSettingsDataEntry"></param>
        public void AddOscilloscopeSettingsDataEntry(dataentries.OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry)
        {
            // The entry is always added to the tree, even when the cache does not exist yet.
            AddTreeNode(oscilloscopeSettingsDataEntry);
            if (oscilloscopes != null)
            {
                oscilloscopes.Add(oscilloscopeSettingsDataEntry);
                var selectedId = oscilloscopeSettingsDataEntry.ID;
                // Selection is made exclusive: the new entry is selected and every other
                // oscilloscope in the list is deselected by comparing IDs.
                foreach (OscilloscopeSettingsDataEntry o in oscilloscopes)
                {
                    o.IsSelected = o.ID == selectedId;
                }
            }

            IsModified = true;
        }

        /// <summary>
        /// Removes a OscilloscopeSettingsDataEntry from the tree and the collection
        /// </summary>
        /// <param name="oscilloscope"></param>
        public void DeleteOscilloscope(dataentries.OscilloscopeSettingsDataEntry oscilloscope)
        {
            // When the cache has never been built, neither the list nor the tree is changed.
            if (oscilloscopes != null)
            {
                oscilloscopes.Remove(oscilloscope);
                RemoveNode(oscilloscope);
                IsModified = true;
            }
        }

        public override ItemViewModel Clone(ItemViewModel? itemViewModel = null, bool newID = false)
        {
            // A non-null argument that is not a PnDProject makes the cast throw an
            // InvalidCastException.
            lanbenia.pnds.service.tree.PnDProject project = (lanbenia.pnds.service.tree.PnDProject)itemViewModel ?? new lanbenia.pnds.service.tree.PnDProject();

            project = (lanbenia.pnds.service.tree.PnDProject)(base.Clone(project, newID));

            // FieldbusDefinition writes through to the clone's own _dataObject.
            project.FieldbusDefinition = this.FieldbusDefinition;
            // The copy constructor gives the clone its own DeviceDescriptor instead of sharing
            // this one.
            project.CommunicationsSettings = this.CommunicationsSettings != null ? new DeviceDescriptor(this.CommunicationsSettings) : new DeviceDescriptor();
            // The clone gets a new collection, but it holds the same PnDKeyValuePair objects as
            // this project.
            project.StandardUiModulesVersions = new ObservableCollection<PnDKeyValuePair>(this.StandardUiModulesVersions);

            return project;
        }

        /// <summary>
        /// Recomputes State from all systems and keeps the UI controller's list of activated module
        /// entries in step for the given system.
        /// </summary>
        public void SetProjectState(PnDSystem system, moduleentries.ComplexModuleEntry moduleEntry = null)
        {
            lanbenia.pnds.service.ui.UIControlService uiControler = IocHandler.Instance.ServiceProvider.GetRequiredService<lanbenia.pnds.service.ui.UIControlService>();

            State = ProjectState.NoActivity;
            // The loop runs backwards so that removing an entry does not shift the ones still to
            // be checked.
            for (int i = uiControler.ActivatedModuleEntry.Count - 1; i >= 0; i--)
            {
                ModuleEntry activeEntry = uiControler.ActivatedModuleEntry[i];

                if (activeEntry.GetPnDSystem() == system)
                {
                    uiControler.ActivatedModuleEntry.Remove(activeEntry);
                }
            }

            // The optional entry is added only after that system's old entries have been removed,
            // so it ends up as the system's only activated entry.
            if (moduleEntry != null)
            {
                uiControler.ActivatedModuleEntry.Add(moduleEntry);
            }

            // Error wins over Activity: the first active system whose device is in error sets
            // Error and the fault flag and ends the method. Idle systems are not checked for
            // device errors. For example, with one running system and one stopped system in error,
            // the result is Activity and the fault flag is cleared.
            foreach (PnDSystem tempSystem in Systems)
            {
                // The idle states (Undefined, NoActivity, Stopped, Disconnected, TestModus: a device
                // connected and idle) and Count count as no activity. Any other state (running, a
                // NanoJ program, autosetup, an update, an error) sets Activity.
                if (tempSystem.State is not (SystemState.Undefined or SystemState.NoActivity or SystemState.Stopped
                    or SystemState.Disconnected or SystemState.TestModus or SystemState.Count))
                {
                    State = ProjectState.Activity;

                    if (tempSystem.DeviceIsInError)
                    {
                        State = ProjectState.Error;
                        uiControler.IsSystemFault = true;
                        return;
                    }
                }
            }
            uiControler.IsSystemFault = false;
        }

        public void EmergencyStopActivated()
        {
            // The flag is true only while the stop is being passed on, so items can check it on
            // the project during their own handling.
            EmergencyStopIsActive = true;
            var emergencyStoppables = GetAllItems()
                .OfType<interfaces.IEmergencyStoppable>()
                .ToList();

            // The project is taken out of its own list so that this method does not call itself
            // again.
            emergencyStoppables.Remove(this);

            foreach (interfaces.IEmergencyStoppable item in emergencyStoppables)
            {
                item.EmergencyStopActivated();
            }

            EmergencyStopIsActive = false;
        }

        /// <summary>
        /// Lets every item react to the ID through Select, then marks each ancestor of the matched
        /// item as selected and returns them from the root down.
        /// </summary>
        public List<ItemViewModel> ChangeSelectedItem(Guid id)
        {
            ItemViewModel? changedItem = null;

            foreach (ItemViewModel item in GetAllItems().ToList())
            {
                // If several items return true, the last one found wins.
                if (item.Select(id))
                {
                    changedItem = item;
                }
            }

            ItemViewModel? parent = changedItem != null ? changedItem.Parent as ItemViewModel : null;
            List<ItemViewModel> changedItems = new List<ItemViewModel>();

            // Each parent is put at the front, so for an item C under B under A the result is A
            // then B; the matched item itself is not in the list.
            while (parent != null)
            {
                changedItems.Insert(0, parent);

                parent = parent.Parent as ItemViewModel;
            }

            changedItems.ForEach((i) => { i.IsSelected = true; });

            return changedItems;
        }

        public ICollection<ModuleEntry> GetAllParents(dataentries.DataEntryBase dataEntry)
        {
            List<ModuleEntry> parents = new List<ModuleEntry>();

            // A module entry counts as a parent when its own DataEntry has the same ID as the
            // given entry, or when its DataEntries list contains that entry.
            parents.AddRange(ModuleEntries.Where((m) => (m.DataEntry != null && m.DataEntry.ID == dataEntry.ID) || m.DataEntries.Contains(dataEntry)));

            return parents;
        }

        /// <summary>
        /// The argument is not used; each system is checked against the device dictionary of its
        /// own device.
        /// </summary>
        public override void DataEntriesToODCheck(od.ObjectDictionary? objectDictionary)
        {
            foreach (PnDSystem pnDSystem in Systems)
            {
                pnDSystem.DataEntriesToODCheck(pnDSystem.SystemDevice.DeviceDictionary);
            }
        }

        /// <summary>
        /// Releases the resources
        /// </summary>
        /// <param name="disposing">Specification whether the object is disposed by an explicit call or not</param>
        /// <returns>True if it is the first call to the disposing otherwise false</returns>
        public override bool Dispose(bool disposing)
        {
            // A second call returns false and does nothing, so disposing twice is harmless.
            if (Disposed)
            {
                return false;
            }

            if (disposing)
            {
                // Systems is read before oscilloscopes and the data object are cleared, because it
                // depends on the children that are still present at this point.
                Systems.ToList().ForEach((PnDSystem s) =>
                {
                    s.PropertyChanged -= this.OnSystemPropertyChanged;
                });
                PropertyChangedPublisher.RemoveSubscribers(oscilloscopes);
                if (oscilloscopes != null)
                {
                    foreach (dataentries.OscilloscopeSettingsDataEntry o in oscilloscopes)
                    {
                        o.Dispose();
                    }
                }

                // The CurrentSystem setter always accepts null, so the current system is cleared
                // without any check against Systems.
                CurrentSystem = null;
                oscilloscopes = null;
                _dataObject = null;
            }

            return base.Dispose(disposing);
        }

        #endregion

        #region Eventhandling

        /// <summary>
        /// The system has changed
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event argument</param>
        private void OnSystemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Because Systems builds a new collection on each read, this notification makes
            // bindings fetch it again with the changed values.
            OnPropertyChanged(nameof(Systems));
        }
        private ObservableCollection<KeyValuePair<object, string>> GetSystemNames()
        {
            // Each pair uses the system's ID as the key and its Name as the text shown in a
            // combobox.
            ObservableCollection<KeyValuePair<object, string>> systemNames = new ObservableCollection<KeyValuePair<object, string>>();

            foreach (PnDSystem system in Systems)
            {
                systemNames.Add(new KeyValuePair<object, string>(system.ID, system.Name));
            }

            return systemNames;
        }

        private ObservableCollection<dataentries.OscilloscopeSettingsDataEntry> GetOscilloscopes()
        {
            // Creates an empty cache and fills it from the systems.
            if ((oscilloscopes == null) && !Disposed)
            {
                oscilloscopes = new ObservableCollection<OscilloscopeSettingsDataEntry>();
                UpdateOscilloscopes();
            }

            return oscilloscopes;
        }

        private void UpdateOscilloscopes()
        {
            if (oscilloscopes != null)
            {
                // Project-level entries are kept only if they are already in the cached list and
                // still direct children. They are then put after every system's oscilloscopes, so
                // the order is system oscilloscopes first, then project ones.
                List<OscilloscopeSettingsDataEntry> projectOscilloscopes = oscilloscopes.Where(o => Siblings.OfType<OscilloscopeSettingsDataEntry>().Contains(o)).ToList();
                oscilloscopes.Clear();
                // After disposal the list is left empty.
                if (!Disposed)
                {
                    foreach (PnDSystem system in Siblings.OfType<PnDSystem>())
                    {
                        ReadOnlyObservableCollection<dataentries.OscilloscopeSettingsDataEntry> collection = system.Oscilloscopes;
                        ((System.Collections.Specialized.INotifyCollectionChanged)collection).CollectionChanged -= OnSystemOscilloscopesCollectionChanged;
                        ((System.Collections.Specialized.INotifyCollectionChanged)collection).CollectionChanged += OnSystemOscilloscopesCollectionChanged;
                        foreach (dataentries.OscilloscopeSettingsDataEntry child in collection)
                        {
                            oscilloscopes.Add(child);
                        }
                    }

                    foreach (OscilloscopeSettingsDataEntry projectOscilloscope in projectOscilloscopes)
                    {
                        oscilloscopes.Add(projectOscilloscope);
                    }
                }
            }
        }

        private void OnSystemOscilloscopesCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            _ = (System.Collections.Specialized.NotifyCollectionChangedAction.Add == e.Action) && (e.NewItems != null);
        }

        private void SystemsChanged()
        {
            // Every structural change to the systems raises a Systems notification and marks the
            // project as modified.
            OnPropertyChanged(nameof(Systems));
            IsModified = true;
        }

        #endregion
    }
}
