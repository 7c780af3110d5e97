/*
 * Wraps a persisted ModuleEntryDataItem as a tree node that holds one active data entry, a set of
 * key/value properties and display settings, and keeps them in step with the data item. Reading
 * the DataObject property flushes current state into the item through WriteDataItem, and assigning
 * it rebuilds state through ReadDataItem. Changes on the active data entry are forwarded, through
 * an event subscription managed by the DataEntry setter, into a recomputed ConvertedValue string
 * and into error and warning notifications. Helper methods walk up the Parent chain to reach the
 * owning system and project, and a small measured-value type pairs a time stamp with a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.techbase.general;
using Nlc;
using Serilog;
using System.Collections.ObjectModel;
using System.Text;
using lanbenia.pnds.service.Properties;

namespace lanbenia.pnds.service.tree
{
    [Serializable]
    public class ModuleEntry : ItemViewModel, IModuleEntry
    {
        /// <summary>
        /// Leaves Type at its enum default and DataEntry null; the field initialisers supply an
        /// empty data item, an empty property list and the DEC format.
        /// </summary>
        public ModuleEntry()
        {}

        /// <summary>
        /// Copies only Name and the DataEntry reference, so both instances share and subscribe to
        /// the same entry object; properties, Type and format are not copied.
        /// </summary>
        public ModuleEntry(ModuleEntry moduleEntry)
        {
            Name = moduleEntry.Name;
            DataEntry = moduleEntry.DataEntry;
        }

        public ModuleEntry(string name)
        {
            Name = name;
            DataEntry = null;
            Type = ModuleEntryType.User;
        }
        /// <summary>
        /// Unlike the three-argument constructor, this one routes the entry through AddDataEntry,
        /// so the entry also gets this node's owner ID and project.
        /// </summary>
        public ModuleEntry(string name, DataEntryBase dataEntry): this(name)
        {
            Name = name;
            AddDataEntry(dataEntry);
            Type = ModuleEntryType.User;
        }

        /// <summary>
        /// The dataEntry argument becomes this instance's DataEntry.
        /// </summary>
        public ModuleEntry(string name, DataEntryBase dataEntry, ModuleEntryType type)
        {
            Name = name;
            Type = type;
            DataEntry = dataEntry;
        }

        [XmlIgnore]
        public override DataItem DataObject
        {
            // Flushes current state into the backing item before handing it out, so callers always
            // see an up-to-date item.
            get
            {
                WriteDataItem(_dataObject);
                return _dataObject;
            }
            set
            {
                // The cast throws InvalidCastException when the value is not a
                // ModuleEntryDataItem.
                _dataObject = (ModuleEntryDataItem) value;
                ReadDataItem(_dataObject);
            }
        }

        /// <summary>
        /// Copies properties, data entries and scalar settings into the item, then lets the base
        /// class write its own fields.
        /// </summary>
        public void WriteDataItem(DataItem item)
        {
            ((ModuleEntryDataItem) item).Properties = _properties.Select(p => p.DataObject as KeyValuePairDataItem).ToList();
            ((ModuleEntryDataItem) item).DataEntries = new List<DataEntryBaseItem>();

            // DataEntries yields just the active DataEntry when one is set, otherwise the stored
            // list, so this writes one or the other.
            foreach (var entry in DataEntries)
            {
                ((ModuleEntryDataItem) item).DataEntries.Add(entry.ToDataItem());
            }

            if (DataEntry != null)
            {
                // The active entry is put at index 0 only when its ID is not already written,
                // which keeps it first and avoids a duplicate ID.
                if (!((ModuleEntryDataItem) item).DataEntries.Select(d => d.ID).Contains(DataEntry.ID))
                {
                    ((ModuleEntryDataItem) item).DataEntries.Insert(0, DataEntry.ToDataItem());
                }
            }

            ((ModuleEntryDataItem) item).Type = Type;
            ((ModuleEntryDataItem) item).OdFormat = ODFormat;
            ((ModuleEntryDataItem) item).HelpTopicIndex = HelpTopicIndex;
            ((ModuleEntryDataItem) item).AutoRefresh = AutoRefresh;
            ((ModuleEntryDataItem) item).Description = Description;
            ((ModuleEntryDataItem) item).Version = Version;

            base.WriteDataItem(item);
        }

        /// <summary>
        /// Rebuilds properties, entries and settings from the item; the order of steps decides
        /// which values ConvertedValue is computed from.
        /// </summary>
        public void ReadDataItem(DataItem item)
        {
            _dataObject = item as ModuleEntryDataItem;
            _properties = new ObservableCollection<PnDKeyValuePair>(((ModuleEntryDataItem) item).Properties
                .Select(KeyValuePairConverter.FromDataItem).ToList());

            // Clearing DataEntry first makes the DataEntries getter return the stored list, so the
            // assignment below lands in that list and its first element can become the active
            // entry.
            DataEntry = null;
            var modules = ((ModuleEntryDataItem) item).DataEntries;
            foreach (var module in modules)
            {
                var objectDictionaryColorRangeDataItem = module as ObjectDictionaryColorRangeDataItem;
                if (objectDictionaryColorRangeDataItem != null)
                {
                    var objectDictionaryEntryColorRangeOptions = _properties.FirstOrDefault(x => x.Key == EnumHelper.GetDescription(PropertiesType.IsListRange));
                    if (objectDictionaryEntryColorRangeOptions != null)
                    {
                        // bool.Parse accepts only "true" or "false" in any letter case and throws
                        // FormatException on anything else.
                        objectDictionaryColorRangeDataItem.IsListRange = bool.Parse(objectDictionaryEntryColorRangeOptions.Value);
                    }
                }
            }
            DataEntries = ((ModuleEntryDataItem) item).DataEntries.Select(DataEntryConverter.FromDataItem).ToList();
            if (DataEntries != null && DataEntries.Count > 0)
            {
                // The first converted entry becomes the active one, matching WriteDataItem, which
                // places the active entry at index 0.
                DataEntry = DataEntries[0];
            }

            Type = ((ModuleEntryDataItem) item).Type;
            // Assigning ODFormat after DataEntry recomputes ConvertedValue with the loaded format
            // rather than the one in place before the read.
            ODFormat = ((ModuleEntryDataItem) item).OdFormat;
            HelpTopicIndex = ((ModuleEntryDataItem) item).HelpTopicIndex;
            AutoRefresh = ((ModuleEntryDataItem) item).AutoRefresh;

            base.ReadDataItem(item);
        }

        [XmlElement]
        public string Version
        {
            // Version and Description live directly on the backing item, so assigning DataObject
            // replaces them without raising change notifications.
            get => _dataObject.Version;
            set
            {
                // Unchanged values return early so no PropertyChanged is raised.
                if (value == _dataObject.Version) return;
                _dataObject.Version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        [XmlElement]
        public string Description
        {
            get => _dataObject.Description;
            set
            {
                if (value == _dataObject.Description) return;
                _dataObject.Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        [XmlArray]
        public ObservableCollection<PnDKeyValuePair> Properties => _properties;
        
        [XmlIgnore]
        public DataEntryBase DataEntry
        {
            get => _dataEntry;
            // Moving the handler from the old entry to the new one means only the current entry
            // can trigger value, error and warning updates here.
            set
            {
                // Unsubscribe from data entry if any
                if (_dataEntry != null)
                {
                    _dataEntry.PropertyChanged -= DataEntryOnPropertyChanged;
                }

                _dataEntry = value;

                // Subscribe to data entry if any
                if (_dataEntry != null)
                {
                    _dataEntry.PropertyChanged += DataEntryOnPropertyChanged;
                }

                OnPropertyChanged(nameof(DataEntry));
                // Every assignment, null included, recomputes ConvertedValue; null yields an empty
                // string.
                OnDataEntryValueChanged();
            }
        }

        [XmlIgnore]
        public virtual List<DataEntryBase> DataEntries
        {
            // When DataEntry is set this returns a new one-element list, so adding to or removing
            // from the result does not change the stored list; otherwise it returns the stored
            // list itself.
            get
            {
                var entriesResult = new List<DataEntryBase>();
                if (DataEntry != null)
                {
                    entriesResult.Add(DataEntry);
                }
                else
                {
                    entriesResult = _dataEntries;
                }
                return entriesResult;
            }
            set { _dataEntries = value; }
        }

        [XmlElement]
        public ModuleEntryType Type { get; set; }

        [XmlElement]
        public string ODFormat
        {
            get => _odFormat;
            // Setting the format recomputes ConvertedValue before announcing the format change, so
            // listeners see a matching string.
            set
            {
                _odFormat = value;
                OnDataEntryValueChanged();
                OnPropertyChanged(nameof(ODFormat));
            }
        }

        [XmlIgnore]
        public string ConvertedValue
        {
            get => _convertedValue;
            // Parses the text into the object dictionary element; on success the three
            // parse-related errors are cleared, on failure one of them is set according to the
            // exception message.
            set
            {
                _convertedValue = value;
                var objectDictionaryElement = DataEntry as IObjectDictionaryElement;
                if (objectDictionaryElement != null)
                {
                    // The format used for parsing comes from the ODFormat entry in Properties, not
                    // from the ODFormat property used for display.
                    var odFormat = Properties.FirstOrDefault(i => i.Key == EnumHelper.GetDescription(PropertiesType.ODFormat))?.Value;
                    try
                    {
                        objectDictionaryElement.SetValueFromString(value, EnumHelper.GetValueFromDescription<ODFormatEnum>(odFormat));
                        objectDictionaryElement.ClearError(PnDErrorType.SyntaxError);
                        objectDictionaryElement.ClearError(PnDErrorType.NegativeNumber);
                        objectDictionaryElement.ClearError(PnDErrorType.InvalidPropertyValue);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Cannot cast \"{Value}\" to the type of the data entry. Exception {Exception}", value, e);
                        // Exception messages are matched by substring: a message about a negative
                        // sign sets NegativeNumber, one about a value too large or too small sets
                        // InvalidPropertyValue, and any other sets SyntaxError.
                        if (e.Message.Contains("could not have a negative sign"))
                        {
                            objectDictionaryElement.SetError(PnDErrorType.NegativeNumber);
                        }
                        else if (e.Message.Contains("too large or too small"))
                        {
                            objectDictionaryElement.SetError(PnDErrorType.InvalidPropertyValue);
                        }
                        else
                        {
                            objectDictionaryElement.SetError(PnDErrorType.SyntaxError);
                        }
                        // On success no ConvertedValue notification is raised here; on failure
                        // listeners are notified so the shown text can be refreshed next to the
                        // error.
                        OnPropertyChanged(nameof(ConvertedValue));
                    }
                }
                else
                {
                    OnPropertyChanged(nameof(ConvertedValue));
                }
            }
        }

        [XmlElement]
        public string HelpTopicIndex
        {
            get => _helpTopicIndex;
            set
            {
                _helpTopicIndex = value;
                OnPropertyChanged(nameof(HelpTopicIndex));
            }
        }

        [XmlElement]
        public bool AutoRefresh
        {
            get => _autoRefresh;
            set
            {
                _autoRefresh = value;
                OnPropertyChanged(nameof(AutoRefresh));
            }
        }

        /// <summary>
        /// A node counts as having errors when its base state has them or any entry in DataEntries
        /// does; HasWarnings below follows the same rule.
        /// </summary>
        public override bool HasErrors => base.HasErrors || DataEntries.Exists(x => x.HasErrors);

        public override bool HasWarnings => base.HasWarnings || DataEntries.Exists(x => x.HasWarnings);

        /// <summary>
        /// Wires the entry to this node's owner ID and project, copies Access from the device
        /// dictionary when an object with the same index and subindex exists there, and then makes
        /// it the single active entry, replacing any previous one.
        /// </summary>
        public virtual void AddDataEntry(DataEntryBase entry, ObjectDictionary DeviceDictionary = null)
        {
            // A null entry throws NullReferenceException here, before any state changes.
            entry.SetOwnerID(OwnerID);
            entry.Owner = GetPnDProject();
            var o = entry as IObjectDictionaryElement;
            if (o != null && DeviceDictionary != null)
            {
                if (DeviceDictionary.IsObjectExist(o.Index, o.SubIndex))
                {
                    ObjectSubEntryBase objFromOd = DeviceDictionary.GetObject(o.Index, o.SubIndex);
                    o.Access = objFromOd.Access;
                }
            }

            DataEntry = entry;
        }

        public void RemoveDataEntry()
        {
            DataEntry = null;
        }

        /// <summary>
        /// Fills the supplied instance, or a new one, with a deep copy: the active entry is cloned,
        /// scalar settings are copied, and each property is rebuilt by its concrete type.
        /// </summary>
        public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = false)
        {
            var namingSettingEntry = (ModuleEntry) itemViewModel ?? new ModuleEntry();
            // Base fields are cloned first; the settings below are then laid over the instance
            // that base.Clone returns.
            namingSettingEntry = (ModuleEntry) base.Clone(namingSettingEntry, newID);

            // Passing newID on lets the cloned entry receive a new ID when the clone does.
            namingSettingEntry.DataEntry = DataEntry?.Clone(null, newID) as DataEntryBase;
            namingSettingEntry.Name = Name;
            namingSettingEntry.Type = Type;
            // This assignment recomputes the clone's ConvertedValue from the cloned entry.
            namingSettingEntry.ODFormat = ODFormat;
            namingSettingEntry.HelpTopicIndex = HelpTopicIndex;
            namingSettingEntry.AutoRefresh = AutoRefresh;
            namingSettingEntry.Description = Description;
            namingSettingEntry.PositionNo = PositionNo;
            namingSettingEntry.Version = Version;

            //Properties
            var keyValuePairs = new List<PnDKeyValuePair>();
            // Type checks run in order and the first match wins; each branch copies only the
            // members listed for that type, and null items are skipped.
            this.Properties.ToList().ForEach(x =>
            {
                if (x is ComboBoxPropertyKeyValuePair keyValuePair)
                {
                    keyValuePairs.Add(new ComboBoxPropertyKeyValuePair()
                    {
                        Key = keyValuePair.Key,
                        Value = keyValuePair.Value,
                        IsControlEnabled = keyValuePair.IsControlEnabled,
                        PropertyType = keyValuePair.PropertyType,
                        PropertyValue = keyValuePair.PropertyValue
                    });
                }
                else if (x is ColorRangeProperty colorRangeProperty)
                {
                    keyValuePairs.Add(new ColorRangeProperty()
                    {
                        Key = colorRangeProperty.Key,
                        Value = colorRangeProperty.Value,
                        MaxRange = colorRangeProperty.MaxRange,
                        MinRange = colorRangeProperty.MinRange,
                        PropertyType = colorRangeProperty.PropertyType,
                        RangeColor = colorRangeProperty.RangeColor,
                        RangeDescription = colorRangeProperty.RangeDescription,
                        RangeIsBolded = colorRangeProperty.RangeIsBolded,
                        IsControlEnabled = colorRangeProperty.IsControlEnabled
                    });
                }
                else if (x is CheckBoxPropertyKeyValuePair checkBox)
                {
                    keyValuePairs.Add(new CheckBoxPropertyKeyValuePair()
                    {
                        Key = checkBox.Key, 
                        Value = checkBox.Value,
                        PropertyType = checkBox.PropertyType                      
                    });
                }
                else if (x is ButtonPropertyKeyValuePair button)
                {
                    keyValuePairs.Add(new ButtonPropertyKeyValuePair()
                    {
                        Key = button.Key, 
                        Value = button.Value,
                        PropertyType = button.PropertyType                      
                    });
                }
                else if (x is DateTimePropertyKeyValuePair dateTime)
                {
                    keyValuePairs.Add(new DateTimePropertyKeyValuePair()
                    {
                        Key = dateTime.Key, 
                        Value = dateTime.Value,
                        PropertyType = dateTime.PropertyType                      
                    });
                }
                else
                {
                    if (x != null)
                    {
                        PnDKeyValuePair plainPair = x;
                        keyValuePairs.Add(new PnDKeyValuePair()
                        {
                            Key = plainPair.Key,
                            Value = plainPair.Value,
                        });
                    }
                }
            });
            // The backing field is replaced directly because Properties has no setter.
            namingSettingEntry._properties = new ObservableCollection<PnDKeyValuePair>(keyValuePairs);

            return namingSettingEntry;
        }

        /// <summary>
        /// Takes a clone of the argument rather than the argument itself and returns this node for
        /// chained calls; a null argument throws.
        /// </summary>
        public ItemViewModel WithDataEntry(DataEntryBase dataEntry, bool newID = false)
        {
            DataEntry = (DataEntryBase) dataEntry.Clone(null, newID);

            return this;
        }

        /// <summary>
        /// Only the active DataEntry receives the new owner; entries held only in the stored list
        /// are not updated here.
        /// </summary>
        public override void SetOwnerID(Guid ownerID)
        {
            base.SetOwnerID(ownerID);
            if (DataEntry != null)
            {
                DataEntry.OwnerID = ownerID;
                DataEntry.Owner = GetPnDProject();
            }
        }

        public bool IsSystemDeviceConnectedAny()
        {
            PnDSystem system = GetPnDSystem();
            // Comparing with true turns a missing system or device, which gives null, into false.
            return system?.SystemDevice?.IsConnectedAny == true;
        }

        public DeviceConnectionStateInfo GetSystemDeviceConnectionState()
        {
            PnDSystem system = GetPnDSystem();

            // Any missing link in the chain yields the default DeviceConnectionStateInfo.
            return system?.SystemDevice?.ConnectionState ?? default(DeviceConnectionStateInfo);
        }

        public SystemConnectionState GetSystemDeviceSystemConnectionState()
        {
            PnDSystem system = GetPnDSystem();
            // A missing system or device is reported as Disconnected.
            return system?.SystemDevice?.SystemConnectionState ?? SystemConnectionState.Disconnected;
        }

        public PnDPropertiesGroup GetPnDPropertiesGroup()
        {
            return Parent as PnDPropertiesGroup;
        }

        public PnDModule GetPnDModule()
        {
            return GetPnDPropertiesGroup()?.Parent as PnDModule;
        }

        public PnDModulesGroup GetPnDModulesGroup()
        {
            return GetPnDModule()?.Parent as PnDModulesGroup;
        }

        /// <summary>
        /// Accepts two layouts: module directly under a system, or module under a modules group
        /// under a system; anything else yields null.
        /// </summary>
        public PnDSystem GetPnDSystem()
        {
            PnDModule module = GetPnDModule();
            if (module?.Parent is PnDSystem system)
                return system;

            if (module?.Parent is PnDModulesGroup modulesGroup && modulesGroup.Parent is PnDSystem parentSystem)
                return parentSystem;

            return null;
        }

        /// <summary>
        /// The project sits directly above the system; a break anywhere in the chain yields null.
        /// </summary>
        public PnDProject GetPnDProject()
        {
            return GetPnDSystem()?.Parent as PnDProject;
        }

        /// <summary>
        /// Returns at most one relationship, linking this node to its active entry inside this
        /// node's owner structure.
        /// </summary>
        public virtual List<ParentChildRelationshipEntity> GetRelationships()
        {
            var relationshipSet = new List<ParentChildRelationshipEntity>();
            if (DataEntry != null)
                relationshipSet.Add(new ParentChildRelationshipEntity() {StructureID = OwnerID, ParentID = ID, ChildID = DataEntry.ID});
            return relationshipSet;
        }

        /// <summary>
        /// Reorders the list that DataEntries returns; with no active entry that is the stored
        /// list, e.g. moving index 0 to 2 in [A,B,C] removes A to give [B,C] and inserts it at 2 to
        /// give [B,C,A].
        /// </summary>
        public override void MoveItem(int sourceIndex, int destIndex)
        {
            if (sourceIndex != destIndex) //Prüfung: Position geändert?
            {
                // Negative indexes and a source past the end leave the list unchanged.
                if ((destIndex >= 0) && (sourceIndex >= 0))
                {
                    var entries = DataEntries;
                    if (sourceIndex < entries.Count)
                    {
                        var entryToMove = entries[sourceIndex];
                        entries.RemoveAt(sourceIndex);
                        // destIndex is clamped to the remaining entry count. For example, with 3
                        // remaining entries a destIndex of 7 becomes 3.
                        if (destIndex > entries.Count)
                            destIndex = entries.Count;
                        entries.Insert(destIndex, entryToMove);
                    }
                }
            }
        }

        /// <summary>
        /// Builds resource prefix + main index + "_" + additional index, each index with its first
        /// two characters removed, e.g. "0x6040" becomes "6040".
        /// </summary>
        public string CreateHelpIndex()
        {
            var helpTopicIndexBuilder = new StringBuilder(Resources.ModuleEntry_CreateHelpIndex_od_);
            var mainIndex = Properties.ToList().Find(x => x.Key == EnumHelper.GetDescription(PropertiesType.MainIndex));
            var subIndex = Properties.FirstOrDefault(x => x.Key == EnumHelper.GetDescription(PropertiesType.AdditionalIndex));
            // A missing property appends nothing, while a value shorter than two characters makes
            // Remove throw ArgumentOutOfRangeException.
            helpTopicIndexBuilder.Append(mainIndex?.Value.Remove(0, 2));
            helpTopicIndexBuilder.Append("_");
            helpTopicIndexBuilder.Append(subIndex?.Value.Remove(0, 2));
            
            return helpTopicIndexBuilder.ToString();
        }

        public override bool Dispose(bool disposing)
        {
            // A second call returns false without repeating the cleanup.
            if (Disposed) return false;

            if (disposing)
            {
                // Get rid of managed resources.
                DataEntries.Where(e => e != null).ToList().ForEach(entry => { entry.Dispose(); });
                _dataObject = null;
            }
            return base.Dispose(disposing);
        }

        protected override void CollectErrors(HashSet<PnDErrorType> errorSet)
        {
            // The HashSet keeps each error type once, however many entries report it.
            base.CollectErrors(errorSet);
            
            DataEntries.ForEach(x =>
            {
                // Entries without errors are skipped so their trees are not walked.
                if (x.HasErrors == false) return;
                x.CollectTreeErrors().ToList().ForEach(y =>
                {
                    errorSet.Add(y);
                });
            });
        }

        protected override void CollectWarnings(HashSet<PnDWarningType> warningSet)
        {
            base.CollectWarnings(warningSet);
            
            DataEntries.ForEach(x =>
            {
                // Entries without warnings are skipped; duplicate warning types collapse in the
                // set.
                if (x.HasWarnings == false) return;
                x.CollectTreeWarnings().ToList().ForEach(y =>
                {
                    warningSet.Add(y);
                });
            });
        }

        /// <summary>
        /// Handles PropertyChanged from the active entry, which the DataEntry setter subscribes; a
        /// value change refreshes ConvertedValue and error or warning changes are passed up to this
        /// node.
        /// </summary>
        protected virtual void DataEntryOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // nameof only yields the string "Value", so any entry raising a property named Value
            // triggers the refresh.
            if (e.PropertyName == nameof(dataentries.ObjectDictionaryDataEntry<int>.Value))
            {
                OnDataEntryValueChanged();
            }

            if (e.PropertyName == nameof(HasErrors))
            {
                OnChildHasErrorsChanged();
            }
            
            if (e.PropertyName == nameof(HasWarnings))
            {
                OnChildHasWarningsChanged();
            }
        }

        /// <summary>
        /// Formats the active element's value in the current ODFormat, falling back to DEC when the
        /// format is null; any other entry type gives an empty string.
        /// </summary>
        private void OnDataEntryValueChanged()
        {
            if (DataEntry is IObjectDictionaryElement objectDictionaryElement)
            {
                var odFormatEnum = ODFormat != null ? EnumHelper.GetValueFromDescription<ODFormatEnum>(ODFormat) : ODFormatEnum.DEC;
                // Writing the backing field instead of the property keeps the ConvertedValue
                // setter from parsing the value back into the element.
                _convertedValue = objectDictionaryElement.GetValueAsString(odFormatEnum);
            }
            else
            {
                _convertedValue = string.Empty;
            }

            OnPropertyChanged(nameof(ConvertedValue));
        }

        
        private bool _autoRefresh;
        private DataEntryBase _dataEntry;
        private ObservableCollection<PnDKeyValuePair> _properties = new ObservableCollection<PnDKeyValuePair>();
        private string _convertedValue;
        /// <summary>
        /// Defaults to the description of DEC, so a new node formats values as decimal.
        /// </summary>
        private string _odFormat = EnumHelper.GetDescription(ODFormatEnum.DEC);
        private string _helpTopicIndex = string.Empty;
        /// <summary>
        /// Starts with an empty item so Version and Description can be read and set before
        /// DataObject is assigned.
        /// </summary>
        private ModuleEntryDataItem _dataObject = new ModuleEntryDataItem();
        /// <summary>
        /// Holds the entries read from the data item; DataEntries returns it only while no active
        /// entry is set.
        /// </summary>
        private List<DataEntryBase> _dataEntries = new List<DataEntryBase>();
    }

    /// <summary>
    /// Pairs an unsigned time stamp with a signed measured value; the copy constructor and Clone
    /// create new instances rather than sharing one.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Time = {Time}, Value = {Value}")]
    public class ObjectDictionaryEntryMeasuredValue : IObjectDictionaryEntryMeasuredValue
    {
        public ObjectDictionaryEntryMeasuredValue(ulong time, Int64 value)
        {
            Time = time;
            Value = value;
        }
        public ObjectDictionaryEntryMeasuredValue(IObjectDictionaryEntryMeasuredValue objectDictionaryEntryMeasuredValue)
        {
            Time = objectDictionaryEntryMeasuredValue.Time;
            Value = objectDictionaryEntryMeasuredValue.Value;
        }

        public UInt64 Time { get; set; }
        public Int64 Value { get; set; }

        /// <summary>
        /// Returns a copy shifted later by timeOffset, e.g. time 100 with offset 50 gives 150; in
        /// the default unchecked context a sum past UInt64.MaxValue wraps around.
        /// </summary>
        public IObjectDictionaryEntryMeasuredValue Clone(UInt64 timeOffset)
        {
            return new ObjectDictionaryEntryMeasuredValue(Time + timeOffset, Value);
        }
    }
}
