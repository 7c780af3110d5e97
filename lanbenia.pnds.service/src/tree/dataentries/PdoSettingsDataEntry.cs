/*
 * Holds the settings of one PDO, checks them against the device's rules and converts them into a
 * PdoSettingsDataItem for saving; every public property is XmlIgnore, so the data item is how the
 * entry is stored. Validate runs again when the transmission type, the active state or the mapped
 * objects change, and it collects the PDO errors in one pass. The COB-ID's IsValid changes are
 * passed on as IsActive. The text setters for inhibit time and event timer each report a parse
 * error on their own field reporter, and the entry itself shows that error for as long as either
 * field still has one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.service.tree.dataentries
{
    /// <summary>
    /// The settings of one receive or transmit PDO: COB-ID, transmission type, inhibit time, event
    /// timer, SYNC start value and the mapped objects (at most 8, together at most 64 bits). The
    /// direction, the COB-ID instance and the mapped objects collection are set once.
    /// </summary>
    [Serializable]
    public class PdoSettingsDataEntry : DataEntryBase
    {
        /// <summary>
        /// Validate checks both limits: for example, four 16-bit objects add up to 64 bits and
        /// pass, but a fifth 8-bit object makes 72 and raises the size error.
        /// </summary>
        private const int MaxMappedObjects = 8;
        private const int MaxMappedBits = 64;

        /// <summary>
        /// Nullable, so the first assignment may pick either direction; reading before that gives
        /// false.
        /// </summary>
        private bool? _isRx;
        private PdoCobID _cobID;
        private ObservableCollection<CanAddress> _mappedObjects;
        /// <summary>
        /// 255 is event-driven, so a new entry passes the transmission type check.
        /// </summary>
        private byte _transmissionType = 255;
        private ushort _inhibitTime;
        private ushort _eventTimer;
        private byte _syncStartValue;
        private bool _isExpanded;

        [XmlIgnore]
        public bool IsRx
        {
            get => _isRx ?? false;
            set
            {
                // Assigning the direction it already has is allowed; only a change throws.
                if (_isRx.HasValue && _isRx.Value != value)
                    throw new InvalidOperationException(Properties.Resources.PdoSettingsDataEntry_IsRx_Changing_IsRx_is_not_allowed);
                _isRx = value;
            }
        }

        [XmlIgnore]
        public PdoCobID CobID
        {
            get => _cobID;
            set
            {
                // Assigning the same instance again is allowed; a different instance throws.
                if (_cobID != null && !ReferenceEquals(_cobID, value))
                    throw new InvalidOperationException(Properties.Resources.PdoSettingsDataEntry_CobID_Changing_PdoCobID_instance_is_not_allowed);
                _cobID = value;
                // Passes valid-bit changes on as IsActive, so views bound to IsActive update even
                // when the COB-ID's valid bit is changed directly.
                _cobID.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(PdoCobID.IsValid))
                        OnPropertyChanged(nameof(IsActive));
                };
            }
        }

        [XmlIgnore]
        public ObservableCollection<CanAddress> MappedObjects
        {
            get => _mappedObjects;
            set
            {
                if (_mappedObjects != null && !ReferenceEquals(_mappedObjects, value))
                    throw new InvalidOperationException(Properties.Resources.PdoSettingsDataEntry_MappedObjects_Replacing_Mapped_Objects_collection_is_not_allowed);
                _mappedObjects = value;
                // Any add, remove, replace or reset of the mapped objects marks the entry modified
                // and validates it again.
                _mappedObjects.CollectionChanged += MappedObjectsChanged;
            }
        }

        /// <summary>
        /// An active PDO is one whose COB-ID is valid.
        /// </summary>
        [XmlIgnore]
        public bool IsActive
        {
            // IsActive stores nothing of its own: it is the inverse of COB-ID bit 31. Without a
            // COB-ID it reads false and ignores writes.
            get => CobID?.IsValid ?? false;
            set
            {
                if (CobID == null || CobID.IsValid == value)
                    return;
                // This raises IsValid on the COB-ID, which comes back here as an IsActive change;
                // Validate then runs, and deactivating clears every PDO error.
                CobID.IsValid = value;
                Validate();
            }
        }

        [XmlIgnore]
        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        [XmlIgnore]
        public byte TransmissionType
        {
            get => _transmissionType;
            set
            {
                // SetProperty returns true only when the value changed, so setting the same type
                // again neither marks the entry modified nor validates it.
                if (SetProperty(ref _transmissionType, value))
                {
                    IsModified = true;
                    Validate();
                }
            }
        }

        /// <summary>
        /// In multiples of 100 µs.
        /// </summary>
        [XmlIgnore]
        public ushort InhibitTime
        {
            get => _inhibitTime;
            set
            {
                // Setting the number directly does not set IsModified; only the text setter does.
                // For example, 10 means 1 ms.
                if (SetProperty(ref _inhibitTime, value))
                    OnPropertyChanged(nameof(InhibitTimeAsString));
            }
        }

        /// <summary>
        /// In milliseconds.
        /// </summary>
        [XmlIgnore]
        public ushort EventTimer
        {
            get => _eventTimer;
            set
            {
                if (SetProperty(ref _eventTimer, value))
                    OnPropertyChanged(nameof(EventTimerAsString));
            }
        }

        [XmlIgnore]
        public byte SyncStartValue
        {
            get => _syncStartValue;
            set => SetProperty(ref _syncStartValue, value);
        }

        [XmlIgnore]
        public IErrorWarningReporter InhibitTimeErrorsWarnings { get; } = new FieldErrorWarningReporter();

        [XmlIgnore]
        public IErrorWarningReporter EventTimerErrorsWarnings { get; } = new FieldErrorWarningReporter();

        [XmlIgnore]
        public string InhibitTimeAsString
        {
            get => InhibitTime.ToString(CultureInfo.InvariantCulture);
            set
            {
                // Bad text leaves InhibitTime as it was and only records the error; "70000" fails
                // because it is above 65535.
                if (ParseField(value, InhibitTimeErrorsWarnings, out var inhibitTime))
                {
                    InhibitTime = inhibitTime;
                    IsModified = true;
                }
            }
        }

        [XmlIgnore]
        public string EventTimerAsString
        {
            get => EventTimer.ToString(CultureInfo.InvariantCulture);
            set
            {
                if (ParseField(value, EventTimerErrorsWarnings, out var eventTimer))
                {
                    EventTimer = eventTimer;
                    IsModified = true;
                }
            }
        }

        /// <summary>
        /// Checks the rules a device accepts for an active PDO; an inactive PDO is always valid.
        /// </summary>
        public bool Validate()
        {
            // The list starts empty, so an inactive PDO ends up with no errors.
            var errors = new List<PnDErrorType>();
            if (IsActive)
            {
                // CobID.Validate also sets or clears the COB-ID's own error.
                if (CobID != null && !CobID.Validate())
                    errors.Add(PnDErrorType.PdoInvalidCobId);
                // 0..240 synchronous, 254 and 255 event-driven; 241..253 are reserved.
                if (TransmissionType > 240 && TransmissionType < 254)
                    errors.Add(PnDErrorType.PdoInvalidTransmissionType);
                // A missing collection counts as zero mapped objects and raises the count-zero
                // error.
                var count = MappedObjects?.Count ?? 0;
                if (count == 0)
                    errors.Add(PnDErrorType.PdoMappedObjectCountZero);
                if (count > MaxMappedObjects)
                    errors.Add(PnDErrorType.PdoMappedObjectCountExceedsMaximum);
                // Lengths are in bits, so two 32-bit objects pass and a third one fails.
                if (MappedObjects != null && MappedObjects.Sum(m => m.ObjectLength) > MaxMappedBits)
                    errors.Add(PnDErrorType.PdoMappedObjectsSizeExceedsMaximum);
            }
            // Clears each PDO error type not found in this run, then sets the ones found, so
            // errors fixed since the last run are removed.
            ClearErrors(PnDErrorGroups.PdoErrors.Except(errors));
            SetErrors(errors);
            return errors.Count == 0;
        }

        /// <summary>
        /// The base class's integer value is mapped onto the transmission type.
        /// </summary>
        public override void SetValueFromInt(int value) => TransmissionType = (byte)value;

        /// <summary>
        /// Uses decimal text only and ignores dataFormat; byte.Parse throws on text that is not a
        /// number or is above 255.
        /// </summary>
        public override void SetValueFromString(string valueStr, ODFormatEnum dataFormat) => TransmissionType = byte.Parse(valueStr, CultureInfo.InvariantCulture);

        public override int GetValueAsInt() => TransmissionType;

        public override DataEntryBaseItem ToDataItem()
        {
            // Starts from the base entry's data item and copies each mapped object into a new
            // CanAddressDataItem; if there are no mapped objects, the list stays null.
            var item = new PdoSettingsDataItem(base.ToDataItem())
            {
                IsRx = IsRx,
                TransmissionType = TransmissionType,
                InhibitTime = InhibitTime,
                EventTimer = EventTimer,
                SyncStartValue = SyncStartValue,
                LastReadUnit = LastReadUnit,
                MappedObjects = MappedObjects?.Select(m => new CanAddressDataItem
                {
                    Index = m.Index,
                    SubIndex = m.SubIndex,
                    Accessable = m.Accessable,
                    ObjectLength = m.ObjectLength,
                    Description = m.Description
                }).ToList()
            };
            // The COB-ID block is written only when a COB-ID exists; it stores the raw Value and
            // also the CanID, IsValid and IsReserved taken from it.
            if (CobID != null)
            {
                item.CobID = new PdoCobIdDataItem
                {
                    ID = CobID.ID,
                    OwnerID = CobID.OwnerID,
                    Value = CobID.Value,
                    CanID = CobID.CanID,
                    IsValid = CobID.IsValid,
                    IsReserved = CobID.IsReserved,
                    Frame = CobID.Frame
                };
            }
            return item;
        }

        private void MappedObjectsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsModified = true;
            Validate();
        }

        private bool ParseField(string text, IErrorWarningReporter reporter, out ushort value)
        {
            // NumberStyles.Integer accepts surrounding whitespace and a sign, but negative numbers
            // still fail for ushort.
            var ok = ushort.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            if (ok)
                reporter.ClearError(PnDErrorType.InputValueError);
            else
                reporter.SetError(PnDErrorType.InputValueError);
            // The entry carries the input error as long as one of its fields does.
            if (InhibitTimeErrorsWarnings.HasLocalErrors || EventTimerErrorsWarnings.HasLocalErrors)
                SetError(PnDErrorType.InputValueError);
            else
                ClearError(PnDErrorType.InputValueError);
            return ok;
        }

        /// <summary>
        /// Holds the input errors of one text field of the entry.
        /// </summary>
        private sealed class FieldErrorWarningReporter : ItemViewModel
        {
        }
    }
}
