/*
 * Keeps one oscilloscope's configuration as a node in the project tree. It holds the sampling
 * interval and duration, the realtime, continuous and repetitive modes, the start and stop
 * triggers on object-dictionary addresses, and the channels to record. Property setters keep these
 * settings consistent: a stop option forces its trigger condition and duration, and derived flags
 * get their own change notifications. DataObject converts to and from an
 * OscilloscopeSettingsDataItem and splits channels into public and private lists according to the
 * object dictionary service. Channels are gathered lazily from the tree once structure building
 * has ended, and collection and channel events keep the enabled channels, view count,
 * collected-data flag and automatic duration current.
 */
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.core;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.model.persistance.tree.module;
using lanbenia.pnds.service.help;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.Properties;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.services.nanolib;
using lanbenia.techbase.general;
using lanbenia.techbase.interfaces;
using lanbenia.wpfbase.ioc;
using PnDComm.Constants;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Media;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.dataentries
{
    /// <summary>
    /// Runtime-only state (channel collections, selection, handlers, service reference) is
    /// NonSerialized. The XmlElement properties are the settings that the DataItem round-trip
    /// copies and that Validate checks one by one.
    /// </summary>
    [Serializable]
    public class OscilloscopeSettingsDataEntry : PnDProjectDataStructure, ISelfValidateData
    {
        /// <summary>
        /// Set between BeginBuildStructure and EndBuildStructure. While it is set,
        /// InitChannelDataEntries and GetChannelDataEntries return without creating anything, so
        /// channels are not gathered from a half-built tree.
        /// </summary>
        [NonSerialized]
        private bool _buildingStructure;

        /// <summary>
        /// Working list of this oscilloscope's channels. It stays null until GetChannelDataEntries
        /// builds it from the tree or ReadDataItem replaces it, and Dispose sets it back to null.
        /// </summary>
        [NonSerialized]
        private ObservableCollection<OscilloscopeChannelDataEntry> _channelDataEntries;

        /// <summary>
        /// Channels whose object-dictionary item is private, or, when loading, can no longer be
        /// found. WriteDataItem saves them as PrivateChannels. A channel can be in this list and in
        /// _channelDataEntries at the same time, for example after AddChannels or in admin mode.
        /// </summary>
        [NonSerialized]
        private ObservableCollection<OscilloscopeChannelDataEntry> _privateDataEntries = new ObservableCollection<OscilloscopeChannelDataEntry>();

        /// <summary>
        /// Read-only view that InitChannelDataEntries creates once. While it is still null,
        /// UpdateAutoDuration does nothing.
        /// </summary>
        [NonSerialized]
        private ReadOnlyObservableCollection<OscilloscopeChannelDataEntry> _channelDataEntriesReadOnly;

        [NonSerialized]
        private OscilloscopeChannelDataEntry _selectedChannel;

        /// <summary>
        /// True only while ClearCollectedData runs. It makes the per-channel HaveCollectedData
        /// notifications return early and silences the notification in UpdateHaveCollectedData.
        /// </summary>
        [NonSerialized]
        private bool _clearingCollectedData;

        /// <summary>
        /// Cached result of "does any channel report collected data". It is kept current by
        /// ChannelDataEntryPropertyChanged, UpdateHaveCollectedData and ClearCollectedData.
        /// </summary>
        [NonSerialized]
        private bool _haveCollectedData;

        /// <summary>
        /// Set through SetInteractiveBindChannelToAnotherHandler. While it is null,
        /// IsBindChannelToAnotherAvailable always reports false, so channel binding is disabled.
        /// </summary>
        [NonSerialized]
        private InteractiveBindChannelToAnother _interactiveBindChannelToAnotherHandler;

        /// <summary>
        /// Optional callback that runs when an interactive bind request finds no other unbound
        /// channel.
        /// </summary>
        [NonSerialized]
        private InteractiveNoOtherUnboundChannels _interactiveNoOtherUnboundChannelsHandler;

        /// <summary>
        /// One item instance reused for persistence. The DataObject getter overwrites it with the
        /// current state on every read.
        /// </summary>
        private OscilloscopeSettingsDataItem _dataObject = new OscilloscopeSettingsDataItem();

        /// <summary>
        /// The same value SetDefaultDuration restores for the Timed stop option when the duration
        /// is zero.
        /// </summary>
        private uint _duration = 60000;

        private ushort _interval = 50;

        private OscilloscopeOverlap _overlap = OscilloscopeOverlap.Stop;

        private bool _repetitive = true;

        private ODAddress _startTriggerAddress = new ODAddress();

        private OscilloscopeTriggerCondition _startTriggerCondition = OscilloscopeTriggerCondition.AlwaysTrue;

        private OscilloscopeStopOption _stopOption = OscilloscopeStopOption.Timed;

        private ODAddress _stopTriggerAddress = new ODAddress();

        /// <summary>
        /// Resolved from the IoC container when the object is constructed. GetRequiredService
        /// throws if the service is not registered.
        /// </summary>
        private readonly IProjectService _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();

        private readonly IPersistenceService _persistenceService = IocHandler.Instance.ServiceProvider.GetRequiredService<IPersistenceService>();
        
        [XmlIgnore]
        private IObjectDictionaryService _odService = IocHandler.Instance.ServiceProvider.GetRequiredService<IObjectDictionaryService>();

        /// <summary>
        /// Resolved lazily the first time Active is set to true, and released in Dispose.
        /// </summary>
        [NonSerialized]
        private IOscilloscopeService _oscilloscopeService;

        /// <summary>
        /// Cleared whenever the tree parents change.
        /// </summary>
        [NonSerialized]
        private ReadOnlyObservableCollection<KeyValuePair<object, string>> _otherSystemNamesAndCurrent;

        /// <summary>
        /// Exports the whole entry through the persistence service. It returns true once
        /// ExportToFile returns; an exception from the export propagates to the caller.
        /// </summary>
        public override bool SaveToFile(string fileName)
        {
            _persistenceService.ExportToFile(this, fileName, false);
            return true;
        }

        private bool _realtime;

        private bool _continuous;

        private OscilloscopeStartOption _startOption;

        private long _startTriggerValue;

        private OscilloscopeTriggerCondition _stopTriggerCondition;

        private long _stopTriggerValue;

        /// <summary>
        /// Holds the start trigger address while the start option is not Manually, so switching
        /// back to Manually restores it. It stays null until the first switch away from Manually.
        /// </summary>
        private ODAddress _tempStartAddress;

        /// <summary>
        /// Reports true only when the service exists and its ActiveOscilloscope is this instance.
        /// Setting the same value again does nothing.
        /// </summary>
        public bool Active
        {
            get
            {
                return _oscilloscopeService != null
                        && _oscilloscopeService.ActiveOscilloscope == this;
            }
            set
            {
                if (Active != value)
                {
                    if (value)
                    {
                        if (_oscilloscopeService == null)
                            _oscilloscopeService = IocHandler.Instance.ServiceProvider.GetRequiredService<IOscilloscopeService>();

                        // Removing before adding keeps a single subscription when activation is
                        // repeated.
                        _oscilloscopeService.PropertyChanged -= OnOscilloscopeServicePropertyChanged;
                        _oscilloscopeService.PropertyChanged += OnOscilloscopeServicePropertyChanged;

                        _oscilloscopeService.ActivateOscilloscope(this);
                    }
                    else
                    {
                        // Reaching this branch means Active was true, so _oscilloscopeService
                        // cannot be null here.
                        _oscilloscopeService.PropertyChanged -= OnOscilloscopeServicePropertyChanged;

                        _oscilloscopeService.DeactivateOscilloscope();
                    }

                    OnPropertyChanged(nameof(Active));

                    // The flag is recomputed after the activation change.
                    UpdateHaveCollectedData();
                }
            }
        }

        public OscilloscopeSettingsDataEntry() { }

        /// <summary>
        /// Total samples over all enabled channels, and 0 when not realtime. Example: duration 1000
        /// and interval 50 give 1 + 1000/50 = 21 samples per channel; with 3 enabled channels that
        /// is 63.
        /// </summary>
        [XmlIgnore]
        public uint NumberOfSamples
        {
            get
            {
                uint numSamplesPerChannel = GetNumberOfSamplesPerChannel();
                return numSamplesPerChannel == 0 ? 0 : GetChannelsCount(true) * numSamplesPerChannel;
            }
        }

        /// <summary>
        /// Buffers needed: per channel the sample count is rounded up to whole
        /// SingleChannelDataBufferSize buffers, then multiplied by the enabled channel count.
        /// Example: if the buffer size were 16, 21 samples need (21 + 15) / 16 = 2 buffers, so 3
        /// channels need 6.
        /// </summary>
        [XmlIgnore]
        public uint NumberOfSampleBuffers
        {
            get
            {
                uint numSamplesPerChannel = GetNumberOfSamplesPerChannel();
                if (numSamplesPerChannel != 0)
                {
                    uint numChannels = GetChannelsCount(true);
                    if (numChannels > 0)
                        return numChannels * ((numSamplesPerChannel + SamplerConstants.SingleChannelDataBufferSize - 1) / SamplerConstants.SingleChannelDataBufferSize);
                }
                return 0;
            }
        }

        /// <summary>
        /// Upper bound for the view count. GetNumberOfViews stops scanning once a channel reaches
        /// it.
        /// </summary>
        public const sbyte MaximumNumberOfViews = 3;
        
        /// <summary>
        /// Highest channel ViewIndex plus one, maintained only through UpdateNumberOfViews.
        /// </summary>
        private byte _numberOfViews;

        [XmlIgnore]
        public byte NumberOfViews => _numberOfViews;

        /// <summary>
        /// OverlapAllowed mirrors this value, so every change also notifies it. Turning repetition
        /// off forces Overlap back to Stop.
        /// </summary>
        [XmlElement]
        public bool Repetitive
        {
            get { return _repetitive; }
            set
            {
                if (Set(ref _repetitive, value))
                {
                    OnPropertyChanged(nameof(OverlapAllowed));

                    if (!value)
                        Set(ref _overlap, OscilloscopeOverlap.Stop, nameof(Overlap));
                }
            }
        }

        /// <summary>
        /// Changes are accepted only while the stop option is Timed, WhenBuffersAreFilled or
        /// Manually; for other stop options the assignment is ignored. In realtime mode a change
        /// also re-raises the sample-count notifications.
        /// </summary>
        [XmlElement]
        public uint Duration
        {
            get { return _duration; }
            set
            {
                if ((_stopOption is OscilloscopeStopOption.Timed or OscilloscopeStopOption.WhenBuffersAreFilled or OscilloscopeStopOption.Manually)
                    && Set(ref _duration, value))
                {
                    if (_realtime)
                        RaiseSamplesNumberChanged();
                }
            }
        }

        /// <summary>
        /// In realtime mode the automatic duration is recomputed before notifying, so
        /// NumberOfSamples and NumberOfSampleBuffers are read with the new interval and duration
        /// together.
        /// </summary>
        [XmlElement]
        public ushort Interval
        {
            get { return _interval; }
            set
            {
                if (Set(ref _interval, value))
                {
                    if (_realtime)
                    {
                        UpdateAutoDuration();
                        RaiseSamplesNumberChanged();
                    }
                }
            }
        }

        /// <summary>
        /// With a Timed or WhenBuffersAreFilled stop option, switching realtime on recomputes the
        /// automatic duration, which only acts for WhenBuffersAreFilled. Switching it off restores
        /// the default duration when Timed has a duration of 0.
        /// </summary>
        [XmlElement]
        public bool Realtime
        {
            get => _realtime;
            set
            {
                if (Set(ref _realtime, value))
                {
                    if (_stopOption is OscilloscopeStopOption.Timed or OscilloscopeStopOption.WhenBuffersAreFilled)
                    {
                        if (value)
                            UpdateAutoDuration();
                        else
                            SetDefaultDuration();
                    }

                    RaiseSamplesNumberChanged();
                }
            }
        }

        [XmlElement]
        public bool Continuous
        {
            get => _continuous;
            set => Set(ref _continuous, value);
        }

        /// <summary>
        /// The address swap below runs before Set, so it sees the old option; when the value does
        /// not change, neither branch matches.
        /// </summary>
        [XmlElement]
        public OscilloscopeStartOption StartOption
        {
            get => _startOption;
            set
            {
                if(_startOption == OscilloscopeStartOption.Manually && value != OscilloscopeStartOption.Manually)
                {
                    // Remembers the manual-mode address before leaving Manually.
                    _tempStartAddress = StartTriggerAddress;
                }
                else if (_startOption != OscilloscopeStartOption.Manually && value == OscilloscopeStartOption.Manually)
                {
                    // A null saved address ends up as the (0,0) address, because the
                    // StartTriggerAddress getter substitutes one for a null field.
                    StartTriggerAddress = _tempStartAddress;
                }

                if (Set(ref _startOption, value))
                {
                    switch (value)
                    {
                        case OscilloscopeStartOption.AsSoonAsStopped:
                            // AlwaysTrue is not a trigger, so the StartTriggerCondition setter
                            // also clears the start address and value.
                            StartTriggerCondition = OscilloscopeTriggerCondition.AlwaysTrue;
                            break;

                        case OscilloscopeStartOption.Manually:
                            // A real trigger condition the user already chose is kept; only the
                            // constant conditions are replaced by Manual with value 0.
                            if (_startTriggerCondition == OscilloscopeTriggerCondition.AlwaysTrue || _startTriggerCondition == OscilloscopeTriggerCondition.AlwaysFalse)
                            {
                                StartTriggerCondition = OscilloscopeTriggerCondition.Manual;
                                StartTriggerValue = 0;
                            }
                            break;

                        case OscilloscopeStartOption.Step:
                            // Step mode always triggers on the motion-test active-step entry. The
                            // step value is kept only if it is between 1 and 32: 0 or 40 become 1,
                            // while 7 stays 7.
                            StartTriggerCondition = OscilloscopeTriggerCondition.MotionTestActiveStepEqual;
                            StartTriggerAddress = OscilloscopeConstants.MotionTestActiveStepODEntry;
                            long stepValue = StartTriggerValue;
                            if (stepValue is < 1 or > 32)
                                StartTriggerValue = 1;
                            break;
                    }
                }
            }
        }

        [XmlElement]
        public OscilloscopeTriggerCondition StartTriggerCondition
        {
            get => _startTriggerCondition;
            set
            {
                // The derived flags are captured before the change, so their notifications fire
                // only when the flags actually flip.
                bool prevUsingStartTrigger = UsingStartTrigger;
                bool prevUsingStartTriggerBitwise = UsingStartTriggerBitwise;

                if (Set(ref _startTriggerCondition, value))
                {
                    bool useStartTrigger = UsingStartTrigger;

                    // AlwaysTrue and AlwaysFalse use no address, so the address and value are
                    // reset and stale trigger data is not kept.
                    if (!useStartTrigger)
                    {
                        StartTriggerAddress = new ODAddress();
                        StartTriggerValue = 0;
                    }

                    if (useStartTrigger != prevUsingStartTrigger)
                        OnPropertyChanged(nameof(UsingStartTrigger));

                    if (prevUsingStartTriggerBitwise != UsingStartTriggerBitwise)
                        OnPropertyChanged(nameof(UsingStartTriggerBitwise));
                }
            }
        }

        [XmlElement]
        public ODAddress StartTriggerAddress
        {
            // For a null field the getter returns a new (0,0) address on each call, so changes
            // made to that returned object are not stored.
            get => _startTriggerAddress ?? new ODAddress(0, 0);
            set => Set(ref _startTriggerAddress, value);
        }

        [XmlElement]
        public long StartTriggerValue
        {
            get => _startTriggerValue;
            set => Set(ref _startTriggerValue, value);
        }

        [XmlElement]
        public OscilloscopeStopOption StopOption
        {
            get => _stopOption;
            set
            {
                // Derived flags are captured first so they are notified only when they really
                // change.
                bool prevUsingBuffersLimit = UsingBuffersLimit;
                bool prevRepetitionAllowed = RepetitionAllowed;

                if (Set(ref _stopOption, value))
                {
                    if (value == OscilloscopeStopOption.Manually)
                    {
                        // Only manual trigger is available for manual stop option.

                        if (_stopTriggerCondition == OscilloscopeTriggerCondition.AlwaysTrue || _stopTriggerCondition == OscilloscopeTriggerCondition.AlwaysFalse)
                        {
                            StopTriggerCondition = OscilloscopeTriggerCondition.Manual;
                            StopTriggerValue = 0;
                        }
                    }
                    else
                    {
                        // Only always false condition is available for any other option.

                        StopTriggerCondition = OscilloscopeTriggerCondition.AlwaysFalse;
                    }

                    // These three options use a duration: automatic when realtime, otherwise the
                    // default when it is zero.
                    if (_stopOption is OscilloscopeStopOption.Timed or OscilloscopeStopOption.WhenBuffersAreFilled or OscilloscopeStopOption.Manually)
                    {
                        if (_realtime)
                            UpdateAutoDuration();
                        else
                            SetDefaultDuration();
                    }
                    else
                    {
                        // The Duration setter rejects changes under the other stop options, so the
                        // field is zeroed directly and the Duration name is notified.
                        Set(ref _duration, 0U, nameof(Duration));
                    }

                    if (prevUsingBuffersLimit != UsingBuffersLimit)
                        OnPropertyChanged(nameof(UsingBuffersLimit));

                    if (prevRepetitionAllowed != RepetitionAllowed)
                        OnPropertyChanged(nameof(RepetitionAllowed));
                }
            }
        }

        /// <summary>
        /// Unlike the start trigger, only AlwaysFalse counts as "no trigger" here, so AlwaysTrue
        /// keeps the stop address and value.
        /// </summary>
        [XmlElement]
        public OscilloscopeTriggerCondition StopTriggerCondition
        {
            get => _stopTriggerCondition;
            set
            {
                bool prevUsingStopTrigger = UsingStopTrigger;
                bool prevUsingStopTriggerBitwise = UsingStopTriggerBitwise;

                if (Set(ref _stopTriggerCondition, value))
                {
                    bool useStopTrigger = UsingStopTrigger;

                    if (!useStopTrigger)
                    {
                        StopTriggerAddress = new ODAddress();
                        StopTriggerValue = 0;
                    }

                    if (useStopTrigger != prevUsingStopTrigger)
                        OnPropertyChanged(nameof(UsingStopTrigger));

                    if (prevUsingStopTriggerBitwise != UsingStopTriggerBitwise)
                        OnPropertyChanged(nameof(UsingStopTriggerBitwise));
                }
            }
        }

        [XmlElement]
        public ODAddress StopTriggerAddress
        {
            // No null fallback here, unlike StartTriggerAddress: the getter returns the field as
            // it is.
            get => _stopTriggerAddress;
            set => Set(ref _stopTriggerAddress, value);
        }

        [XmlElement]
        public long StopTriggerValue
        {
            get => _stopTriggerValue;
            set => Set(ref _stopTriggerValue, value);
        }

        [XmlElement]
        public OscilloscopeOverlap Overlap
        {
            get => _overlap;
            // While repetition is off, any assigned value is stored as Stop.
            set => Set(ref _overlap, OverlapAllowed ? value : OscilloscopeOverlap.Stop);
        }

        [XmlIgnore]
        public ReadOnlyObservableCollection<OscilloscopeChannelDataEntry> ChannelDataEntries
        {
            // Initialises lazily. It still returns null while the structure is being built or
            // after disposal.
            get
            {
                InitChannelDataEntries();
                return _channelDataEntriesReadOnly;
            }
        }

        [XmlIgnore]
        public OscilloscopeChannelDataEntry SelectedChannel
        {
            get => _selectedChannel;
            // There is no equality check, so every assignment raises both notifications and asks
            // the new channel to refresh its properties.
            set
            {
                _selectedChannel = value;
                
                OnPropertyChanged(nameof(SelectedChannel));
                OnPropertyChanged(nameof(IsSingleChannelSelected));
                
                SelectedChannel?.OnPropertiesChanged();
            }
        }

        [XmlIgnore]
        public bool IsSingleChannelSelected => _selectedChannel != null;

        [XmlIgnore]
        public bool UsingBuffersLimit => _stopOption == OscilloscopeStopOption.WhenBuffersAreFilled;

        /// <summary>
        /// Both constant conditions mean the start trigger is not in use.
        /// </summary>
        [XmlIgnore]
        public bool UsingStartTrigger => _startTriggerCondition != OscilloscopeTriggerCondition.AlwaysFalse && _startTriggerCondition != OscilloscopeTriggerCondition.AlwaysTrue;

        [XmlIgnore]
        public bool UsingStartTriggerBitwise => IsBitwiseTriggerCondition(_startTriggerCondition);

        /// <summary>
        /// Only AlwaysFalse means the stop trigger is not in use.
        /// </summary>
        [XmlIgnore]
        public bool UsingStopTrigger => _stopTriggerCondition != OscilloscopeTriggerCondition.AlwaysFalse;

        [XmlIgnore]
        public bool UsingStopTriggerBitwise => IsBitwiseTriggerCondition(_stopTriggerCondition);

        /// <summary>
        /// Used by StopOption to decide whether to notify RepetitionAllowed.
        /// </summary>
        [XmlIgnore]
        public bool RepetitionAllowed => _stopOption != OscilloscopeStopOption.WhenStartTriggerFalse;

        [XmlIgnore]
        public bool OverlapAllowed => _repetitive;

        [XmlIgnore]
        public bool HaveCollectedData => _haveCollectedData;

        [XmlIgnore]
        public IEnumerable<OscilloscopeChannelDataEntry> AllChannels => ChannelDataEntries;

        /// <summary>
        /// Excludes channels without a System as well as disabled ones, and is null whenever
        /// ChannelDataEntries is null.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<OscilloscopeChannelDataEntry> EnabledChannels => AllChannels?.Where(c => c.System != null && c.Enabled);

        [XmlIgnore]
        public override DataItem DataObject
        {
            // The getter refreshes the shared item from the current state, so every call returns
            // the same up-to-date instance.
            get
            {
                WriteDataItem(_dataObject);

                return _dataObject;
            }
            set
            {
                // The cast throws if another DataItem type is assigned. ReadDataItem then replays
                // the stored values through the property setters.
                _dataObject = (OscilloscopeSettingsDataItem)value;
                ReadDataItem(_dataObject);
            }
        }

        /// <summary>
        /// Two channel items count as duplicates when their Index and SubIndex match; no other
        /// field is compared. Returns false for a null list or for an item of another type.
        /// </summary>
        private static bool IsChannelDuplicated(List<lanbenia.pnds.model.persistance.tree.module.OscilloscopeChannelDataItem> collectionDataItem, DataItem channelDataItem)
        {
            var channel = false;
            if (collectionDataItem != null && channelDataItem is lanbenia.pnds.model.persistance.tree.module.OscilloscopeChannelDataItem validDataItem)
            {
                channel = collectionDataItem.Any(obj => obj.Index == validDataItem.Index && obj.SubIndex == validDataItem.SubIndex);
            }
            return channel;
        }
        
        /// <summary>
        /// Same Index/SubIndex comparison for channel entries. Returns false when either argument
        /// is null.
        /// </summary>
        private static bool IsChannelDuplicated(List<OscilloscopeChannelDataEntry> collectionDataEntry, OscilloscopeChannelDataEntry channelDataEntry)
        {
            var channel = false;
            if (collectionDataEntry != null && channelDataEntry != null)
            {
                channel = collectionDataEntry.Any(obj => obj.Index == channelDataEntry.Index 
                                                         && obj.SubIndex == channelDataEntry.SubIndex);
            }
            return channel;
        }
        
        /// <summary>
        /// Copies the settings into the item. The trigger addresses are copied into new address
        /// objects, and both channel lists are rebuilt from scratch on every call.
        /// </summary>
        public void WriteDataItem(OscilloscopeSettingsDataItem item)
        {
            item.Repetitive = Repetitive;
            item.Duration = Duration;
            item.Interval = Interval;
            item.Realtime = Realtime;
            item.Continuous = Continuous;
            item.StartOption = StartOption;
            item.StartTriggerCondition = StartTriggerCondition;
            item.StartTriggerAddress = new()
            {
                Index = StartTriggerAddress.Index,
                SubIndex = StartTriggerAddress.SubIndex
            };
            item.StartTriggerValue = StartTriggerValue;
            item.StopOption = StopOption;
            item.StopTriggerCondition = StopTriggerCondition;
            item.StopTriggerAddress = new()
            {
                Index = StopTriggerAddress.Index,
                SubIndex = StopTriggerAddress.SubIndex
            };
            item.StopTriggerValue = StopTriggerValue;
            item.Overlap = Overlap;
            item.Channels = [];
            item.PrivateChannels = [];

            // Public channels go to Channels with no duplicate check. Private ones go to
            // PrivateChannels only if their Index/SubIndex pair is not already there.
            if (_channelDataEntries != null)
            {
                foreach (OscilloscopeChannelDataEntry entry in _channelDataEntries)
                {
                    if (!_odService.IsOdItemPrivate(entry.Index, entry.SubIndex))
                        item.Channels.Add(entry.DataObject as OscilloscopeChannelDataItem);
                    else if (!IsChannelDuplicated(item.PrivateChannels, entry.DataObject))
                        item.PrivateChannels.Add(entry.DataObject as OscilloscopeChannelDataItem);
                    
                }
            }
            
            // Entries that are private, or whose item no longer loads from the object dictionary,
            // are saved as private. Entries that have become public and loadable are added to
            // Channels instead, unless already present. A private entry that is also in
            // _channelDataEntries is written once, because of the duplicate check.
            if (_privateDataEntries != null)
            {
                foreach (OscilloscopeChannelDataEntry entry in _privateDataEntries)
                {
                    var isPrivate = _odService.IsOdItemPrivate(entry.Index, entry.SubIndex);
                    if (isPrivate || _odService.LoadItem(entry.Index, entry.SubIndex) == null)
                    {
                        if(!IsChannelDuplicated(item.PrivateChannels,entry.DataObject))
                            item.PrivateChannels.Add(entry.DataObject as OscilloscopeChannelDataItem);
                    }
                    else if (isPrivate == false)
                    {
                        if (!IsChannelDuplicated(item.Channels, entry.DataObject))
                            item.Channels.Add(entry.DataObject as OscilloscopeChannelDataItem);
                    }
                }
            }

            // Base data is written after the oscilloscope-specific fields.
            base.WriteDataItem(item);
        }

        public void ReadDataItem(OscilloscopeSettingsDataItem item)
        {
            // Base data is read first. The setters below then run in this order, so side effects
            // of earlier ones, such as StartOption forcing a trigger condition or StopOption
            // rewriting the duration, are overwritten by the stored values assigned after them.
            base.ReadDataItem(item);

            Repetitive = item.Repetitive;
            Duration = item.Duration;
            Interval = item.Interval;
            Realtime = item.Realtime;
            Continuous = item.Continuous;
            StartOption = item.StartOption;
            StartTriggerCondition = item.StartTriggerCondition;
            StartTriggerAddress = new ODAddress()
            {
                Index = item.StartTriggerAddress.Index,
                SubIndex = item.StartTriggerAddress.SubIndex
            };
            StartTriggerValue = item.StartTriggerValue;
            StopOption = item.StopOption;
            StopTriggerCondition = item.StopTriggerCondition;
            StopTriggerAddress = new ODAddress()
            {
                Index = item.StopTriggerAddress.Index,
                SubIndex = item.StopTriggerAddress.SubIndex,
            };
            StopTriggerValue = item.StopTriggerValue;
            Overlap = item.Overlap;
            // Both lists start empty. Tree nodes that already exist are not removed here.
            _channelDataEntries = new ObservableCollection<OscilloscopeChannelDataEntry>();
            _privateDataEntries = new ObservableCollection<OscilloscopeChannelDataEntry>();

            // Without a Channels list, both collections stay empty even if PrivateChannels has
            // items.
            if (item.Channels == null)
                return;
            
            if (item.PrivateChannels != null)
            {
                foreach (var channelItem in item.PrivateChannels)
                {
                    var privateChannel = new OscilloscopeChannelDataEntry { DataObject = channelItem };

                    // A stored private channel is kept only if its item is still private or no
                    // longer found. Items that became public and loadable are skipped in this
                    // loop.
                    if (_odService.IsOdItemPrivate(privateChannel.Index, privateChannel.SubIndex)
                        || _odService.LoadItem(privateChannel.Index, privateChannel.SubIndex) == null)
                        if (!IsChannelDuplicated(_privateDataEntries.ToList(), privateChannel))
                        {
                            _privateDataEntries.Add(privateChannel);
                            // Admin mode also shows private channels in the normal channel list
                            // and adds them as tree nodes.
                            if (AppConfig.IsAdminMode)
                            {
                                if (!IsChannelDuplicated(_channelDataEntries.ToList(), privateChannel))
                                {
                                    AddTreeNode(privateChannel);
                                    _channelDataEntries.Add(privateChannel);

                                }
                            }
                        }
                }
            }

            foreach (var channelItem in item.Channels)
            {
                OscilloscopeChannelDataEntry newChannel = new() { DataObject = channelItem };
                // Public channels are added without a duplicate check. Private ones are shown only
                // in admin mode and are always recorded in the private list.
                if (!_odService.IsOdItemPrivate(channelItem.Index, channelItem.SubIndex))
                {
                    AddTreeNode(newChannel);
                    _channelDataEntries.Add(newChannel);
                }
                else
                {
                    if (AppConfig.IsAdminMode)
                    {
                        // When this duplicate check matches, continue also skips the private-list
                        // step below for that item.
                        if(IsChannelDuplicated(_channelDataEntries.ToList(), newChannel))
                            continue;
                        
                        AddTreeNode(newChannel);
                        _channelDataEntries.Add(newChannel);
                    }
                    if (!IsChannelDuplicated(_privateDataEntries.ToList(), newChannel))
                        _privateDataEntries.Add(newChannel);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the named field is valid or the name is not handled here;
        /// otherwise it returns the resource text for the first problem found.
        /// </summary>
        public string ValidateField(string fieldName)
        {
            if (fieldName == nameof(Interval))
            {
                // Interval is a ushort, so of these two checks only the value 0 can fail.
                if ((_interval < 1) || (_interval > 65535))
                    return Resources.OscilloscopeSettingsDataEntry_ValidateField_Invalid_interval_;
            }
            else if (fieldName == nameof(StartOption))
            {
                return ValidateEnumField(_startOption, Resources.OscilloscopeSettingsDataEntry_ValidateField_Invalid_start_option_);
            }
            else if (fieldName == nameof(StartTriggerCondition))
            {
                // An unused trigger needs no condition check.
                if (!UsingStartTrigger)
                    return string.Empty;

                return ValidateEnumField(_startTriggerCondition, Resources.OscilloscopeSettingsDataEntry_ValidateField_Invalid_start_trigger_condition_);
            }
            else if (fieldName == nameof(StartTriggerAddress))
            {
                // A start trigger needs a non-empty address that exists in the global object
                // dictionary and passes the channel address check for its data type and access.
                if (UsingStartTrigger) // No need to check if inactive.
                {
                    if (StartTriggerAddress.Empty)
                        return Resources.OscilloscopeSettingsDataEntry_ValidateField_No_OD_entry_choosen_for_the_start_trigger_;

                    ObjectSubEntryBase od = GetStartTriggerAddressEntry();
                    if (od == null)
                        return string.Format(Resources.OscilloscopeSettingsDataEntry_ValidateField_Object_Dictionary_entry__0__not_found_, StartTriggerAddress);

                    string message = OscilloscopeChannelDataEntry.ValidateSamplerODAddress(StartTriggerAddress.ToString(), od.DataType, od.Access);
                    if (!string.IsNullOrEmpty(message))
                        return message;
                }
            }
            else if (fieldName == nameof(StartTriggerValue))
            {
                if (UsingStartTrigger) // No need to check if inactive.
                {
                    // In step mode the value is a step number from 1 to 32. Below 1 or above 32
                    // gives a different prefix, completed by the common step-number text.
                    if (_startOption == OscilloscopeStartOption.Step)
                    {
                        string error;
                        if (_startTriggerValue < 1)
                            error = Resources.OscilloscopeSettingsDataEntry_ValidateField_Invalid;
                        else if (_startTriggerValue > 32)
                            error = Resources.OscilloscopeSettingsDataEntry_ValidateField_Unsupported;
                        else
                            return string.Empty;

                        return error + Resources.OscilloscopeSettingsDataEntry_ValidateField__step_number_;
                    }

                    ObjectSubEntryBase od = GetStartTriggerAddressEntry();
                    // When the entry cannot be resolved, the address validation result is returned
                    // so the user sees why.
                    if (od == null)
                        return ValidateField(nameof(StartTriggerAddress));

                    bool bitwise = UsingStartTriggerBitwise;
                    // The allowed range comes from the entry's data type. With a bitwise condition
                    // it is a range of bit numbers instead of values.
                    Tuple<long, long> addressRange = OscilloscopeChannelDataEntry.GetODAddressRange(od.DataType, bitwise);

                    if (_startTriggerValue < addressRange.Item1 || _startTriggerValue > addressRange.Item2)
                        return bitwise
                            ? string.Format(Resources.OscilloscopeSettingsDataEntry_ValidateField_Invalid_start_trigger_bit__Please_enter_a_bit_number_between__0__and__1__, addressRange.Item1, addressRange.Item2)
                            : string.Format(Resources.OscilloscopeSettingsDataEntry_ValidateField_Invalid_value_for_start_trigger__Please_enter_a_number_between__0__and__1__, addressRange.Item1, addressRange.Item2);
                }
            }
            else if (fieldName == nameof(StopOption))
            {
                string msg = ValidateEnumField(_stopOption, Resources.OscilloscopeSettingsDataEntry_ValidateField_Invalid_stop_option_);
                if (!string.IsNullOrEmpty(msg))
                    return msg;

                // The enum value can be valid and still not fit the chosen start option and
                // realtime mode.
                if (!IsCompatibleStartStopOptions(_realtime, _startOption, _stopOption))
                    return Resources.OscilloscopeSettingsDataEntry_ValidateField_Incompatible_stop_option_;
            }
            else if (fieldName == nameof(StopTriggerCondition))
            {
                if (!UsingStopTrigger)
                    return string.Empty;

                return ValidateEnumField(_stopTriggerCondition, Resources.OscilloscopeSettingsDataEntry_ValidateField_Invalid_stop_trigger_condition_);
            }
            else if (fieldName == nameof(StopTriggerAddress))
            {
                // The same rules as for the start trigger address, applied to the stop trigger.
                if (UsingStopTrigger) // No need to check if inactive.
                {
                    if (_stopTriggerAddress.Empty)
                        return Resources.OscilloscopeSettingsDataEntry_ValidateField_No_OD_entry_choosen_for_the_stop_trigger_;

                    ObjectSubEntryBase od = GetStopTriggerAddressEntry();
                    if (od == null)
                        return string.Format(Resources.OscilloscopeSettingsDataEntry_ValidateField_Object_Dictionary_entry__0__not_found_, _stopTriggerAddress);

                    string message = OscilloscopeChannelDataEntry.ValidateSamplerODAddress(_stopTriggerAddress.ToString(), od.DataType, od.Access);
                    if (!string.IsNullOrEmpty(message))
                        return message;
                }
            }
            else if (fieldName == nameof(StopTriggerValue))
            {
                if (UsingStopTrigger) // No need to check if inactive.
                {
                    ObjectSubEntryBase od = GetStopTriggerAddressEntry();
                    // A missing entry is reported through the address validation.
                    if (od == null)
                        return ValidateField(nameof(StopTriggerAddress));

                    bool bitwise = UsingStopTriggerBitwise;
                    Tuple<long, long> addressRange = OscilloscopeChannelDataEntry.GetODAddressRange(od.DataType, bitwise);

                    if (_stopTriggerValue < addressRange.Item1 || _stopTriggerValue > addressRange.Item2)
                        return bitwise
                            ? string.Format(Resources.OscilloscopeSettingsDataEntry_ValidateField_Invalid_stop_trigger_bit__Please_enter_a_bit_number_between__0__and__1__, addressRange.Item1, addressRange.Item2)
                            : string.Format(Resources.OscilloscopeSettingsDataEntry_ValidateField_Invalid_value_for_stop_trigger__Please_enter_a_number_between__0__and__1__, addressRange.Item1, addressRange.Item2);
                }
            }
            else if (fieldName == nameof(Duration))
            {
                // The limit is checked only for a non-realtime Timed stop or for
                // WhenBuffersAreFilled; it must lie between 1 and 86400000. Other combinations
                // accept any duration.
                if (((!_realtime && _stopOption == OscilloscopeStopOption.Timed) || _stopOption == OscilloscopeStopOption.WhenBuffersAreFilled)
                    && (_duration > 86400000 || _duration < 1))
                    return Resources.OscilloscopeSettingsDataEntry_ValidateField_Invalid_duration_;
            }
            else if (fieldName == nameof(NumberOfSamples))
            {
                // Only realtime sampling is limited by the total buffer size; the message also
                // includes advice on how to reduce the sample count.
                if (_realtime)
                {
                    uint numberOfSamples = NumberOfSamples;
                    if (numberOfSamples > SamplerConstants.TotalChannelsDataBuffersSize)
                        return string.Format(Resources.OscilloscopeSettingsDataEntry_ValidateField_,
                                             numberOfSamples, SamplerConstants.TotalChannelsDataBuffersSize, Resources.OscilloscopeSettingsDataEntry_HowToFixSamplesOverrunIssue_To_correct_this_issue__reduce_the_number_of_channels_or_duration_or_increase_the_measurement_interval_);
                }
            }
            else if (fieldName == nameof(NumberOfSampleBuffers))
            {
                if (_realtime)
                {
                    uint numberOfBuffers = NumberOfSampleBuffers;
                    if (numberOfBuffers > SamplerConstants.TotalNumberOfChannelDataBuffers)
                        return string.Format(Resources.OscilloscopeSettingsDataEntry_ValidateField_The_number_of_buffers_required___0___is_greater_than_the_number_available___1___,
                                             numberOfBuffers, SamplerConstants.TotalNumberOfChannelDataBuffers);
                }
            }
            else if (fieldName == nameof(Overlap))
            {
                return ValidateEnumField(_overlap, Resources.OscilloscopeSettingsDataEntry_ValidateField_Invalid_value_for_overlap_);
            }
            else if (fieldName == nameof(ChannelDataEntries))
            {
                // Each enabled channel is validated and counted per system. Once a system's count
                // exceeds MAX_TRACKED_ADDRESSES, that channel fails: with a limit of N, the
                // (N+1)th enabled channel of the same system is reported. Having no enabled
                // channel is also an error.
                uint channelCount = 0;
                ReadOnlyObservableCollection<OscilloscopeChannelDataEntry> channels = ChannelDataEntries;
                Dictionary<PnDSystem, uint> systemAddressesCount = [];

                foreach (OscilloscopeChannelDataEntry channel in channels)
                {
                    if (channel.Enabled)
                    {
                        string message = channel.Validate();
                        if (!string.IsNullOrEmpty(message))
                            return string.Format(Resources.OscilloscopeSettingsDataEntry_ValidateField___0____1____2_, channel.RowNumber, channel.ChannelName, message);

                        PnDSystem system = channel.System;
                        uint addressesCount = 0;

                        // The system was seen before, so only its count grows. The firmware check
                        // below runs once per system.
                        if (systemAddressesCount.TryGetValue(system, out addressesCount))
                        {
                            if (++addressesCount > Nlc.SamplerConfiguration.MAX_TRACKED_ADDRESSES)
                                return string.Format(Resources.OscilloscopeSettingsDataEntry_ValidateField_The_number_of_selected_channels_for_the_system___0___is_greater_than_the_number_of_maximum_trackable_addresses___1___, system.Name, Nlc.SamplerConfiguration.MAX_TRACKED_ADDRESSES);

                            systemAddressesCount[system] = addressesCount;
                        }
                        else
                        {
                            // The first channel of a system checks, in realtime mode, that a
                            // connected device supports the firmware sampler. A disconnected
                            // device or no device is not rejected here.
                            if (_realtime)
                            {
                                ISystemDevice device = channel.GetDevice();
                                if (device != null && device.ConnectionState == Nlc.DeviceConnectionStateInfo.Connected && !device.FirmwareSamplerSupported)
                                    return string.Format(Resources.SystemSamplingContext_Configure_The_device_associated_with_the__0__system_does_not_support_real_time_oscilloscope_, system.Name);
                            }

                            systemAddressesCount.Add(system, 1);
                        }

                        ++channelCount;
                    }
                }

                if (channelCount == 0)
                    return Resources.OscilloscopeSettingsDataEntry_ValidateField_No_channels_selected_;
            }

            return string.Empty;
        }

        /// <summary>
        /// Runs ValidateField for every public instance property marked XmlElement and returns the
        /// first error. Reflection does not promise any property order, so when several fields
        /// fail, which one is reported is not fixed. Then it checks the channels and, in realtime,
        /// the sample and buffer counts.
        /// </summary>
        public string Validate()
        {
            Type objectType = GetType();
            foreach (PropertyInfo info in objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                string validationMemberName = info.Name;

                if (objectType.GetProperty(validationMemberName).GetCustomAttributes(typeof(XmlElementAttribute), false).Any())
                {
                    string message = ValidateField(validationMemberName);
                    if (!string.IsNullOrEmpty(message))
                        return message;
                }
            }

            string globalMessage = ValidateField(nameof(ChannelDataEntries));
            if (!string.IsNullOrEmpty(globalMessage))
                return globalMessage;

            if (_realtime)
            {
                globalMessage = ValidateField(nameof(NumberOfSamples));
                if (!string.IsNullOrEmpty(globalMessage))
                    return globalMessage;

                globalMessage = ValidateField(nameof(NumberOfSampleBuffers));
            }

            return globalMessage;
        }

        /// <summary>
        /// True for the five bitwise conditions, whose trigger value is a bit number rather than a
        /// compared value.
        /// </summary>
        private static bool IsBitwiseTriggerCondition(OscilloscopeTriggerCondition condition)
        {
            switch (condition)
            {
                case OscilloscopeTriggerCondition.BitwiseWhenTrue:
                case OscilloscopeTriggerCondition.BitwiseWhenFalse:
                case OscilloscopeTriggerCondition.BitwiseRisingEdge:
                case OscilloscopeTriggerCondition.BitwiseFallingEdge:
                case OscilloscopeTriggerCondition.BitwiseAnyEdge:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// AsSoonAsStopped or Manually start allow a Manually stop always, a Timed or
        /// WhenStartTriggerFalse stop only when not realtime, and WhenBuffersAreFilled only in
        /// realtime. Step start needs WhenBuffersAreFilled in realtime and Timed otherwise. Any
        /// other start option is incompatible.
        /// </summary>
        public static bool IsCompatibleStartStopOptions(bool realtime, OscilloscopeStartOption startOption, OscilloscopeStopOption stopOption)
        {
            switch (startOption)
            {
                case OscilloscopeStartOption.AsSoonAsStopped:
                case OscilloscopeStartOption.Manually:
                    switch (stopOption)
                    {
                        case OscilloscopeStopOption.Manually:
                            return true;

                        case OscilloscopeStopOption.Timed:
                            return !realtime;

                        case OscilloscopeStopOption.WhenBuffersAreFilled:
                            return realtime;

                        case OscilloscopeStopOption.WhenStartTriggerFalse:
                            return !realtime;

                        default:
                            return false;
                    }

                case OscilloscopeStartOption.Step:
                    return (int)stopOption == (realtime ?
                                               (int)OscilloscopeStopOption.WhenBuffersAreFilled :
                                               (int)OscilloscopeStopOption.Timed);
            }

            return false;
        }

        private void InitChannelDataEntries()
        {
            // The read-only view is created once, and only when the structure is built and the
            // entry is not disposed.
            if (_channelDataEntriesReadOnly == null && !_buildingStructure && !Disposed)
                _channelDataEntriesReadOnly = new ReadOnlyObservableCollection<OscilloscopeChannelDataEntry>(GetChannelDataEntries());
        }

        public void UpdateEnabledChannels()
        {
            OnPropertyChanged(nameof(EnabledChannels));
        }

        /// <summary>
        /// Copies the setting fields directly, bypassing the setters, so no side effects or
        /// notifications run. Channels are not copied. _stopTriggerAddress is copied by reference,
        /// while a null start address becomes a new (0,0) address.
        /// </summary>
        public OscilloscopeSettingsDataEntry Clone(OscilloscopeSettingsDataEntry itemViewModel = null, bool newID = false)
        {
            OscilloscopeSettingsDataEntry destinationViewModel = itemViewModel ?? new OscilloscopeSettingsDataEntry();

            destinationViewModel = (OscilloscopeSettingsDataEntry)base.Clone(destinationViewModel, newID);

            destinationViewModel._interval = _interval;
            destinationViewModel._continuous = _continuous;
            destinationViewModel._realtime = _realtime;
            destinationViewModel._startOption = _startOption;
            destinationViewModel._startTriggerCondition = _startTriggerCondition;
            destinationViewModel._startTriggerAddress = _startTriggerAddress ?? new ODAddress(0, 0);
            destinationViewModel._startTriggerValue = _startTriggerValue;
            destinationViewModel._stopOption = _stopOption;
            destinationViewModel._stopTriggerCondition = _stopTriggerCondition;
            destinationViewModel._stopTriggerAddress = _stopTriggerAddress;
            destinationViewModel._stopTriggerValue = _stopTriggerValue;
            destinationViewModel._duration = _duration;
            destinationViewModel._repetitive = _repetitive;
            destinationViewModel._overlap = _overlap;
            destinationViewModel.IsSelected = IsSelected;

            return destinationViewModel;
        }

        /// <summary>
        /// InitChannelDataEntries must have created _channelDataEntries before the loop uses it.
        /// Each element becomes a new channel and tree node; adding it to the collection fires
        /// ChannelDataEntriesCollectionChanged.
        /// </summary>
        public void AddChannels(IEnumerable<IObjectDictionaryElement> objectDictionaryElements)
        {
            InitChannelDataEntries();
            uint numExistingChannels = (uint)_channelDataEntries.Count();
            List<Color> oscilloscopeColors = OscilloscopeColorHelper.OscilloscopeColors;
            int numOscilloscopeColors = oscilloscopeColors.Count;
            int prevColorIndex = -1, numAddedChannels = 0;
            foreach (IObjectDictionaryElement objectDictionaryElement in objectDictionaryElements)
            {
                OscilloscopeChannelDataEntry objectDictionaryElementDuplicate = objectDictionaryElement as OscilloscopeChannelDataEntry;
                OscilloscopeChannelDataEntry channelDataEntry = new(objectDictionaryElement);

                AddTreeNode(channelDataEntry);
                // A channel copied from an existing channel keeps that channel's colour.
                if (objectDictionaryElementDuplicate != null)
                {
                    channelDataEntry.Color = objectDictionaryElementDuplicate.Color;
                }
                else
                {
                    // New colours cycle through the palette by position. Example: with 8 palette
                    // colours, 5 existing channels and two channels already added in this call,
                    // the next one gets index (5 + 2) % 8 = 7.
                    prevColorIndex = (int)(((uint)numExistingChannels + numAddedChannels) % numOscilloscopeColors);
                    channelDataEntry.Color = oscilloscopeColors[prevColorIndex];
                }
                ++numAddedChannels;
                // Requires the channel to resolve a System, or this line throws.
                channelDataEntry.SystemID = channelDataEntry.System.ID;

                // Private channels also go into the private list so WriteDataItem can save them
                // separately.
                if (_odService.IsOdItemPrivate(objectDictionaryElement))
                    _privateDataEntries.Add(channelDataEntry);

                _channelDataEntries.Add(channelDataEntry);
            }

            OnPropertyChanged(nameof(EnabledChannels));
        }

        /// <summary>
        /// The tree node is always removed, but only channels actually found in the channel list
        /// are counted. Any channel bound to a removed channel is unbound by resetting its
        /// BindedToChannelID to Guid.Empty.
        /// </summary>
        public void RemoveChannels(IEnumerable<OscilloscopeChannelDataEntry> oscilloscopeChannels)
        {
            uint numRemovedChannels = 0;
            foreach (OscilloscopeChannelDataEntry oscilloscopeChannel in oscilloscopeChannels)
            {
                var channel = oscilloscopeChannel;
                RemoveTreeNode(channel);
                _privateDataEntries?.Remove(channel);
                if (_channelDataEntries?.Remove(channel) == true)
                {
                    ++numRemovedChannels;

                    var removedChannelId = oscilloscopeChannel.ID;
                    _channelDataEntries?.Where(c => c.BindedToChannelID == removedChannelId).ToList().ForEach(
                        (c) => c.BindedToChannelID = Guid.Empty);
                }
            }

            // The entry is marked modified only when something was really removed.
            if (numRemovedChannels > 0)
            {
                IsModified = true;
                OnPropertyChanged(nameof(EnabledChannels));
            }
        }

        /// <summary>
        /// Checks availability interactively, which may call the no-unbound-channels handler, and
        /// then posts the binding to the current synchronization context so it runs later. A
        /// current context must exist when this is called.
        /// </summary>
        public void PostBindChannelToAnother(OscilloscopeChannelDataEntry oscilloscopeChannel)
        {
            if (!IsBindChannelToAnotherAvailable(oscilloscopeChannel, true))
                return;

            SendOrPostCallback bindSyncCtx = new((o) => { BindChannelToAnother(oscilloscopeChannel); });
            SynchronizationContext.Current.Post(bindSyncCtx, null);
        }

        public void SetInteractiveBindChannelToAnotherHandler(InteractiveBindChannelToAnother handler)
        {
            _interactiveBindChannelToAnotherHandler = handler;
        }

        public void SetInteractiveNoOtherUnboundChannelsHandler(InteractiveNoOtherUnboundChannels handler)
        {
            _interactiveNoOtherUnboundChannelsHandler = handler;
        }

        /// <summary>
        /// The flag suppresses the per-channel HaveCollectedData handling so only one notification
        /// is raised. finally resets the flag even if a channel throws.
        /// </summary>
        public void ClearCollectedData()
        {
            _clearingCollectedData = true;
            try
            {
                _channelDataEntries?.ToList().ForEach(c => c.ClearCollectedData());
                _haveCollectedData = false;
                OnPropertyChanged(nameof(HaveCollectedData));
            }
            finally
            {
                _clearingCollectedData = false;
            }
        }

        /// <summary>
        /// Returns the channel chosen as the binding target, or null to cancel.
        /// </summary>
        public delegate OscilloscopeChannelDataEntry InteractiveBindChannelToAnother(OscilloscopeChannelDataEntry oscilloscopeChannel);

        public delegate void InteractiveNoOtherUnboundChannels();

        /// <summary>
        /// The system whose oscilloscope this is: the tree node it stands under.
        /// </summary>
        public PnDSystem SystemOwner => Parent as PnDSystem;

        public ObjectDictionary GetSystemOwnerObjectDictionary()
        {
            // Always returns the project's global object dictionary, whatever the owner is.
            return _projectService.GlobalObjectDictionary;
        }

        public ObjectSubEntryBase GetStartTriggerAddressEntry()
        {
            // Null when the start trigger is not in use, its address is empty, or the entry does
            // not exist.
            return UsingStartTrigger && StartTriggerAddress != null && !StartTriggerAddress.Empty ? GetTriggerAddressEntry(StartTriggerAddress) : null;
        }

        public ObjectSubEntryBase GetStopTriggerAddressEntry()
        {
            // Null when the stop trigger is not in use, its address is empty, or the entry does
            // not exist.
            return UsingStopTrigger && !_stopTriggerAddress.Empty ? GetTriggerAddressEntry(_stopTriggerAddress) : null;
        }

        /// <summary>
        /// Collects the current colours of all channels, asks the helper for a mapping to palette
        /// colours, and then replaces each channel's colour with its mapped value. Returns early
        /// when there are no channels.
        /// </summary>
        public void FixupChannelsColors()
        {
            ObservableCollection<OscilloscopeChannelDataEntry> channels = GetChannelDataEntries();

            if (channels.Count < 1)
                return;

            List<Color> fixedColors = [];
            foreach (OscilloscopeChannelDataEntry channel in channels)
                fixedColors.Add(channel.Color);

            Dictionary<Color, Color> mappedColors = OscilloscopeColorHelper.MapColorsToOscilloscopeColor(fixedColors);

            foreach (OscilloscopeChannelDataEntry channel in channels)
                channel.Color = mappedColors[channel.Color];
        }

        public override bool Dispose(bool disposing)
        {
            // A second call returns false without doing anything.
            if (Disposed)
                return false;

            if (disposing)
            {
                _dataObject = null;

                if (_oscilloscopeService != null)
                {
                    _oscilloscopeService.PropertyChanged -= OnOscilloscopeServicePropertyChanged;
                    _oscilloscopeService = null;
                }

                // Unhooks the collection and channel handlers before disposing the channels, so no
                // handler runs on this disposing entry.
                if (_channelDataEntries != null)
                {
                    _channelDataEntries.CollectionChanged -= ChannelDataEntriesCollectionChanged;

                    foreach (var channelDataEntry in _channelDataEntries)
                    {
                        channelDataEntry.PropertyChanged -= ChannelDataEntryPropertyChanged;
                        channelDataEntry.Dispose();
                    }

                    _channelDataEntries = null;
                }

                if (_channelDataEntriesReadOnly != null)
                {
                    foreach (var channelDataEntry in _channelDataEntriesReadOnly)
                    {
                        channelDataEntry.PropertyChanged -= ChannelDataEntryPropertyChanged;
                        channelDataEntry.Dispose();
                    }

                    _channelDataEntriesReadOnly = null;
                }
            }

            return base.Dispose(disposing);
        }

        protected override void HandleParentsChanged()
        {
            // Drops the cached collection so it is rebuilt for the new parents.
            _otherSystemNamesAndCurrent = null;
            base.HandleParentsChanged();
        }

        protected override void BeginBuildStructure(List<INode<ItemViewModel>> items, List<ParentChildRelationshipEntity> relations)
        {
            BuildingStructure(true, items, relations);
        }

        protected override void EndBuildStructure()
        {
            BuildingStructure(false);
        }

        /// <summary>
        /// Skips both begin and end when channel nodes already exist, either as a built collection
        /// or as channel children in the tree. When ending with the building flag set, the tree
        /// scan is skipped so the base end step runs.
        /// </summary>
        private void BuildingStructure(bool start,
                                       List<INode<ItemViewModel>> items = null,
                                       List<ParentChildRelationshipEntity> relations = null)
        {
            if (Disposed)
                throw new InvalidOperationException();

            bool haveChannelNodes = _channelDataEntries != null;
            if (!haveChannelNodes && (start || !_buildingStructure))
                haveChannelNodes = GetAllNodes().OfType<OscilloscopeChannelDataEntry>().Where(c => c.Parent == this).Any();

            if (haveChannelNodes)
                return;

            // A second begin, or an end without a begin, throws.
            if (_buildingStructure == start)
                throw new InvalidOperationException();

            if (start)
            {
                _buildingStructure = true;
                base.BeginBuildStructure(items, relations);
            }
            else
            {
                base.EndBuildStructure();
                _buildingStructure = false;

                // Building has ended, so the channel collection is now gathered from the tree.
                GetChannelDataEntries();
            }
        }

        /// <summary>
        /// Runs from the posted callback. It checks again without interaction because the channels
        /// may have changed since the post. The handler picks the target channel, and null cancels.
        /// </summary>
        private void BindChannelToAnother(OscilloscopeChannelDataEntry oscilloscopeChannel)
        {
            if (!IsBindChannelToAnotherAvailable(oscilloscopeChannel, false))
                return;

            OscilloscopeChannelDataEntry boundChannel = _interactiveBindChannelToAnotherHandler.Invoke(oscilloscopeChannel);
            if (boundChannel == null)
                return;

            oscilloscopeChannel.BindedToChannelID = boundChannel.ID;
        }

        /// <summary>
        /// Binding is possible only when a handler is set and at least one other channel is still
        /// unbound. If not, and the call is interactive, the no-other-unbound-channels handler is
        /// called.
        /// </summary>
        private bool IsBindChannelToAnotherAvailable(OscilloscopeChannelDataEntry oscilloscopeChannel, bool interactive)
        {
            if (_interactiveBindChannelToAnotherHandler != null)
            {
                if (AllChannels.Any(c => !c.ID.Equals(oscilloscopeChannel.ID) && c.BindedToChannelID == Guid.Empty))
                    return true;

                if (interactive && _interactiveNoOtherUnboundChannelsHandler != null)
                    _interactiveNoOtherUnboundChannelsHandler.Invoke();
            }

            return false;
        }

        /// <summary>
        /// Scans all channels, disabled ones included, for the highest ViewIndex plus one. A
        /// ViewIndex of -1 counts as 0 views, and the scan stops early at MaximumNumberOfViews.
        /// </summary>
        private byte GetNumberOfViews()
        {
            byte numberOfViews = 0;

            if (_channelDataEntries != null)
            {
                foreach (OscilloscopeChannelDataEntry channel in _channelDataEntries)
                {
                    byte channelViewNumber = (byte)(channel.ViewIndex + 1);
                    if (channelViewNumber > numberOfViews)
                    {
                        numberOfViews = channelViewNumber;
                        if (channelViewNumber == MaximumNumberOfViews)
                            break;
                    }
                }
            }

            return numberOfViews;
        }

        private void UpdateNumberOfViews(sbyte knownMaximumChannelViewIndex = -1)
        {
            // A negative argument forces a full rescan; otherwise the known maximum index plus one
            // is used. Example: 1 gives 2 views, while -1 or -2 rescan all channels.
            byte maximumNumberOfViews = (knownMaximumChannelViewIndex < 0) ? GetNumberOfViews() : (byte)(knownMaximumChannelViewIndex + 1);

            SetProperty(ref _numberOfViews, maximumNumberOfViews, SetPropertyFlag.OnPropertyChanged, nameof(NumberOfViews));
        }

        private IEnumerable<OscilloscopeChannelDataEntry> GetChannels(bool enabledOnly = false)
        {
            // Reads channels from the tree siblings whose Oscilloscope is this entry, not from
            // _channelDataEntries, so the sample counts follow the tree.
            IEnumerable<OscilloscopeChannelDataEntry> channels = siblings.OfType<OscilloscopeChannelDataEntry>().Where(c => c.Oscilloscope == this);

            if (enabledOnly)
                channels = channels.Where(c => c.Enabled);

            return channels;
        }

        private uint GetChannelsCount(bool enabledOnly = false)
        {
            return (uint)GetChannels(enabledOnly).Count();
        }

        private uint GetNumberOfSamplesPerChannel()
        {
            // Zero unless realtime with a non-zero interval and duration. Example: duration 60000
            // and interval 50 give 1 + 1200 = 1201 samples.
            if (_realtime && _interval != 0 && _duration != 0)
                return (1 + (_duration / _interval));

            return 0;
        }

        private ObservableCollection<OscilloscopeChannelDataEntry> GetChannelDataEntries()
        {
            // Builds the list only once, and not while building or after disposal. Only enabled
            // channels contribute to the starting view index.
            if (_channelDataEntries == null && !_buildingStructure && !Disposed)
            {
                bool haveEnabledChannels = false;
                sbyte maximumChannelViewIndex = -1;

                _channelDataEntries = [];
                List<OscilloscopeChannelDataEntry> channels = GetChannels().Cast<OscilloscopeChannelDataEntry>().ToList();
                // The collection handler is attached before the adds, so each Add below also runs
                // ChannelDataEntriesCollectionChanged. Removing before adding keeps a single
                // subscription on the collection and on each channel.
                _channelDataEntries.CollectionChanged -= ChannelDataEntriesCollectionChanged;
                _channelDataEntries.CollectionChanged += ChannelDataEntriesCollectionChanged;
                foreach (OscilloscopeChannelDataEntry channel in channels)
                {
                    channel.PropertyChanged -= ChannelDataEntryPropertyChanged;
                    channel.PropertyChanged += ChannelDataEntryPropertyChanged;
                    _channelDataEntries.Add(channel);
                    if (channel.Enabled)
                    {
                        haveEnabledChannels = true;
                        maximumChannelViewIndex = Math.Max(maximumChannelViewIndex, channel.ViewIndex);
                    }
                }

                UpdateNumberOfViews(maximumChannelViewIndex);

                if (haveEnabledChannels)
                    OnPropertyChanged(nameof(EnabledChannels));
            }

            return _channelDataEntries;
        }

        /// <summary>
        /// Add hooks each new channel and raises the view maximum for enabled ones. Remove unhooks
        /// channels and uses -2 to force a full view rescan. Other actions only fall through to the
        /// common checks. Example: with 2 views the baseline index is 1; adding an enabled channel
        /// with ViewIndex 2 passes 2 and gives 3 views.
        /// </summary>
        private void ChannelDataEntriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool haveCollectedData = false;
            bool prevEnabledChannels = false;
            sbyte maximumChannelViewIndex = (sbyte)(_numberOfViews - 1);

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (var item in e.NewItems)
                    {
                        OscilloscopeChannelDataEntry newChannel = item as OscilloscopeChannelDataEntry;

                        newChannel.PropertyChanged -= ChannelDataEntryPropertyChanged;
                        newChannel.PropertyChanged += ChannelDataEntryPropertyChanged;

                        if (newChannel.Enabled)
                        {
                            prevEnabledChannels = true;
                            maximumChannelViewIndex = Math.Max(maximumChannelViewIndex, newChannel.ViewIndex);
                        }
                    }
                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    foreach (var item in e.OldItems)
                    {
                        OscilloscopeChannelDataEntry oldChannel = item as OscilloscopeChannelDataEntry;

                        // Only the last removed channel's flag decides whether the collected-data
                        // state is recomputed.
                        haveCollectedData = oldChannel.HaveCollectedData;
                        oldChannel.PropertyChanged -= ChannelDataEntryPropertyChanged;

                        if (!prevEnabledChannels && oldChannel.Enabled)
                            prevEnabledChannels = true;
                    }

                    maximumChannelViewIndex = -2;
                    break;
                }
            }

            // In realtime the automatic duration and sample counts depend on the enabled channels,
            // so they are refreshed as well.
            if (prevEnabledChannels)
            {
                OnPropertyChanged(nameof(EnabledChannels));

                if (_realtime)
                {
                    UpdateAutoDuration();
                    RaiseSamplesNumberChanged();
                }
            }

            if (maximumChannelViewIndex != (sbyte)(_numberOfViews - 1))
                UpdateNumberOfViews(maximumChannelViewIndex);

            if (haveCollectedData)
                UpdateHaveCollectedData();
        }

        /// <summary>
        /// Enabled changes refresh the enabled channels, the realtime duration and sample counts,
        /// and the view count. A ViewIndex change passes the new index when it raises the maximum
        /// and otherwise forces a rescan. Example: with 2 views, moving a channel to index 2 gives
        /// 3 views, while moving it to index 0 rescans.
        /// </summary>
        private void ChannelDataEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(OscilloscopeChannelDataEntry.Enabled):

                    OnPropertyChanged(nameof(EnabledChannels));

                    if (_realtime)
                    {
                        UpdateAutoDuration();
                        RaiseSamplesNumberChanged();
                    }

                    UpdateNumberOfViews();
                    break;

                case nameof(OscilloscopeChannelDataEntry.ViewIndex):
                {
                    sbyte viewIndex = (sender as OscilloscopeChannelDataEntry).ViewIndex;
                    sbyte maximumChannelViewIndex = ((byte)(viewIndex + 1)) > _numberOfViews ? viewIndex : (sbyte)-1;
                    UpdateNumberOfViews(maximumChannelViewIndex);
                    break;
                }

                case nameof(OscilloscopeChannelDataEntry.HaveCollectedData):

                    // ClearCollectedData resets the state itself once all channels are cleared.
                    if (_clearingCollectedData)
                        return;

                    bool haveCollectedData = (sender as OscilloscopeChannelDataEntry).HaveCollectedData;
                    if (haveCollectedData == _haveCollectedData)
                        return;

                    // A channel gaining data sets the flag directly. A channel losing data needs a
                    // scan, because other channels may still hold data.
                    if (haveCollectedData && !_haveCollectedData)
                    {
                        _haveCollectedData = true;
                        OnPropertyChanged(nameof(HaveCollectedData));
                    }
                    else
                        UpdateHaveCollectedData();

                    break;
            }
        }

        private void OnOscilloscopeServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the service activates another oscilloscope or none, this entry stops listening
            // and reports its Active change.
            if (e.PropertyName == nameof(IOscilloscopeService.ActiveOscilloscope)
                && !Active)
            {
                _oscilloscopeService.PropertyChanged -= OnOscilloscopeServicePropertyChanged;
                OnPropertyChanged(nameof(Active));
            }
        }

        private void UpdateHaveCollectedData()
        {
            bool haveCollectedData = _channelDataEntries?.FirstOrDefault(c => c.HaveCollectedData) != null;
            // Notification is suppressed while clearing collected data.
            SetProperty(ref _haveCollectedData, haveCollectedData, _clearingCollectedData ? SetPropertyFlag.DontOnPropertyChanged : SetPropertyFlag.OnPropertyChanged, nameof(HaveCollectedData));
        }

        private ObjectSubEntryBase GetTriggerAddressEntry(ODAddress triggerAddress)
        {
            // Looks up the address in the global object dictionary. Returns null for an empty
            // address, a missing dictionary, or a missing entry.
            if (!triggerAddress.Empty)
            {
                ObjectDictionary owner = _projectService.GlobalObjectDictionary;
                if (owner != null)
                {
                    ushort index = triggerAddress.Index;
                    byte subindex = triggerAddress.SubIndex;

                    if (owner.IsObjectExist(index, subindex))
                        return owner.GetObject(index, subindex);
                }
            }

            return null;
        }

        private void SetDefaultDuration()
        {
            // Only fills in a zero duration for the Timed option and leaves a duration set by the
            // user untouched.
            if (_stopOption == OscilloscopeStopOption.Timed && _duration == 0)
                Duration = 60000;
        }

        private void UpdateAutoDuration()
        {
            // Applies only in realtime with WhenBuffersAreFilled once the channel view exists. The
            // duration is (SingleChannelDataBufferSize − 1) × interval, so each channel takes 1 +
            // (size − 1) samples, exactly one buffer. The duration becomes 0 when the interval is
            // 0, when there are no enabled channels or more than MAX_TRACKED_ADDRESSES, or when
            // any enabled channel fails validation.
            if (_realtime && _stopOption == OscilloscopeStopOption.WhenBuffersAreFilled && _channelDataEntriesReadOnly != null)
            {
                uint duration = 0;

                if (_interval != 0)
                {
                    List<OscilloscopeChannelDataEntry> channels = EnabledChannels.ToList();
                    uint channelsCount = (uint)channels.Count();

                    if (channelsCount > 0 && channelsCount <= Nlc.SamplerConfiguration.MAX_TRACKED_ADDRESSES)
                    {
                        bool channelsValid = true;

                        foreach (OscilloscopeChannelDataEntry channel in channels)
                        {
                            if (!string.IsNullOrEmpty(channel.Validate()))
                            {
                                channelsValid = false;
                                break;
                            }
                        }

                        if (channelsValid)
                            duration = (SamplerConstants.SingleChannelDataBufferSize - 1) * _interval;
                    }
                }

                Duration = duration;
            }
        }

        /// <summary>
        /// Both derived counts depend on duration, interval and channels, so they are raised
        /// together.
        /// </summary>
        private void RaiseSamplesNumberChanged()
        {
            OnPropertyChanged(nameof(NumberOfSamples));
            OnPropertyChanged(nameof(NumberOfSampleBuffers));
        }

        /// <summary>
        /// Valid only if the value is among the values EnumHelper lists for its type. First throws
        /// when none match, and the catch turns that, like any exception from the lookup, into the
        /// given error.
        /// </summary>
        private string ValidateEnumField<T>(T fieldValue, string validationError) where T : Enum
        {
            IEnumerable<KeyValuePair<object, string>> allOptions = EnumHelper.AllValuesAndDescriptions(fieldValue.GetType());
            try
            {
                KeyValuePair<object, string> _ = allOptions.First(od => od.Key.Equals(fieldValue));
            }
            catch
            {
                return validationError;
            }

            return string.Empty;
        }

        /// <summary>
        /// Clones the settings with a new ID, then clones every channel with a new ID and adds it
        /// as a tree node of the copy. Bindings are carried over by position. Example: if channel 2
        /// is bound to channel 0, the clone of channel 2 is bound to the new ID of the clone of
        /// channel 0.
        /// </summary>
        public OscilloscopeSettingsDataEntry CloneOscilloscope()
        {
            OscilloscopeSettingsDataEntry duplicateOscilloscopeSettingsDataEntry = Clone(newID: true);
            if (_channelDataEntries != null)
            {
                List<(int, int)> prevBoundedChannels = [];
                duplicateOscilloscopeSettingsDataEntry._channelDataEntries = [];
                int i = 0;
                foreach (OscilloscopeChannelDataEntry oscilloscopeChannelDataEntry in _channelDataEntries)
                {

                    // Only bindings whose target ID appears exactly once in the list are recorded,
                    // as pairs of (source position, target position).
                    if (oscilloscopeChannelDataEntry.BindedToChannelID != Guid.Empty && _channelDataEntries.Count(c => c.ID == oscilloscopeChannelDataEntry.BindedToChannelID) == 1)
                        prevBoundedChannels.Add((i, _channelDataEntries.IndexOf(_channelDataEntries.FirstOrDefault(c => c.ID == oscilloscopeChannelDataEntry.BindedToChannelID))));
                    OscilloscopeChannelDataEntry duplicateOscilloscopeChannelDataEntry = oscilloscopeChannelDataEntry.Clone(newID: true);
                    duplicateOscilloscopeSettingsDataEntry._channelDataEntries.Add(duplicateOscilloscopeChannelDataEntry);
                    duplicateOscilloscopeSettingsDataEntry.AddTreeNode(duplicateOscilloscopeChannelDataEntry);
                    ++i;
                }

                foreach (var numbers in prevBoundedChannels)
                {
                    // The recorded positions are valid because the clones were added in the same
                    // order as the originals.
                    duplicateOscilloscopeSettingsDataEntry._channelDataEntries[numbers.Item1].BindedToChannelID = duplicateOscilloscopeSettingsDataEntry._channelDataEntries[numbers.Item2].ID;
                }
            }
            return duplicateOscilloscopeSettingsDataEntry;
        }
    }
}
