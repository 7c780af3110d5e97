/*
 * Converts a persisted data item into the matching tree data entry used by the service layer. A
 * single static method first probes the item's runtime type by reflection for a TemplateValue or
 * Value property to pick a generic entry type. It then checks a fixed set of exact item types: six
 * of them build and return a filled entry at once, while six others only replace the chosen type.
 * The chosen type is created with its parameterless constructor, given the shared base fields, and
 * then receives type-specific fields, either by property name through reflection or through direct
 * casts. Nothing is kept between calls; each call builds a new entry.
 */
using System;
using System.Linq;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.model.persistance.tree.communication;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.tree.shared;
using lanbenia.wpfbase.converters;
#nullable enable


namespace lanbenia.pnds.service.tree.dataentries
{
    public static class DataEntryConverter
    {
        /// <summary>
        /// Returns null for a null item, and for any item whose runtime type has neither a
        /// TemplateValue nor a Value property and is not one of the exact types tested below. Type
        /// tests use GetType() ==, so a subclass of a listed item type does not take that type's
        /// branch and falls through to the reflective path. Other failures throw instead of
        /// returning null, for example when a property looked up by name is missing on the item or
        /// on the new entry.
        /// </summary>
        [Obsolete("This is deprecated, Use the DataObject for the individual classes. See OscilloscopeSettingsDataEntry for example.")]
        public static DataEntryBase? FromDataItem(DataEntryBaseItem item)
        {
            if (item == null)
            {
                return null;
            }
            // The reflection probe sets these four locals, and the copy steps after instantiation
            // read them. The exact-type checks may replace type but never reset the three flags,
            // so the flag-driven copies still run against the replacement type.
            Type? type = null;
            bool isTemplate = false;
            bool isSimple = false;
            bool isgroup = false;

            // Template items take priority: an item exposing TemplateValue is never treated as a
            // plain Value item, even if it also has Value. Example: an item whose TemplateValue is
            // declared as int and which has a GroupName property maps to GroupedODCollection<int>;
            // without GroupName it maps to ObjectDictionaryDataEntry<int>.
            if (item is { } && item.GetType().GetProperty("TemplateValue") is not null)
            {
                // The declared property type, not the runtime type of the stored value, becomes
                // the generic argument, so a property declared as object yields an entry closed
                // over object.
                Type itemType = item.GetType().GetProperty("TemplateValue").PropertyType;

                if (item.GetType().GetProperty("GroupName") is not null)
                {
                    // MakeGenericType closes the open generic definition over the item's value
                    // type; isgroup later triggers copying of the group name, index and expanded
                    // state into the new entry.
                    type = typeof(ObjectDictionaryListViewModel.GroupedODCollection<>).MakeGenericType(itemType);
                    isgroup = true;
                }
                else
                    type = typeof(ObjectDictionaryDataEntry<>).MakeGenericType(itemType);
                isTemplate = true;
            }
            else if (item is { } && item.GetType().GetProperty("Value") is not null)
            {
                // Example: an item with a Value property declared as double maps to
                // DataEntry<double>, and isSimple later copies that Value across by name.
                Type itemType = item.GetType().GetProperty("Value").PropertyType;
                type = typeof(DataEntry<>).MakeGenericType(itemType);
                isSimple = true;
            }


            // The direct-construction branches return before Activator is reached, so any type
            // chosen by reflection above is discarded for these item types. Each copies the same
            // thirteen base fields by hand and then its subtype fields; the reflective path below
            // also copies LastReadUnit.
            if (item.GetType() == typeof(BlobDataEntryDataItem))
            {
                return new BlobDataEntry()
                {
                    Access = item.Access,
                    Unit = item.Unit,
                    ValueType = item.ValueType,
                    DataEntryType = item.DataEntryType,
                    ID = item.ID,
                    OwnerID = item.OwnerID,
                    Name = item.Name,
                    PositionNo = item.PositionNo,
                    IsEditable = item.IsEditable,
                    IsVisible = item.IsVisible,
                    Accessibility = item.Accessibility,
                    Editability = item.Editability,
                    ObjectVersion = item.ObjectVersion,
                    Value = ((BlobDataEntryDataItem)item).Value
                };
            }

            if (item.GetType() == typeof(PdoSettingsDataItem))
            {
                // The scalar PDO settings go into the object initializer; the mapped objects and
                // the COB-ID are built afterwards as new objects, not taken over from the item.
                PdoSettingsDataEntry pdoSettings = new PdoSettingsDataEntry()
                {
                    Access = item.Access,
                    Unit = item.Unit,
                    ValueType = item.ValueType,
                    DataEntryType = item.DataEntryType,
                    ID = item.ID,
                    OwnerID = item.OwnerID,
                    Name = item.Name,
                    PositionNo = item.PositionNo,
                    IsEditable = item.IsEditable,
                    IsVisible = item.IsVisible,
                    Accessibility = item.Accessibility,
                    Editability = item.Editability,
                    ObjectVersion = item.ObjectVersion,
                    IsRx = ((PdoSettingsDataItem)item).IsRx,
                    TransmissionType = ((PdoSettingsDataItem)item).TransmissionType,
                    InhibitTime = ((PdoSettingsDataItem)item).InhibitTime,
                    EventTimer = ((PdoSettingsDataItem)item).EventTimer,
                    SyncStartValue = ((PdoSettingsDataItem)item).SyncStartValue
                };
                // Each mapped object becomes a new CanAddress with the same five fields, kept in
                // the item's order. If MappedObjects is null, Select throws ArgumentNullException.
                pdoSettings.MappedObjects = new System.Collections.ObjectModel.ObservableCollection<CanAddress>(((PdoSettingsDataItem)item).MappedObjects.Select(mo => new CanAddress()
                {
                    Description = mo.Description,
                    Accessable = mo.Accessable,
                    Index = mo.Index,
                    ObjectLength = mo.ObjectLength,
                    SubIndex = mo.SubIndex
                }).ToList());

                // The COB-ID is likewise rebuilt field by field as a new PdoCobID; a null CobID on
                // the item throws NullReferenceException on the first field read.
                pdoSettings.CobID = new PdoCobID()
                {
                    ID = ((PdoSettingsDataItem)item).CobID.ID,
                    CanID = ((PdoSettingsDataItem)item).CobID.CanID,
                    Frame = ((PdoSettingsDataItem)item).CobID.Frame,
                    IsReserved = ((PdoSettingsDataItem)item).CobID.IsReserved,
                    IsValid = ((PdoSettingsDataItem)item).CobID.IsValid,
                    Value = ((PdoSettingsDataItem)item).CobID.Value,

                };
                // The new COB-ID takes the OwnerID of the item's COB-ID, not the OwnerID of the
                // PDO item itself.
                pdoSettings.CobID.OwnerID = ((PdoSettingsDataItem)item).CobID.OwnerID;

                return pdoSettings;
            }

            if (item.GetType() == typeof(EthernetSettingsDataItem))
            {
                // The item's StaticIp and Ip map to StaticIP and IP on the entry; the names differ
                // only in casing, so they are matched by hand here and not by property name.
                return new EthernetSettingsDataEntry()
                {
                    Access = item.Access,
                    Unit = item.Unit,
                    ValueType = item.ValueType,
                    DataEntryType = item.DataEntryType,
                    ID = item.ID,
                    OwnerID = item.OwnerID,
                    Name = item.Name,
                    PositionNo = item.PositionNo,
                    IsEditable = item.IsEditable,
                    IsVisible = item.IsVisible,
                    Accessibility = item.Accessibility,
                    Editability = item.Editability,
                    ObjectVersion = item.ObjectVersion,
                    StaticIP = ((EthernetSettingsDataItem)item).StaticIp,
                    IP = ((EthernetSettingsDataItem)item).Ip,
                    SubnetMask = ((EthernetSettingsDataItem)item).SubnetMask,
                    Gateway = ((EthernetSettingsDataItem)item).Gateway
                };
            }

            // The positioning entry combines the ramp fields (acceleration, deceleration,
            // velocity), the shared IsChecked and Pause fields and its own Position. Each cast
            // chain must succeed for a MovingTestPositioningModeDataItem instance, otherwise the
            // conversion throws InvalidCastException.
            if (item.GetType() == typeof(MovingTestPositioningModeDataItem))
            {
                return new MovingTestPositioningModeDataEntry()
                {
                    Access = item.Access,
                    Unit = item.Unit,
                    ValueType = item.ValueType,
                    DataEntryType = item.DataEntryType,
                    ID = item.ID,
                    OwnerID = item.OwnerID,
                    Name = item.Name,
                    PositionNo = item.PositionNo,
                    IsEditable = item.IsEditable,
                    IsVisible = item.IsVisible,
                    Accessibility = item.Accessibility,
                    Editability = item.Editability,
                    ObjectVersion = item.ObjectVersion,
                    Acceleration = ((MovingTestVelocityModeDataItem)(MovingTestPositioningModeDataItem)item).Acceleration,
                    Deceleration = ((MovingTestVelocityModeDataItem)(MovingTestPositioningModeDataItem)item).Deceleration,
                    Velocity = ((MovingTestVelocityModeDataItem)(MovingTestPositioningModeDataItem)item).Velocity,
                    IsChecked = ((MovingTestDataItem)(MovingTestPositioningModeDataItem)item).IsChecked,
                    Pause = ((MovingTestDataItem)(MovingTestPositioningModeDataItem)item).Pause,
                    Position = ((MovingTestPositioningModeDataItem)item).Position
                };
            }

            // The torque entry has no ramp or velocity fields; besides IsChecked and Pause it
            // takes the target torque, maximum torque and torque slope.
            if (item.GetType() == typeof(MovingTestTorqueModeDataItem))
            {
                return new MovingTestTorqueModeDataEntry()
                {
                    Access = item.Access,
                    Unit = item.Unit,
                    ValueType = item.ValueType,
                    DataEntryType = item.DataEntryType,
                    ID = item.ID,
                    OwnerID = item.OwnerID,
                    Name = item.Name,
                    PositionNo = item.PositionNo,
                    IsEditable = item.IsEditable,
                    IsVisible = item.IsVisible,
                    Accessibility = item.Accessibility,
                    Editability = item.Editability,
                    ObjectVersion = item.ObjectVersion,
                    IsChecked = ((MovingTestDataItem)(MovingTestTorqueModeDataItem)item).IsChecked,
                    Pause = ((MovingTestDataItem)(MovingTestTorqueModeDataItem)item).Pause,
                    TargetTorque = ((MovingTestTorqueModeDataItem)item).TargetTorque,
                    MaxTorque = ((MovingTestTorqueModeDataItem)item).MaxTorque,
                    TorqueSlope = ((MovingTestTorqueModeDataItem)item).TorqueSlope
                };
            }

            // The velocity entry gets the three ramp fields plus IsChecked and Pause, but no
            // Position.
            if (item.GetType() == typeof(MovingTestVelocityModeDataItem))
            {
                return new MovingTestVelocityModeDataEntry()
                {
                    Access = item.Access,
                    Unit = item.Unit,
                    ValueType = item.ValueType,
                    DataEntryType = item.DataEntryType,
                    ID = item.ID,
                    OwnerID = item.OwnerID,
                    Name = item.Name,
                    PositionNo = item.PositionNo,
                    IsEditable = item.IsEditable,
                    IsVisible = item.IsVisible,
                    Accessibility = item.Accessibility,
                    Editability = item.Editability,
                    ObjectVersion = item.ObjectVersion,
                    Acceleration = ((MovingTestVelocityModeDataItem)item).Acceleration,
                    Deceleration = ((MovingTestVelocityModeDataItem)item).Deceleration,
                    Velocity = ((MovingTestVelocityModeDataItem)item).Velocity,
                    IsChecked = ((MovingTestDataItem)(MovingTestVelocityModeDataItem)item).IsChecked,
                    Pause = ((MovingTestDataItem)(MovingTestVelocityModeDataItem)item).Pause
                };
            }

            // For these six object dictionary item types, a fixed non-generic entry type replaces
            // any generic type chosen above. If such an item also exposes TemplateValue,
            // isTemplate stays true, so the TemplateValue, Index, SubIndex, IsSafeValue and Value
            // copies below run on the concrete entry as well as its own type-specific copy.
            if (item.GetType() == typeof(ObjectDictionaryMaskedListDataItem))
            {
                type = typeof(ObjectDictionaryMaskedListDataEntry);
            }
            else if (item.GetType() == typeof(ObjectDictionaryBitDataItem))
            {
                type = typeof(ObjectDictionaryBitDataEntry);
            }
            else if (item.GetType() == typeof(ObjectDictionaryListDataItem))
            {
                type = typeof(ObjectDictionaryListDataEntry);
            }
            else if (item.GetType() == typeof(ObjectDictionaryMaskedBitDataItem))
            {
                type = typeof(ObjectDictionaryMaskedBitDataEntry);
            }
            else if (item.GetType() == typeof(ObjectDictionaryMaskedDataItem))
            {
                type = typeof(ObjectDictionaryMaskedDataEntry);
            }
            else if (item.GetType() == typeof(ObjectDictionaryColorRangeDataItem))
            {
                type = typeof(ObjectDictionaryColorRangeDataEntry);
            }

            // Reached with a null type only when neither the reflection probe nor an exact-type
            // check chose one.
            if (type is null)
            {
                return null;
            }

            // Activator needs a public parameterless constructor on the chosen type. The result is
            // cast to DataEntryBase for the fourteen base fields, so a created type outside that
            // hierarchy throws InvalidCastException here.
            object? data = Activator.CreateInstance(type);
            ((DataEntryBase)data).Access = item.Access;
            ((DataEntryBase)data).Unit = item.Unit;
            ((DataEntryBase)data).ValueType = item.ValueType;
            ((DataEntryBase)data).DataEntryType = item.DataEntryType;
            ((DataEntryBase)data).ID = item.ID;
            ((DataEntryBase)data).OwnerID = item.OwnerID;
            ((DataEntryBase)data).Name = item.Name;
            ((DataEntryBase)data).PositionNo = item.PositionNo;
            ((DataEntryBase)data).IsEditable = item.IsEditable;
            ((DataEntryBase)data).IsVisible = item.IsVisible;
            ((DataEntryBase)data).Accessibility = item.Accessibility;
            ((DataEntryBase)data).Editability = item.Editability;
            ((DataEntryBase)data).ObjectVersion = item.ObjectVersion;
            ((DataEntryBase)data).LastReadUnit = item.LastReadUnit;

            // The group settings are written into the object returned by the new entry's
            // MyCustomGroupName getter, so that getter must already return an instance after
            // construction; if it returns null, the next line throws NullReferenceException. The
            // item's GroupName, GroupIndex and Expanded become Name, Index and Expanded on that
            // object.
            if (isgroup)
            {
                object? groupinfo = data?.GetType().GetProperty("MyCustomGroupName").GetValue(data);
                object? oDLGroupName = item.GetType().GetProperty("GroupName").GetValue(item);
                groupinfo.GetType().GetProperty("Name").SetValue(groupinfo, oDLGroupName);
                object? oDLGroupIndex = item.GetType().GetProperty("GroupIndex").GetValue(item);
                groupinfo.GetType().GetProperty("Index").SetValue(groupinfo, oDLGroupIndex);
                object? oDLGroupExpanded = item.GetType().GetProperty("Expanded").GetValue(item);
                groupinfo.GetType().GetProperty("Expanded").SetValue(groupinfo, oDLGroupExpanded);
            }

            // Copying is by property name, so the item and the entry must both expose
            // TemplateValue, Index, SubIndex and IsSafeValue. A missing name throws
            // NullReferenceException, and a value whose type does not fit the target property
            // makes SetValue throw ArgumentException.
            if (isTemplate)
            {
                object? templateValue = item.GetType().GetProperty("TemplateValue").GetValue(item);
                data?.GetType().GetProperty("TemplateValue").SetValue(data, templateValue);
                object? index = item.GetType().GetProperty("Index").GetValue(item);
                data?.GetType().GetProperty("Index").SetValue(data, index);
                object? subindex = item.GetType().GetProperty("SubIndex").GetValue(item);
                data?.GetType().GetProperty("SubIndex").SetValue(data, subindex);
                object? safevalue = item.GetType().GetProperty("IsSafeValue").GetValue(item);
                data?.GetType().GetProperty("IsSafeValue").SetValue(data, safevalue);
            }

            // The non-short-circuit | on two bools gives the same result as ||. Template items
            // therefore also need a Value property on both the item and the entry, not only simple
            // items.
            if (isSimple | isTemplate)
            {
                object? value = item.GetType().GetProperty("Value").GetValue(item);
                data?.GetType().GetProperty("Value").SetValue(data, value);
            }


            if (type == typeof(GroupedODCollectionDataItem<>)) // if the type is GroupedODCollectionDataItem then also need to set the ObjectDictionaryBitDataEntry values
            {
                ((ObjectDictionaryBitDataEntry)data).Index = ((ObjectDictionaryBitDataItem)item).Index;
                ((ObjectDictionaryBitDataEntry)data).SubIndex = ((ObjectDictionaryBitDataItem)item).SubIndex;
                ((ObjectDictionaryBitDataEntry)data).BitDescription = ((ObjectDictionaryBitDataItem)item).BitDescription;
                ((ObjectDictionaryBitDataEntry)data).BitIndex = ((ObjectDictionaryBitDataItem)item).BitIndex;
                ((ObjectDictionaryBitDataEntry)data).FalseBitLabel = ((ObjectDictionaryBitDataItem)item).FalseBitLabel;
                ((ObjectDictionaryBitDataEntry)data).LastReadBitValue = ((ObjectDictionaryBitDataItem)item).LastReadBitValue;
                ((ObjectDictionaryBitDataEntry)data).TrueBitLabel = ((ObjectDictionaryBitDataItem)item).TrueBitLabel;
            }


            // Bit entries get their index, bit position, description, both labels and the last
            // read bit value through direct casts, in addition to the base fields copied above.
            if (type == typeof(ObjectDictionaryBitDataEntry))
            {
                ((ObjectDictionaryBitDataEntry)data).Index = ((ObjectDictionaryBitDataItem)item).Index;
                ((ObjectDictionaryBitDataEntry)data).SubIndex = ((ObjectDictionaryBitDataItem)item).SubIndex;
                ((ObjectDictionaryBitDataEntry)data).BitDescription = ((ObjectDictionaryBitDataItem)item).BitDescription;
                ((ObjectDictionaryBitDataEntry)data).BitIndex = ((ObjectDictionaryBitDataItem)item).BitIndex;
                ((ObjectDictionaryBitDataEntry)data).FalseBitLabel = ((ObjectDictionaryBitDataItem)item).FalseBitLabel;
                ((ObjectDictionaryBitDataEntry)data).LastReadBitValue = ((ObjectDictionaryBitDataItem)item).LastReadBitValue;
                ((ObjectDictionaryBitDataEntry)data).TrueBitLabel = ((ObjectDictionaryBitDataItem)item).TrueBitLabel;
            }

            // Index and SubIndex are set here; the entry's own ReadDataItem, which receives the
            // whole item, fills in the rest of the list contents.
            if (type == typeof(ObjectDictionaryListDataEntry))
            {
                ((ObjectDictionaryListDataEntry)data).Index = ((ObjectDictionaryListDataItem)item).Index;
                ((ObjectDictionaryListDataEntry)data).SubIndex = ((ObjectDictionaryListDataItem)item).SubIndex;

                ((ObjectDictionaryListDataEntry)data).ReadDataItem(item);
            }

            // Masked bit entries add the bit number and the mask description to the object
            // dictionary address.
            if (type == typeof(ObjectDictionaryMaskedBitDataEntry))
            {
                ((ObjectDictionaryMaskedBitDataEntry)data).Index = ((ObjectDictionaryMaskedBitDataItem)item).Index;
                ((ObjectDictionaryMaskedBitDataEntry)data).SubIndex = ((ObjectDictionaryMaskedBitDataItem)item).SubIndex;
                ((ObjectDictionaryMaskedBitDataEntry)data).BitNumber = ((ObjectDictionaryMaskedBitDataItem)item).BitNumber;
                ((ObjectDictionaryMaskedBitDataEntry)data).BitMaskDescription = ((ObjectDictionaryMaskedBitDataItem)item).BitMaskDescription;
            }

            // Masked entries carry both the shift and the mask, with its description, alongside
            // the object dictionary address.
            if (type == typeof(ObjectDictionaryMaskedDataEntry))
            {
                ((ObjectDictionaryMaskedDataEntry)data).Index = ((ObjectDictionaryMaskedDataItem)item).Index;
                ((ObjectDictionaryMaskedDataEntry)data).SubIndex = ((ObjectDictionaryMaskedDataItem)item).SubIndex;
                ((ObjectDictionaryMaskedDataEntry)data).BitShift = ((ObjectDictionaryMaskedDataItem)item).BitShift;
                ((ObjectDictionaryMaskedDataEntry)data).BitMask = ((ObjectDictionaryMaskedDataItem)item).BitMask;
                ((ObjectDictionaryMaskedDataEntry)data).BitMaskDescription = ((ObjectDictionaryMaskedDataItem)item).BitMaskDescription;
            }

            // As with plain lists, only the address is set here and the entry's ReadDataItem reads
            // the remaining list data from the item.
            if (type == typeof(ObjectDictionaryMaskedListDataEntry))
            {
                ((ObjectDictionaryMaskedListDataEntry)data).Index = ((ObjectDictionaryMaskedListDataItem)item).Index;
                ((ObjectDictionaryMaskedListDataEntry)data).SubIndex = ((ObjectDictionaryMaskedListDataItem)item).SubIndex;
                ((ObjectDictionaryMaskedListDataEntry)data).ReadDataItem(item);
            }

            // The default colour and each range colour are stored as strings passed to
            // ColorHtmlStringConverter.
            if (type == typeof(ObjectDictionaryColorRangeDataEntry))
            {
                ((ObjectDictionaryColorRangeDataEntry)data).Index = ((ObjectDictionaryColorRangeDataItem)item).Index;
                ((ObjectDictionaryColorRangeDataEntry)data).SubIndex = ((ObjectDictionaryColorRangeDataItem)item).SubIndex;
                ((ObjectDictionaryColorRangeDataEntry)data).DefaultColor = ColorHtmlStringConverter.ConvertColorFromString(((ObjectDictionaryColorRangeDataItem)item).DefaultColor);
                ((ObjectDictionaryColorRangeDataEntry)data).DefaultText = ((ObjectDictionaryColorRangeDataItem)item).DefaultText;
                ((ObjectDictionaryColorRangeDataEntry)data).IsListRange = ((ObjectDictionaryColorRangeDataItem)item).IsListRange;
                ((ObjectDictionaryColorRangeDataEntry)data).ArrangementMethod = ((ObjectDictionaryColorRangeDataItem)item).ArrangementMethod;
                ((ObjectDictionaryColorRangeDataEntry)data).SortingMethod = ((ObjectDictionaryColorRangeDataItem)item).SortingMethod;
                ((ObjectDictionaryColorRangeDataEntry)data).ListItems = new System.Collections.ObjectModel.ObservableCollection<ColorRangeProperty>(((ObjectDictionaryColorRangeDataItem)item).ListItems.Select(l => new ColorRangeProperty()
                {
                    Key = l.Key,
                    Value = l.Value,
                    PropertyType = l.PropertyType,
                    MinRange = l.MinRange,
                    MaxRange = l.MaxRange,
                    EntryValue = l.EntryValue,
                    RangeDescription = l.RangeDescription,
                    RangeColor = ColorHtmlStringConverter.ConvertColorFromString(l.RangeColor),
                    RangeIsBolded = l.RangeIsBolded,
                }).ToList());
            }

            // The colour range branch above rebuilds each list item as a new ColorRangeProperty in
            // the item's order, converting RangeColor through ColorHtmlStringConverter just like
            // the default colour. The as cast yields null only for a created object outside
            // DataEntryBase, and in that case the base-field casts above would already have
            // thrown.
            return data as DataEntryBase;
        }
    }
}
