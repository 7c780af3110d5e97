/*
 * Represents one system of a project as a tree node and stores it as a SystemDataItem: the
 * DataObject getter fills that item from the child nodes, and the setter rebuilds the children
 * from it. The node holds a device descriptor, a compressed object dictionary and a few filter
 * strings. A connected ISystemDevice drives the system state: connecting moves it to TestModus,
 * disconnecting moves it to Undefined, and each change is passed to the owning PnDProject.
 * Children are expected in the order oscilloscope settings, monitoring modules, module groups,
 * modules, which the Insert methods rely on when they compute tree indices. Weakly held listeners
 * are told when the descriptor's properties change, so they can re-read the CANopen node id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using lanbenia.pnds.model;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.model.persistance.tree.module;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree.shared;
using lanbenia.techbase.filesystem;
using lanbenia.wpfbase.interfaces;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.wpfbase.ioc;
using Serilog;
using lanbenia.pnds.model.persistance;
using System.Windows;

namespace lanbenia.pnds.service.tree
{
    /// <summary>
    /// Fields marked NonSerialized are excluded from binary serialization, so the device, sampling
    /// context, error flags, caches and listener list are runtime state only and start empty after
    /// deserialization.
    /// </summary>
    [Serializable]
    public class PnDSystem : PnDProjectDataStructure, ICanOpenNodeIdProvider
    {
        /// <summary>
        /// Mask for bit 0 of the NanoJ status word; a status of 5 (binary 101) has the bit set and
        /// counts as running, while 4 (binary 100) does not.
        /// </summary>
        private const int NanoJStatusRunningBit = 1;
        /// <summary>
        /// Resolved from the IoC container when the instance is constructed; GetRequiredService
        /// throws if no IClipboardService is registered, so the container must be set up before any
        /// PnDSystem is created.
        /// </summary>
        private readonly IClipboardService _clipboard = IocHandler.Instance.ServiceProvider.GetRequiredService<IClipboardService>();
        #region private member

        /// <summary>
        /// Holds weak references, so being subscribed does not keep a listener's delegate alive;
        /// Subscribe removes entries whose target has been collected.
        /// </summary>
        [NonSerialized]
        readonly LinkedList<WeakReference<Action>> canOpenNodeIdChangeListiners = [];

        /// <summary>
        /// Shared by every instance and incremented by each constructor call, so the first system
        /// created gets reference 1.
        /// </summary>
        private static uint referenceCounter;
        private readonly uint reference;

        /// <summary>
        /// Undefined is the state IsHolderHardwareConnectivity treats as having no hardware
        /// connectivity.
        /// </summary>
        private SystemState state = SystemState.Undefined;
        private bool _isUsedInOscilloscope;

        [NonSerialized] private ISystemDevice systemDevice;
        [NonSerialized] private ISystemSamplingContext samplingContext;
        [NonSerialized] private bool _deviceIsInError;
        /// <summary>
        /// Last running value seen by OnNanoJStatusChanged, so IsNanoJProgramRunning is announced
        /// only when the running bit flips.
        /// </summary>
        [NonSerialized] private bool _wasNanoJProgramRunning;
        /// <summary>
        /// Always assign through DeviceDecriptor so the PropertyChanged handler moves with the
        /// value.
        /// </summary>
        private DeviceDescriptor deviceDecriptor;

        [NonSerialized]
        private ObservableCollection<KeyValuePair<object, string>> otherSystemNamesAndCurrent;

        [NonSerialized]
        private ReadOnlyObservableCollection<KeyValuePair<object, string>> otherSystemNamesAndCurrentReadOnly;

        /// <summary>
        /// Filled once from Siblings by GetOscilloscopes and not refreshed afterwards.
        /// </summary>
        [NonSerialized]
        private ObservableCollection<OscilloscopeSettingsDataEntry> oscilloscopes;

        [NonSerialized]
        private ReadOnlyObservableCollection<OscilloscopeSettingsDataEntry> oscilloscopesReadOnly;

        /// <summary>
        /// The live store behind ObjectDictionalry and the filter properties, not just a snapshot;
        /// those properties read and write it directly.
        /// </summary>
        private SystemDataItem _dataObject = new SystemDataItem();
        #endregion

        static PnDSystem()
        {
            // Runs once before the type is first used and registers OscilloscopeSettingsDataEntry
            // as a persistent type contained by PnDSystem.
            TreeDataStructute.RegisterContainerOfPersistentObject(typeof(PnDSystem), typeof(OscilloscopeSettingsDataEntry));
        }

        #region Constructor

        public PnDSystem()
        {
            // Pre-increment, so numbering starts at 1 rather than 0.
            reference = ++referenceCounter;

            // Goes through the property setter so the new descriptor's PropertyChanged is hooked
            // from the start.
            DeviceDecriptor = new DeviceDescriptor();
        }

        #endregion Constructor
        #region IPersistable implementation
        [XmlIgnore]
        public override DataItem DataObject
        {
            get
            {
                // Every read rebuilds the item from the current children before returning it.
                WriteDataItem(_dataObject);
                return _dataObject;
            }
            set
            {
                // Throws InvalidCastException unless the value is a SystemDataItem; ReadDataItem
                // then adds child nodes from it.
                _dataObject = (SystemDataItem)value;
                ReadDataItem(_dataObject);
            }
        }

        /// <summary>
        /// Always fills _dataObject, whatever item is passed; item is only handed on to the base
        /// class at the end.
        /// </summary>
        public void WriteDataItem(DataItem item)
        {
            var itemAsSystemDataItem = (SystemDataItem)_dataObject;
            itemAsSystemDataItem.DeviceDescriptor = (lanbenia.pnds.model.persistance.shared.DeviceDescriptorDataItem)DeviceDecriptor.DataObject;

            // SnapIn is created on the first write if missing; the four lists below are replaced
            // on every call, so repeated writes do not accumulate entries.
            _dataObject.SnapIn ??= new();
            _dataObject.SnapIn.OscilloscopeSettings = [];
            _dataObject.SnapIn.MonitoringDataItem = [];
            _dataObject.ModuleGroups = [];
            _dataObject.Modules = [];
            // ObjectDictionalry reads this same field, so this line leaves the bytes unchanged.
            _dataObject.ObjectDictionary = ObjectDictionalry;

            // Siblings are visited in tree order and the first matching type decides the list, so
            // each list keeps the relative order of its nodes.
            foreach (ITreeNode<ItemViewModel> node in Siblings)
            {
                if (node is OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry)
                {
                    _dataObject.SnapIn.OscilloscopeSettings.Add(oscilloscopeSettingsDataEntry.DataObject as OscilloscopeSettingsDataItem);
                }
                else if (node is PnDMonitoringModule monitoringModule)
                {
                    _dataObject.SnapIn.MonitoringDataItem.Add(monitoringModule.DataObject as MonitoringDataItem);
                }
                else if (node is PnDModulesGroup moduleGroup) // not all, but one at the time
                {
                    _dataObject.ModuleGroups.Add(moduleGroup.DataObject as ModulesGroupDataItem);
                }
                else if (node is PnDModule module) // not all, but one at the time
                {
                    _dataObject.Modules.Add(module.DataObject as ModuleDataItem);
                }
                else if (node is BlobDataEntry)
                {
                    // Logged once for each blob entry met; nothing is written for it.
                    Log.Information("Blob entries are now directly integrated into data objects and can be skipped.");
                }
                else
                {
                    // An unknown child type aborts the write, leaving the lists filled only up to
                    // that node.
                    throw new ArgumentException("Illegal format");
                }
            }
            // Runs after this class has filled its own part of the item.
            base.WriteDataItem(item);
        }


        public void ReadDataItem(DataItem item)
        {
            // The base part is read first; the descriptor, object dictionary and child nodes
            // follow.
            base.ReadDataItem(item);
            var systemDataItem = (SystemDataItem)_dataObject;
            // Assigning DataObject loads the descriptor's content into the existing
            // DeviceDescriptor, so the PropertyChanged hook set in the constructor stays in place.
            DeviceDecriptor.DataObject = systemDataItem.DeviceDescriptor;
            ObjectDictionalry = systemDataItem.ObjectDictionary;

            // SnapIn or its monitoring list may be null in stored data; in that case no monitoring
            // modules are added.
            if (_dataObject.SnapIn != null && (_dataObject.SnapIn.MonitoringDataItem != null))
            {
                foreach (MonitoringDataItem monitoringDataItem in _dataObject.SnapIn.MonitoringDataItem)
                {
                    // Children are appended as monitoring modules, then module groups, then
                    // modules, matching the order the Insert methods assume.
                    AddNode(new PnDMonitoringModule { DataObject = monitoringDataItem });
                }
            }
            foreach (ModulesGroupDataItem modulesGroupItem in systemDataItem.ModuleGroups)
            {
                AddNode(new PnDModulesGroup { DataObject = modulesGroupItem });
            }
            foreach (ModuleDataItem moduleDataItem in systemDataItem.Modules)
            {
                AddNode(new PnDModule { DataObject = moduleDataItem });
            }
        }
        #endregion IPersistable implementation

        #region properties

        /// <summary>
        /// Descriptior of the device. Homing, Feed, Travel distance etc.
        /// </summary>
        [XmlElement]
        public DeviceDescriptor DeviceDecriptor
        {
            get => deviceDecriptor;
            set
            {
                // Detaching from the old descriptor ensures only the current one triggers node-id
                // notifications; null is allowed on either side.
                if (deviceDecriptor != null)
                {
                    deviceDecriptor.PropertyChanged -= DeviceDecriptorPropertyChanged;
                }
                deviceDecriptor = value;
                if (deviceDecriptor != null)
                {
                    deviceDecriptor.PropertyChanged += DeviceDecriptorPropertyChanged;
                }
            }
        }

        private void DeviceDecriptorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of "Properties" notifies listeners; they are called synchronously in
            // subscription order, and dead references are skipped here but not removed.
            if (e.PropertyName == "Properties")
            {
                // Notify listeners
                foreach (var listinerRef in canOpenNodeIdChangeListiners)
                {
                    if (listinerRef.TryGetTarget(out Action listiner))
                    {
                        listiner();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the value indicating if the hardware device of the
        /// system is in error state or not. If the hardware device is in error
        /// state the attribute value will be true else false.
        /// </summary>
        [XmlIgnore]
        public bool DeviceIsInError
        {
            get => _deviceIsInError;
            set
            {
                // Setting the same value does nothing, so errors are reported only on a
                // false-to-true transition.
                if (_deviceIsInError != value)
                {
                    _deviceIsInError = value;
                    if (_deviceIsInError == true)
                    {
                        // Reporting goes through the project service; failures are logged inside
                        // ReportDeviceErrors, so the change notification below is still raised.
                        ReportDeviceErrors();
                    }
                    else if (State != SystemState.Error && !IsNanoJProgramRunning)
                    {
                        // The device error is cleared only when the system is not in the Error
                        // state and no NanoJ program is running; with no device attached nothing
                        // is cleared.
                        SystemDevice?.ClearDeviceError();
                    }
                    OnPropertyChanged(nameof(DeviceIsInError));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a NanoJ program is currently running.
        /// Evaluates the NanoJ status word: bit 0 = "NanoJ program running".
        /// Returns false if the SystemDevice is not connected or status is unavailable.
        /// </summary>
        [XmlIgnore]
        public bool IsNanoJProgramRunning =>
            IsRunningNanoJStatus(SystemDevice?.NanoJStatus ?? -1);

        /// <summary>
        /// Holds the compressed bytes produced by SetObjectDicitionary;
        /// GetObjectDicitionaryAsByteArray decompresses them. The setter always notifies and does
        /// not set IsModified.
        /// </summary>
        [XmlElement]
        public byte[] ObjectDictionalry
        {
            get => _dataObject.ObjectDictionary;
            set
            {
                _dataObject.ObjectDictionary = value;
                OnPropertyChanged(nameof(ObjectDictionalry));
            }
        }

        [XmlIgnore]
        public ObservableCollection<PnDModulesGroup> ModulesGroups
        {
            // A new snapshot collection on every read; adding to it or removing from it does not
            // change the tree.
            get => new ObservableCollection<PnDModulesGroup>(GetAllItems().OfType<PnDModulesGroup>());
        }

        [XmlIgnore]
        public ObservableCollection<PnDModule> Modules
        {
            // Filters GetAllItems, while SiblingModules below filters Siblings, the same set of
            // children that WriteDataItem persists.
            get => new ObservableCollection<PnDModule>(GetAllItems().OfType<PnDModule>());
        }

        [XmlIgnore]
        public bool IsDeviceMatchOD { get; set; }


        [XmlIgnore]
        public ObservableCollection<PnDModule> SiblingModules
        {
            get => new ObservableCollection<PnDModule>(Siblings.OfType<PnDModule>());
        }


        [XmlIgnore]
        public ObservableCollection<PnDPropertiesGroup> Groups
        {
            get
            {
                var list = new ObservableCollection<PnDPropertiesGroup>();

                // Returns an empty collection once the system has been disposed.
                if (!Disposed)
                {
                    foreach (var item in GetAllItems())
                    {
                        if (item is PnDPropertiesGroup group)
                        {
                            list.Add(group);
                        }
                    }
                }
                return list;
            }
        }

        [XmlIgnore]
        public override ObservableCollection<ModuleEntry> ModuleEntries
        {
            get
            {
                var list = new ObservableCollection<ModuleEntry>();
                // No disposal check here; the result is a fresh snapshot on each access.
                foreach (var item in GetAllItems())
                {
                    if (item is ModuleEntry moduleEntry)
                    {
                        list.Add(moduleEntry);
                    }
                }
                return list;
            }
        }

        [XmlIgnore]
        public ObservableCollection<PnDMonitoringModule> MonitoringModules
        {
            get
            {
                return new ObservableCollection<PnDMonitoringModule>(GetAllItems().OfType<PnDMonitoringModule>().ToList());
            }
        }

        [XmlIgnore]
        public ReadOnlyObservableCollection<KeyValuePair<object, string>> OtherSystemNamesAndCurrent
        {
            get
            {
                // The wrapper is built once; its list is refilled from the project's system names
                // on every access, so systems added, removed or renamed since show up. After
                // disposal the last list is returned as it is.
                if (!Disposed)
                {
                    ObservableCollection<KeyValuePair<object, string>> names = GetOtherSystemNamesAndCurrent();
                    // The wrapper is bound to the first list instance; because
                    // GetOtherSystemNamesAndCurrent refills that same instance, the wrapper stays
                    // valid.
                    otherSystemNamesAndCurrentReadOnly ??= new ReadOnlyObservableCollection<KeyValuePair<object, string>>(names);
                }

                return otherSystemNamesAndCurrentReadOnly;
            }
        }

        [XmlIgnore]
        public ReadOnlyObservableCollection<OscilloscopeSettingsDataEntry> Oscilloscopes
        {
            get
            {
                // Built once on first access and left unbuilt after disposal, in which case null
                // is returned.
                if (oscilloscopesReadOnly == null && !Disposed)
                    oscilloscopesReadOnly = new ReadOnlyObservableCollection<OscilloscopeSettingsDataEntry>(GetOscilloscopes());

                return oscilloscopesReadOnly;
            }
        }

        [XmlIgnore]
        public override ObservableCollection<DataEntryBase> DataEntries
        {
            get
            {
                var list = new ObservableCollection<DataEntryBase>();

                foreach (var item in GetAllItems())
                {
                    // Blob entries are left out of the data entries.
                    if (item is DataEntryBase srd && srd.DataEntryType != DataEntryType.Blob)
                    {
                        list.Add(srd);
                    }
                }

                return list;
            }
        }

        [XmlIgnore]
        public PnDProject ProjectOwner => Container as PnDProject;


        [XmlIgnore]
        public ISystemDevice SystemDevice
        {
            get => systemDevice;
            set
            {
                // Assigning the device already held does nothing.
                if (systemDevice != value)
                {
                    if (systemDevice != null)
                    {
                        systemDevice.PropertyChanged -= OnSystemDevicePropertyChanged;
                        systemDevice.NanoJStatusChanged -= OnNanoJStatusChanged;
                    }

                    // The state drops to Undefined, and the project is updated, before the new
                    // device is stored; a connected new device therefore passes through Undefined
                    // and then TestModus.
                    SetSystemState(SystemState.Undefined);
                    systemDevice = value;

                    if (systemDevice != null)
                    {
                        // Data entries are checked against the new device's dictionary before its
                        // events are subscribed.
                        DataEntriesToODCheck(SystemDevice.DeviceDictionary);
                    }
                    DataEntriesToDeviceODCheck();

                    if (systemDevice != null)
                    {
                        // Handlers are attached only after the checks, and the old device's
                        // handlers were removed above, so only the current device raises events
                        // here.
                        systemDevice.PropertyChanged += OnSystemDevicePropertyChanged;
                        systemDevice.NanoJStatusChanged += OnNanoJStatusChanged;
                    }

                    OnPropertyChanged(nameof(SystemDevice));

                    // Only a device that is already connected moves the system to TestModus;
                    // otherwise it stays Undefined until IsConnectedAny changes.
                    if (systemDevice != null && systemDevice.IsConnectedAny)
                    {
                        SetSystemState(SystemState.TestModus);
                    }
                }
            }
        }

        public event NanoJStatusChangedHandler NanoJStatusChanged;

        /// <summary>
        /// Forwards the device event and tracks the running bit.
        /// </summary>
        void OnNanoJStatusChanged(lanbenia.pnds.service.comm.NanoJStatusChangedEventArgs eventArgs)
        {
            // Events from any device other than the current one are ignored.
            if (systemDevice == eventArgs.systemDevice)
            {
                // Subscribers get the event before IsNanoJProgramRunning is announced.
                NanoJStatusChanged?.Invoke(eventArgs);

                bool programRunning = IsRunningNanoJStatus(eventArgs.NanoJStatus);
                if (programRunning != _wasNanoJProgramRunning)
                {
                    _wasNanoJProgramRunning = programRunning;
                    SynchronousOnPropertyChanged(nameof(IsNanoJProgramRunning));
                }
            }
        }

        /// <summary>
        /// The positive check matters: -1, used for "no device", has every bit set in two's
        /// complement and would otherwise count as running. For example, 1 and 3 return true, while
        /// 2, 0 and -1 return false.
        /// </summary>
        private static bool IsRunningNanoJStatus(int nanoJStatus)
        {
            return nanoJStatus > 0 && (nanoJStatus & NanoJStatusRunningBit) != 0;
        }

        [XmlIgnore]
        public ISystemSamplingContext SamplingContext
        {
            get => samplingContext;
            set
            {
                // Notifies only on a real change; the context is disposed along with the system.
                if (samplingContext != value)
                {
                    samplingContext = value;
                    OnPropertyChanged(nameof(SamplingContext));
                }
            }
        }


        [XmlIgnore]
        public SystemState State
        {
            get => state;
            set
            {
                if (state != value)
                {
                    // Connectivity is sampled before and after the change, and
                    // HardwareConnectivityChanged is raised only when it flips, with the new
                    // value.
                    IHardwareConnectivity connectivity = GetHardwareConnectivity(false);
                    bool hardwareConnectivityBeforeChange = connectivity != null && HardwareConnectivityPropertyChangedPublisher.IsHardwareConnectivity(connectivity);
                    state = value;
                    // The State notification is raised synchronously, before any connectivity
                    // change is reported.
                    SynchronousOnPropertyChanged(nameof(State));
                    if (connectivity != null && HardwareConnectivityPropertyChangedPublisher.IsHardwareConnectivity(connectivity) != hardwareConnectivityBeforeChange)
                    {
                        HardwareConnectivityChanged(!hardwareConnectivityBeforeChange);
                    }
                }
            }
        }

        [XmlIgnore]
        public bool IsUsedInOscilloscope
        {
            get
            {
                // The flag is cleared lazily once the device reports disconnected. Without a
                // device the flag is left as it is.
                if (_isUsedInOscilloscope && SystemDevice?.IsDisconnected == true)
                {
                    _isUsedInOscilloscope = false;
                }
                return _isUsedInOscilloscope;
            }
            set
            {
                // The setter notifies even when the value is unchanged.
                _isUsedInOscilloscope = value;
                OnPropertyChanged(nameof(IsUsedInOscilloscope));
            }
        }

        [XmlElement]
        public string CompatibleDevicesFilter
        {
            get => _dataObject.CompatibleDevicesFilter;
            set
            {
                // Like the two filters below, this writes straight into the data item, marks the
                // system modified and notifies only when the value actually changes.
                if (_dataObject.CompatibleDevicesFilter != value)
                {
                    _dataObject.CompatibleDevicesFilter = value;
                    IsModified = true;
                    OnPropertyChanged(nameof(CompatibleDevicesFilter));
                }
            }
        }

        [XmlElement]
        public string CompatibleFirmwaresFilter
        {
            get => _dataObject.CompatibleFirmwaresFilter;
            set
            {
                if (_dataObject.CompatibleFirmwaresFilter != value)
                {
                    _dataObject.CompatibleFirmwaresFilter = value;
                    IsModified = true;
                    OnPropertyChanged(nameof(CompatibleFirmwaresFilter));
                }
            }
        }

        [XmlElement]
        public string DocumentViewerTarget
        {
            get => _dataObject.DocumentViewerTarget;
            set
            {
                if (_dataObject.DocumentViewerTarget != value)
                {
                    _dataObject.DocumentViewerTarget = value;
                    IsModified = true;
                    OnPropertyChanged(nameof(DocumentViewerTarget));
                }
            }
        }
        #endregion properties

        #region Interface IHardwareConnectivityHolder
        public bool IsHolderHardwareConnectivity()
        {
            // Every state other than Undefined, such as TestModus, Running or Error, counts as
            // holding connectivity.
            return !state.Equals(SystemState.Undefined);
        }
        #endregion

        #region methods

        public void AddModule(PnDModule module)
        {
            // Appends at the end of the children, without the offset logic of InsertModule.
            AddTreeNode(module);
        }

        /// <summary>
        /// insert a Module at a specific index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="module"></param>
        public void InsertModule(int index, PnDModule module)
        {
            // PositionNo stores the index among modules; the tree index adds every node kind that
            // precedes modules. For example, index 0 with 1 oscilloscope, 2 monitoring modules and
            // 1 group inserts at tree index 4.
            module.PositionNo = index;
            int newIndex = index + Oscilloscopes.Count() + MonitoringModules.Count() + ModulesGroups.Count();

            InsertTreeNode(newIndex, module);
        }

        public void AddActualValue(DataEntryBase actualValue)
        {
            AddTreeNode(actualValue);
        }

        public void AddMonitoringModule(PnDMonitoringModule module)
        {
            // MonitoringModules is computed on each read, so its change is announced explicitly
            // after adding or removing.
            AddTreeNode(module);
            OnPropertyChanged(nameof(MonitoringModules));
        }

        public void RemoveMonitoringModule(PnDMonitoringModule module)
        {
            RemoveNode(module);
            OnPropertyChanged(nameof(MonitoringModules));
        }

        /// <summary>
        /// insert a module at a specific index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="module"></param>
        public void InsertActualValuesGroup(int index, PnDMonitoringModule module)
        {
            // Monitoring modules follow only the oscilloscope settings, so index 1 with 2
            // oscilloscopes inserts at tree index 3.
            module.PositionNo = index;
            int newIndex = index + Oscilloscopes.Count();

            InsertTreeNode(newIndex, module);
        }

        public void RemoveActualValuesGroup(PnDMonitoringModule module)
        {
            RemoveNode(module);
        }

        public void SetObjectDicitionary(string objectDicitionary, string odName)
        {
            // The text is stored as UTF-8 and then compressed by the byte overload.
            byte[] odBytes = Encoding.UTF8.GetBytes(objectDicitionary);

            SetObjectDicitionary(odBytes);

            // The matching check runs after the new dictionary is stored.
            CheckDeviceOdMatching();
        }

        public void SetObjectDicitionary(byte[] objectDicitionary)
        {
            if (objectDicitionary != null)
            {
                // Stored compressed; a null argument clears the dictionary.
                ObjectDictionalry = objectDicitionary.Zip();
            }
            else
            {
                ObjectDictionalry = null;
            }
        }

        /// <summary>
        /// Returns null when no dictionary is stored; otherwise the bytes are decompressed and
        /// decoded as UTF-8, reversing SetObjectDicitionary(string, ...).
        /// </summary>
        public string GetObjectDicitionaryAsString()
        {
            byte[] objectDictionaryAsByteArray = GetObjectDicitionaryAsByteArray();

            if (objectDictionaryAsByteArray == null)
                return null;

            return Encoding.UTF8.GetString(objectDictionaryAsByteArray);
        }

        public byte[] GetObjectDicitionaryAsByteArray()
        {
            if (ObjectDictionalry != null)
            {
                return ObjectDictionalry.Unzip();
            }

            return null;
        }

        public void AddModulesGroup(PnDModulesGroup group)
        {
            AddTreeNode(group);
        }

        /// <summary>
        /// Inserts the specified group at the specified index.
        /// </summary>
        /// <param name="index">The index at which the group should be inserted.</param>
        /// <param name="group">The group to be inserted.</param>
        public void InsertModulesGroup(int index, PnDModulesGroup group)
        {
            // Groups follow the oscilloscope settings and monitoring modules, so index 2 with 1 of
            // each inserts at tree index 4.
            group.PositionNo = index;
            int newIndex = index + Oscilloscopes.Count() + MonitoringModules.Count();

            InsertTreeNode(newIndex, group);
        }

        public PnDProject GetPnDProject()
        {
            // The cast throws if Parent is not a PnDProject; a null Parent returns null.
            return (PnDProject)Parent ?? null;
        }

        public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = false)
        {
            // Fills the given target if one is passed, otherwise a new system.
            var newItem = (PnDSystem)itemViewModel ?? new PnDSystem();
            newItem = (PnDSystem)base.Clone(newItem, newID);
            // Descriptor properties are appended to whatever the target's descriptor already
            // holds.
            newItem.DeviceDecriptor.Properties.AddRange(DeviceDecriptor.Properties);
            // The byte array is copied, so the clone does not share the stored dictionary with the
            // original.
            newItem.ObjectDictionalry = ObjectDictionalry?.Clone() as byte[];
            // The clone starts detached from any device; if its device was already null, the
            // setter does nothing.
            newItem.SystemDevice = null;
            return newItem;
        }

        public void SetSystemState(SystemState newState)
        {
            State = newState;
            // The project is told about the change without a triggering module entry.
            GetPnDProject()?.SetProjectState(this, null);
        }

        public void SetSystemState(ComplexModuleEntry moduleEntry, SystemState newState)
        {
            // Every complex module entry except the one that triggered the change is updated.
            var entriesToUpdate = GetAllItems().OfType<ComplexModuleEntry>().ToList();
            entriesToUpdate.Remove(moduleEntry);

            if (newState.Equals(SystemState.Running) || newState.Equals(SystemState.Error))
            {
                // In Running or Error, jog mode entries keep their current editability. For
                // example, with Running, the triggering entry and all jog entries are left as they
                // are and every other entry is locked.
                entriesToUpdate.RemoveAll(cme => cme is JogModeModuleEntry);
            }

            if (newState == SystemState.TestModus)
            {
                // Only TestModus makes the entries editable; every other state makes them
                // read-only.
                entriesToUpdate.ForEach(cme => cme.IsEditable = true);
            }
            else
            {
                entriesToUpdate.ForEach(cme => cme.IsEditable = false);
            }

            State = newState;
            GetPnDProject().SetProjectState(this, moduleEntry);
        }

        public ICollection<ModuleEntry> GetAllParents(DataEntryBase dataEntry)
        {
            // Matches by data entry ID rather than by reference; returns an empty list when no
            // module entry points at it.
            return ModuleEntries.Where(m => m.DataEntry != null && m.DataEntry.ID.Equals(dataEntry.ID)).ToList();
        }

        /// <summary>
        /// Called when the instance should dispose of its resoures.
        /// </summary>
        /// <param name="disposing">
        /// True when <see cref="IDisposable.Dispose"/> has explicitly been called (never true for a destructor call).
        /// </param>
        /// <returns>
        /// True if the object has been disposed of, false if the object was already disposed of.
        /// </returns>
        public override bool Dispose(bool disposing)
        {
            // Check the _disposed flag and return false immediately if the instance has already been disposed of.
            if (Disposed)
            {
                return false;
            }

            // Release managed resoures here, but only if disposing is explicitly called.
            // This will be false if the method is called by the garbage collector (destructor call).
            if (disposing)
            {
                if (systemDevice != null)
                {
                    // The device is disconnected and its PropertyChanged handler removed before
                    // the reference is dropped.
                    systemDevice.Disconnect();
                    systemDevice.PropertyChanged -= OnSystemDevicePropertyChanged;
                    systemDevice = null;
                }

                if (oscilloscopes is not null)
                {
                    // Subscribers are removed before each oscilloscope entry is disposed.
                    PropertyChangedPublisher.RemoveSubscribers(oscilloscopes);
                    foreach (var oscilloscope in oscilloscopes)
                    {
                        oscilloscope.Dispose();
                    }
                    oscilloscopes = null;
                }

                samplingContext?.Dispose();
                samplingContext = null;

                if (oscilloscopesReadOnly is not null)
                {
                    // Subscribers attached through the read-only wrapper are removed separately
                    // from those of the inner collection.
                    PropertyChangedPublisher.RemoveSubscribers(oscilloscopesReadOnly);

                    foreach (var oscilloscope in oscilloscopesReadOnly)
                    {
                        oscilloscope.Dispose();
                    }

                    oscilloscopesReadOnly = null;
                }

                deviceDecriptor = null;
                // The persistence-backed properties read _dataObject, so they must not be used
                // after disposal.
                _dataObject = null;
            }

            // The base call sets the disposed state and returns true on this first disposal.
            return base.Dispose(disposing);
        }

        protected override void OnParentChanged()
        {
            base.OnParentChanged();

            // When the new parent is a project, that project recomputes its state with this system
            // included.
            GetPnDProject()?.SetProjectState(this, null);
        }

        private void ReportDeviceErrors()
        {
            try
            {
                // GetService returns null if IProjectService is not registered; the resulting
                // exception is caught and logged like any failure from the check.
                IocHandler.Instance.ServiceProvider.GetService<IProjectService>().CheckAndReportErrors(this);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to report the errors of the device of system {SystemName}", Name);
            }
        }

        private void OnSystemDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A connection moves the system to TestModus and re-checks dictionary matching; a
            // disconnection returns it to Undefined.
            if (e.PropertyName == nameof(ISystemDevice.IsConnectedAny))
            {
                if (SystemDevice.IsConnectedAny)
                {
                    SetSystemState(SystemState.TestModus);
                    CheckDeviceOdMatching();
                }
                else
                {
                    SetSystemState(SystemState.Undefined);
                }
            }

            // Handled independently of the branch above; a new device dictionary re-checks the
            // data entries.
            if (e.PropertyName == nameof(ISystemDevice.DeviceDictionary))
            {
                DataEntriesToODCheck(SystemDevice.DeviceDictionary);
            }
        }

        /// <summary>
        /// Mirrors Add, Remove and Replace changes of the project's system names into the local
        /// list; Move and Reset are ignored, and nothing happens before the list has been built.
        /// </summary>
        private void OnProjectSystemNamesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (otherSystemNamesAndCurrent == null)
                return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    int insertIndex = e.NewStartingIndex;
                    foreach (var item in e.NewItems)
                    {
                        KeyValuePair<object, string>? objectDescription = item as KeyValuePair<object, string>?;
                        // Inserts at the same indices as the source change, marking this system's
                        // own entry.
                        otherSystemNamesAndCurrent.Insert(insertIndex++, MakeCurrentObjectDescription(objectDescription.Value));
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        KeyValuePair<object, string>? objectDescription = item as KeyValuePair<object, string>?;
                        // Items are marked the same way before removal, so this system's marked
                        // entry compares equal and is found.
                        otherSystemNamesAndCurrent.Remove(MakeCurrentObjectDescription(objectDescription.Value));
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    int positionIndex = e.NewStartingIndex;
                    foreach (var item in e.NewItems)
                    {
                        KeyValuePair<object, string>? objectDescription = item as KeyValuePair<object, string>?;
                        // Replaced items overwrite the same positions, starting at
                        // NewStartingIndex.
                        otherSystemNamesAndCurrent[positionIndex++] = MakeCurrentObjectDescription(objectDescription.Value);
                    }
                    break;
            }
        }

        private void CheckDeviceOdMatching()
        {
        }

        private void DataEntriesToDeviceODCheck()
        {
        }

        private ObservableCollection<OscilloscopeSettingsDataEntry> GetOscilloscopes()
        {
            // Built once from the direct children; returns null after disposal if it was never
            // built.
            if (oscilloscopes is null && !Disposed)
            {
                var oscilloscopesList = Siblings.OfType<OscilloscopeSettingsDataEntry>();

                oscilloscopes = new ObservableCollection<OscilloscopeSettingsDataEntry>();

                foreach (OscilloscopeSettingsDataEntry oscilloscopeSettings in oscilloscopesList)
                {
                    oscilloscopes.Add(oscilloscopeSettings);
                }
            }
            return oscilloscopes;
        }

        private ObservableCollection<KeyValuePair<object, string>> GetOtherSystemNamesAndCurrent()
        {
            // The project's SystemNames is a new list on every read and never changes, so the
            // names are copied again on each call instead of following its changes.
            if (!Disposed)
            {
                PnDProject pnDProject = ProjectOwner;
                if (pnDProject != null)
                {
                    ObservableCollection<KeyValuePair<object, string>> systemNames = pnDProject.SystemNames;
                    if (systemNames != null)
                    {
                        otherSystemNamesAndCurrent ??= new ObservableCollection<KeyValuePair<object, string>>();
                        otherSystemNamesAndCurrent.Clear();
                        foreach (var systemName in systemNames)
                        {
                            otherSystemNamesAndCurrent.Add(MakeCurrentObjectDescription(systemName));
                        }
                    }
                }
            }

            return otherSystemNamesAndCurrent;
        }

        private KeyValuePair<object, string> MakeCurrentObjectDescription(KeyValuePair<object, string> objectDescription)
        {
            // A key that is not a Guid becomes null and never equals this system's ID.
            var idAsGuidOrNull = objectDescription.Key as Guid?;

            Guid currentID = ID;

            // Only this system's own entry is changed: its name gets the localized suffix in
            // parentheses, for example "Axis" becomes "Axis (suffix)". Every other entry is
            // returned unchanged.
            if (idAsGuidOrNull == currentID)
                return new KeyValuePair<object, string>(currentID, $"{objectDescription.Value} ({lanbenia.pnds.service.Properties.Resources.PnDSystem_CurrentSystemName_selected})");

            return objectDescription;
        }

        #endregion methods

        byte ICanOpenNodeIdProvider.CanOpenNodeId
        {
            get
            {
                // Without a descriptor the node id defaults to 1.
                if (deviceDecriptor == null)
                {
                    return 1;
                }

                string nodeID = deviceDecriptor["NodeID"];
                byte canOpenNodeId = 1;
                if (nodeID != null)
                {
                    // A failed parse sets the value to 0, which the range check then turns back
                    // into 1.
                    _ = byte.TryParse(nodeID, out canOpenNodeId);
                    // Valid CANopen node ids are 1 to 127. For example, "42" gives 42, "200"
                    // parses but is out of range and gives 1, and "300" or "abc" fail to parse and
                    // also give 1.
                    if (canOpenNodeId < 1 || canOpenNodeId > 127)
                    {
                        canOpenNodeId = 1;
                    }
                }
                return canOpenNodeId;
            }
        }

        void ICanOpenNodeIdProvider.Subscribe(ICanOpenNodeIdChangeListiner listiner)
        {
            // A null listener is rejected before the list is walked.
            if (listiner == null)
            {
                throw new ArgumentNullException("listiner");
            }
            var currentNode = canOpenNodeIdChangeListiners.First;

            while (currentNode != null)
            {
                // Delegate equality compares target and method, so subscribing the same handler
                // twice throws; collected entries are removed during the same walk.
                if (currentNode.Value.TryGetTarget(out Action action))
                {
                    if (action == listiner.CanOpenNodeIdChangeAction)
                    {
                        throw new ArgumentException(lanbenia.pnds.service.Properties.Resources.PnDSystem_Subscribe_Already_subscribed, "listiner");
                    }
                    currentNode = currentNode.Next;
                }
                else
                {
                    var deadNode = currentNode;
                    currentNode = currentNode.Next;
                    canOpenNodeIdChangeListiners.Remove(deadNode);
                }
            }

            // The weak reference holds the delegate object itself, so the entry lives only as long
            // as that delegate instance is reachable elsewhere.
            canOpenNodeIdChangeListiners.AddLast(new WeakReference<Action>(listiner.CanOpenNodeIdChangeAction));

        }

        void ICanOpenNodeIdProvider.Unsubscribe(ICanOpenNodeIdChangeListiner listiner)
        {
            if (listiner == null)
            {
                throw new ArgumentNullException("listiner");
            }

            // Removes the first live entry whose delegate equals the listener's; collected entries
            // are not pruned here.
            for (var currentNode = canOpenNodeIdChangeListiners.First; currentNode != null; currentNode = currentNode.Next)
            {
                var reference = currentNode.Value;
                if (reference.TryGetTarget(out Action action))
                {
                    if (action == listiner.CanOpenNodeIdChangeAction)
                    {
                        canOpenNodeIdChangeListiners.Remove(currentNode);
                        return;
                    }
                }
            }

            // Reached when no live entry matches, including when the listener's delegate has
            // already been collected.
            throw new ArgumentException(lanbenia.pnds.service.Properties.Resources.PnDSystem_Unsubscribe_Not_subscribed, "listiner");
        }

    }
}
