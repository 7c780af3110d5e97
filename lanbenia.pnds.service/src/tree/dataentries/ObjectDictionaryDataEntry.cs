/*
 * Wraps one object-dictionary parameter, addressed by a 16-bit index and an 8-bit sub-index, as a
 * bindable tree data entry. Each entry holds a persisted value, a template value and a last-read
 * value that is not persisted, and list, masked-bit and masked variants build on the int form.
 * Each class keeps a private persistence item (_dataObject) that several of its properties read
 * and write straight through. The DataObject getter first pushes the entry's state into that item
 * with WriteDataItem, and the setter swaps a new item in and pulls state back with ReadDataItem.
 * Device readings arrive through SetLastReadValue or SetLastReadValueFromString, and GetParameter
 * or LastReadToValue copy them into Value. Clone passes one target object through each class
 * level, base first, while ToDataItem wraps the base level's item before adding each subclass's
 * own fields.
 */
namespace lanbenia.pnds.service.tree.dataentries
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;

    using CommunityToolkit.Mvvm.ComponentModel;

    using lanbenia.pnds.model.enums.sorting;
    using lanbenia.pnds.model.persistance;
    using lanbenia.pnds.model.persistance.shared;
    using lanbenia.pnds.model.persistance.tree.data;
    using lanbenia.pnds.service.od;
    using lanbenia.pnds.service.Properties;
    using lanbenia.pnds.service.tree.helpers;
    using lanbenia.pnds.service.tree.interfaces;
    using lanbenia.pnds.service.tree.shared;
    using lanbenia.techbase.interfaces;
    using lanbenia.techbase.utils;

    /// <summary>
    /// Generic entry for one object-dictionary value of type T. The XmlInclude attributes let
    /// XmlSerializer write and read the listed derived types wherever this base type is declared.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ObjectDictionaryBitDataEntry))]
    [XmlInclude(typeof(ObjectDictionaryListDataEntry))]
    [XmlInclude(typeof(ObjectDictionaryColorRangeDataEntry))]
    [XmlInclude(typeof(OscilloscopeChannelDataEntry))]
    public class ObjectDictionaryDataEntry<T> : DataEntry<T>, IObjectDictionaryElement
    {
        #region Constants

        /// <summary>
        /// Prefixes "0x" to the zero-padded index or sub-index text in IndexAsHex and
        /// SubindexAsHex.
        /// </summary>
        private const string PrepaddedHexString = "0x{0}";

        #endregion // Constants

        #region Member Fields

        /// <summary>
        /// Value last received from the device, kept apart from Value. Change notifications come
        /// from its property setter, except for the direct reset on reconnect.
        /// </summary>
        [XmlIgnore]
        private T lastReadValue;
        /// <summary>
        /// Text override for LastReadValueAsString; null means the text is derived from
        /// lastReadValue. Any assignment through LastReadValue clears it.
        /// </summary>
        private string _lastReadValueStr;
        #endregion // Member Fields

        #region Constructor

        public ObjectDictionaryDataEntry()
        {
        }

        /// <summary>
        /// Copies a persisted item into a new entry. The item must really be an
        /// ObjectDictionaryDataItem&lt;T&gt;, because the object-dictionary fields are read through
        /// a cast that otherwise throws InvalidCastException. Value is assigned after every other
        /// field.
        /// </summary>
        public ObjectDictionaryDataEntry(DataEntryItem<T> item)
        {
            this.Access = item.Access;
            this.Unit = item.Unit;
            this.ValueType = item.ValueType;
            this.DataEntryType = item.DataEntryType;

            this.ID = item.ID;
            this.OwnerID = item.OwnerID;
            this.Name = item.Name;
            this.PositionNo = item.PositionNo;
            this.IsEditable = item.IsEditable;
            this.IsVisible = item.IsVisible;
            this.Accessibility = item.Accessibility;
            this.Editability = item.Editability;
            this.ObjectVersion = item.ObjectVersion;

            // These four go through the properties below, which store into this entry's own
            // _dataObject, so the values are copied and the item passed in is not kept.
            this.IsSafeValue = ((ObjectDictionaryDataItem<T>)item).IsSafeValue;
            this.Index = ((ObjectDictionaryDataItem<T>)item).Index;
            this.SubIndex = ((ObjectDictionaryDataItem<T>)item).SubIndex;
            this.TemplateValue = ((ObjectDictionaryDataItem<T>)item).TemplateValue;

            this.Value = item.Value;
        }

        #endregion // Constructor

        #region IObjectDictionaryElement Service Optimization Properties

        /// <summary>
        /// Fixed answers for this type; no state is consulted, so they stay valid even after
        /// disposal.
        /// </summary>
        public bool IsMasked => false;

        public bool IsBit => false;

        public bool IsEnabled => true;

        #endregion // IObjectDictionaryElement Service Optimization Properties

        #region IPersistable Member Fields

        /// <summary>
        /// Backing item for IsSafeValue, Index, SubIndex and TemplateValue. Subclasses declare
        /// their own private _dataObject of a derived item type, but that field is separate, so
        /// these four properties read and write this one.
        /// </summary>
        private ObjectDictionaryDataItem<T> _dataObject = new ObjectDictionaryDataItem<T>();

        #endregion // IPersistable Member Fields

        #region IDisposable (overridable)

        /// <summary>
        /// Returns false without doing anything when already disposed. Dropping _dataObject makes
        /// IsSafeValue, Index and SubIndex fall back to false and 0 afterwards, since their getters
        /// test for null.
        /// </summary>
        public override bool Dispose(bool disposing)
        {
            if (this.Disposed)
                return false;

            if (disposing)
            {
                this._dataObject = null;
            }

            return base.Dispose(disposing);
        }

        #endregion // IDisposable (overridable)

        #region IPersistable

        #region Object Properties

        /// <summary>
        /// Getting refreshes the item from the entry before handing it out, so callers see current
        /// state. Setting replaces the item and then loads every entry field from it; the value
        /// must be an ObjectDictionaryDataItem&lt;T&gt; or the cast throws.
        /// </summary>
        [XmlIgnore]
        public override DataItem DataObject
        {
            get
            {
                this.WriteDataItem(this._dataObject);
                return this._dataObject;
            }
            set
            {
                this._dataObject = (ObjectDictionaryDataItem<T>)value;
                this.ReadDataItem(this._dataObject);
            }
        }

        #endregion // Object Properties

        #region Public Methods

        /// <summary>
        /// Copies the entry's state into the given item, which must be an
        /// ObjectDictionaryDataItem&lt;T&gt;, and lets the base class write the common fields last.
        /// When item is _dataObject, as from the DataObject getter, IsSafeValue and TemplateValue
        /// are copied onto themselves.
        /// </summary>
        public void WriteDataItem(DataItem item)
        {
            ((ObjectDictionaryDataItem<T>)item).Unit = this.Unit;
            ((ObjectDictionaryDataItem<T>)item).Access = this.Access;
            ((ObjectDictionaryDataItem<T>)item).ValueType = this.ValueType;
            ((ObjectDictionaryDataItem<T>)item).DataEntryType = this.DataEntryType;

            ((ObjectDictionaryDataItem<T>)item).Value = this.Value;
            ((ObjectDictionaryDataItem<T>)item).TemplateValue = this.TemplateValue;

            ((ObjectDictionaryDataItem<T>)item).IsSafeValue = this.IsSafeValue;

            base.WriteDataItem(item);
        }

        /// <summary>
        /// Reverse of WriteDataItem. IsSafeValue and TemplateValue are written through to
        /// _dataObject, so loading from a different item also updates the backing item.
        /// </summary>
        public void ReadDataItem(DataItem item)
        {
            this.Unit = ((ObjectDictionaryDataItem<T>)item).Unit;
            this.Access = ((ObjectDictionaryDataItem<T>)item).Access;
            this.ValueType = ((ObjectDictionaryDataItem<T>)item).ValueType;
            this.DataEntryType = ((ObjectDictionaryDataItem<T>)item).DataEntryType;

            this.Value = ((ObjectDictionaryDataItem<T>)item).Value;
            this.TemplateValue = ((ObjectDictionaryDataItem<T>)item).TemplateValue;

            this.IsSafeValue = ((ObjectDictionaryDataItem<T>)item).IsSafeValue;

            base.ReadDataItem(item);
        }

        #endregion // Public Methods

        #endregion // IPersistable

        #region Object Properties

        /// <summary>
        /// Reports false once disposed or when there is no backing item. The setter raises a change
        /// notification only when the flag actually changes.
        /// </summary>
        [XmlElement]
        public bool IsSafeValue
        {
            get
            {
                if (this.Disposed || this._dataObject == null)
                    return false;

                return this._dataObject.IsSafeValue;
            }
            set
            {
                if (value != this._dataObject.IsSafeValue)
                {
                    this._dataObject.IsSafeValue = value;
                    this.OnPropertyChanged("IsSafeValue");
                }
            }
        }

        [XmlElement]
        public ushort Index
        {
            get
            {
                if (this.Disposed || this._dataObject == null)
                    return 0;

                return this._dataObject.Index;
            }
            // Properties cannot be passed by ref, so the current value is copied to a local, Set
            // compares and updates it, and the result is written back to _dataObject.
            set
            {
                var index = this._dataObject.Index;
                this.Set(ref index, value);
                this._dataObject.Index = index;
            }
        }

        [XmlElement]
        public byte SubIndex
        {
            // One byte, so 0 to 255. A value of 0 is also returned after disposal.
            get
            {
                if (this.Disposed || this._dataObject == null)
                    return 0;

                return this._dataObject.SubIndex;
            }
            // Same local-copy pattern as Index, because SubIndex also lives in _dataObject.
            set
            {
                var subIndex = this._dataObject.SubIndex;
                this.Set(ref subIndex, value);
                this._dataObject.SubIndex = subIndex;
            }
        }

        /// <summary>
        /// Held only in memory: XmlIgnore keeps it out of serialized output. Clone copies it, but
        /// ToDataItem does not.
        /// </summary>
        [XmlIgnore]
        public string ParentDataEntryName
        {
            get;
            set;
        }

        /// <summary>
        /// LastReadValue: used for get the Last Value reads from device. Allows value editing, but is not persistent
        /// (not serialized to NPM files).
        /// Attention: we cannot change the type T to a general type (object for example) because some services are based
        /// on the restriction that LastReadValue is always the same as the Value of the data entry member!
        /// </summary>
        [XmlIgnore]
        public T LastReadValue
        {
            get => this.lastReadValue;
            // Any assignment drops a stored text override. The text notification fires when
            // SetProperty reports a change, or when an override existed. Assigning the same value
            // after a text override was stored still notifies, because the shown text falls back
            // to the value's own ToString.
            set
            {
                var hadString = this._lastReadValueStr != null;
                this._lastReadValueStr = null;
                if (this.SetProperty(ref this.lastReadValue, value, SetPropertyFlag.OnPropertyChanged) || hadString)
                {
                    this.OnPropertyChanged(nameof(this.LastReadValueAsString));
                }
            }
        }

        [XmlIgnore]
        public string LastReadValueAsString
        {
            // The override wins when present. Otherwise the text is the last read value's
            // ToString, or an empty string when that value is null. The setter stores text only
            // and leaves LastReadValue as it is.
            get => this._lastReadValueStr ?? (this.LastReadValue != null ? this.LastReadValue.ToString() : string.Empty);
            set => this.SetProperty(ref this._lastReadValueStr, value, SetPropertyFlag.OnPropertyChanged);
        }

        /// <summary>
        /// Reads and writes straight through to the base backing item, with no change notification.
        /// </summary>
        [XmlElement]
        public T TemplateValue
        {
            get => this._dataObject.TemplateValue;
            set => this._dataObject.TemplateValue = value;
        }

        /// <summary>
        /// Pads the formatted index on the left with zeros to four characters and prefixes "0x".
        /// For example, formatted text "1A" becomes "0x001A"; longer text is not truncated.
        /// </summary>
        [XmlIgnore]
        public string IndexAsHex => string.Format(PrepaddedHexString, this.Index.ToString(StringFormat.String_Format_X).PadLeft(4, '0'));

        /// <summary>
        /// Same as IndexAsHex but padded to two characters, so formatted text "5" becomes "0x05".
        /// </summary>
        [XmlIgnore]
        public string SubindexAsHex => string.Format(PrepaddedHexString, this.SubIndex.ToString(StringFormat.String_Format_X).PadLeft(2, '0'));

        #endregion // Object Properties

        #region Public Methods

        /// <summary>
        /// Converts a raw integer to T by checking the runtime type of Value, not T itself. Each
        /// case casts this through object to a closed generic type; that cast succeeds only when T
        /// is exactly that type. Any exception is swallowed by the catch below and leaves
        /// LastReadValue unchanged. This includes the ArgumentException for unsupported types and a
        /// NullReferenceException when Value is null.
        /// </summary>
        public void SetLastReadValue(long value)
        {
            try
            {
                switch (Type.GetTypeCode(this.Value.GetType()))
                {
                    case TypeCode.Byte:
                        ((ObjectDictionaryDataEntry<byte>)(object)this).LastReadValue = (byte)value;
                        break;

                    case TypeCode.UInt16:
                        ((ObjectDictionaryDataEntry<ushort>)(object)this).LastReadValue = (ushort)value;
                        break;

                    case TypeCode.UInt32:
                        ((ObjectDictionaryDataEntry<uint>)(object)this).LastReadValue = (uint)value;
                        break;

                    case TypeCode.SByte:
                        ((ObjectDictionaryDataEntry<sbyte>)(object)this).LastReadValue = (sbyte)value;
                        break;

                    case TypeCode.Int16:
                        ((ObjectDictionaryDataEntry<short>)(object)this).LastReadValue = (short)value;
                        break;

                    case TypeCode.Int32:
                        ((ObjectDictionaryDataEntry<int>)(object)this).LastReadValue = (int)value;
                        break;

                    // Stores the decimal text of value, so 42 becomes "42".
                    case TypeCode.String:
                        ((ObjectDictionaryDataEntry<string>)(object)this).LastReadValue = value.ToString();
                        break;

                    // The conversion is not numeric. GetBytes yields the eight bytes of the long
                    // and ToSingle reads the first four, so on a little-endian machine the low 32
                    // bits are reinterpreted as float bits. For example, 0x3F800000 gives 1.0f
                    // rather than 1065353216f.
                    case TypeCode.Single:
                        ((ObjectDictionaryDataEntry<float>)(object)this).LastReadValue = BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
                        break;

                    default:
                        throw new ArgumentException(string.Format(Resources.DataEntry_SetValueFromInt_The_Data_entries_of_type__0__doesn_t_support_integer_values_, this.Value.GetType().ToString()));
                }
            }
            catch
            {
                // unsupported value type; leave LastReadValue unchanged
            }
        }

        public void SetLastReadValueFromString(string value)
        {
            // The string is stored after the conversion so the text shown matches what was
            // entered, even if the converted value formats differently.
            this.LastReadValue = this.ConvertValueFromString(value);
            // LastReadValue's setter clears the text override, so this assignment must stay after
            // it or the entered text is lost.
            this.LastReadValueAsString = value;
        }

        /// <summary>
        /// Copies the device value into the persisted Value. The list entry overrides this to also
        /// update its selection.
        /// </summary>
        public virtual void GetParameter()
        {
            this.Value = this.LastReadValue;
        }

        /// <summary>
        /// Fills itemViewModel when given, which must then be an
        /// ObjectDictionaryDataEntry&lt;T&gt;, or else a new entry. base.Clone copies the common
        /// fields first, and the object-dictionary fields follow. LastReadValue and its text
        /// override are not copied here.
        /// </summary>
        public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = true)
        {
            var odDataEntry = (ObjectDictionaryDataEntry<T>)itemViewModel ?? new ObjectDictionaryDataEntry<T>();
            odDataEntry = (ObjectDictionaryDataEntry<T>)base.Clone(odDataEntry, newID);

            odDataEntry.IsSafeValue = this.IsSafeValue;
            odDataEntry.Index = this.Index;
            odDataEntry.SubIndex = this.SubIndex;
            odDataEntry.ValueType = this.ValueType;
            odDataEntry.ParentDataEntryName = this.ParentDataEntryName;
            odDataEntry.TemplateValue = this.TemplateValue;

            return odDataEntry;
        }

        /// <summary>
        /// Returns the entry itself as its IObjectDictionaryElement view.
        /// </summary>
        public virtual IObjectDictionaryElement ToObjectDictionaryDataEntry()
        {
            return this;
        }

        /// <summary>
        /// For an int entry whose formatted index and sub-index are "1018" and "1", this gives
        /// "Index: 0x1018, Sub-index: 0x01, Value = 5, Type = System.Int32".
        /// </summary>
        public override string ToString()
        {
            var format = "Index: {0}, Sub-index: {1}, Value = {2}, Type = {3}";
            return string.Format(format, this.IndexAsHex, this.SubindexAsHex, this.Value, typeof(T));
        }

        /// <summary>
        /// Makes the same copy as the base GetParameter, but it is not virtual, so list entries do
        /// not refresh their selection through it.
        /// </summary>
        public void LastReadToValue()
        {
            this.Value = this.LastReadValue;
        }

        /// <summary>
        /// Convert.ChangeType rounds floats to the nearest integer with ties to even, so 2.5 gives
        /// 2. It throws for values outside the int range, for null and for non-numeric strings.
        /// Every failure returns 0, so a failure cannot be told apart from a real zero; a uint of
        /// 3000000000 gives 0.
        /// </summary>
        public int GetLastReadValueAsInt()
        {
            try
            {
                return (int)Convert.ChangeType(this.LastReadValue, typeof(int));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Same conversion and fallback to 0, applied to TemplateValue.
        /// </summary>
        public int GetTemplateValueAsInt()
        {
            try
            {
                return (int)Convert.ChangeType(this.TemplateValue, typeof(int));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns an empty string when Value is null; otherwise returns its ToString.
        /// </summary>
        public string GetValueAsString()
        {
            if (this.Value == null)
                return string.Empty;

            return this.Value.ToString();
        }

        /// <summary>
        /// Takes the access of the matching object in the given dictionary, or Unknown when no
        /// object exists at this index and sub-index. The previous Access is always overwritten.
        /// </summary>
        public void DataEntryToOdCheck(ObjectDictionary objectDictionary)
        {
            var access = model.enums.ObjectAccess.Unknown;

            if (objectDictionary.IsObjectExist(this.Index, this.SubIndex))
            {
                access = objectDictionary.GetObject(this.Index, this.SubIndex).Access;
            }

            this.Access = access;
        }

        #endregion // Public Methods

        #region Event Handling Methods

        protected override void HardwareConnectivityChanged(bool connectivity)
        {
            base.HardwareConnectivityChanged(connectivity);
            // Only a change to connected clears the reading; losing the connection leaves the last
            // read value in place.
            if (connectivity)
            {
                // The backing field is written directly so the change goes out without
                // SetProperty; both notifications are raised by hand so bindings to the value and
                // its string form refresh. The stored string override in _lastReadValueStr is
                // cleared as well.
                this.lastReadValue = default(T);
                this._lastReadValueStr = null;
                this.OnPropertyChanged(nameof(this.LastReadValue));
                this.OnPropertyChanged(nameof(this.LastReadValueAsString));
            }
        }

        #endregion // Event Handling Methods

        #region IPersistable

        /// <summary>
        /// Builds a fresh persisted item from the base snapshot, which must be a
        /// DataEntryItem&lt;T&gt; for the wrapping constructor, and adds the object-dictionary
        /// fields. Unlike the DataObject getter, it does not touch _dataObject.
        /// </summary>
        public override DataEntryBaseItem ToDataItem()
        {
            var item = new ObjectDictionaryDataItem<T>(base.ToDataItem() as DataEntryItem<T>);
            item.Value = this.Value;
            item.TemplateValue = this.TemplateValue;
            item.Index = this.Index;
            item.SubIndex = this.SubIndex;
            item.IsSafeValue = this.IsSafeValue;
            return item;
        }

        #endregion // IPersistable
    }

    /// <summary>
    /// Int entry chosen from key/value pairs, with arrangement and sorting settings persisted
    /// alongside. GetParameter keeps SelectedValueItem in step with Value by matching keys.
    /// </summary>
    [Serializable]
    public class ObjectDictionaryListDataEntry : ObjectDictionaryDataEntry<int>
    {
        /// <summary>
        /// Selected pair. Its setter compares it by reference, and it need not be an element of
        /// _listItems, because Clone stores a fresh copy.
        /// </summary>
        private PnDKeyValuePair _selectedValueItem;
        private ObservableCollection<PnDKeyValuePair> _listItems = [];
        private ArrangementMethods _arrangementMethod;
        private SortingMethods _sortingMethod;

        #region Constructor

        public ObjectDictionaryListDataEntry()
        {
        }

        #endregion // Constructor

        #region IPersistable

        #region Member Fields

        /// <summary>
        /// Subclass backing item holding the list, selection and arrangement data. The base-class
        /// fields stay in the base's own _dataObject.
        /// </summary>
        private ObjectDictionaryListDataItem _dataObject = new ObjectDictionaryListDataItem();

        #endregion // Member Fields

        #region Object Properties

        /// <summary>
        /// Same refresh-then-return and replace-then-load pattern as the base, for
        /// ObjectDictionaryListDataItem.
        /// </summary>
        [XmlIgnore]
        public override DataItem DataObject
        {
            get
            {
                this.WriteDataItem(this._dataObject);
                return this._dataObject;
            }
            set
            {
                this._dataObject = (ObjectDictionaryListDataItem)value;
                this.ReadDataItem(this._dataObject);
            }
        }

        #endregion // Object Properties

        #region Public Methods

        /// <summary>
        /// Each pair is copied into a new KeyValuePairDataItem, so later edits to ListItems or the
        /// selection do not reach the item. A null selection is stored as null. The base call then
        /// writes the shared fields into the same item.
        /// </summary>
        public void WriteDataItem(DataItem item)
        {
            ((ObjectDictionaryListDataItem)item).ArrangementMethod = this.ArrangementMethod;
            ((ObjectDictionaryListDataItem)item).SortingMethod = this.SortingMethod;
            ((ObjectDictionaryListDataItem)item).ListItems = this.ListItems.Select(l => new KeyValuePairDataItem { Key = l.Key, Value = l.Value }).ToList();
            ((ObjectDictionaryListDataItem)item).SelectedValueItem = this.SelectedValueItem == null ? null : new KeyValuePairDataItem { Key = this.SelectedValueItem.Key, Value = this.SelectedValueItem.Value };
            base.WriteDataItem(item);
        }

        /// <summary>
        /// Loads settings, list and selection from the item, then the base fields. Arrangement and
        /// sorting values pass through ListItemsArranger's normalize methods before use. Assigning
        /// ListItems drops pairs whose key and value are both empty.
        /// </summary>
        public void ReadDataItem(DataItem item)
        {
            this.ArrangementMethod = ListItemsArranger.NormalizeArrangementMethod(((ObjectDictionaryListDataItem)item).ArrangementMethod);
            this.SortingMethod = ListItemsArranger.NormalizeSortingMethod(((ObjectDictionaryListDataItem)item).SortingMethod);
            this.ListItems = new ObservableCollection<PnDKeyValuePair>(((ObjectDictionaryListDataItem)item).ListItems.Select(KeyValuePairConverter.FromDataItem).ToList());
            this.SelectedValueItem = ((ObjectDictionaryListDataItem)item).SelectedValueItem == null ? null : KeyValuePairConverter.FromDataItem(((ObjectDictionaryListDataItem)item).SelectedValueItem);
            base.ReadDataItem(item);
        }

        #endregion // Public Methods

        #endregion // IPersistable

        #region Object Properties

        /// <summary>
        /// The setter removes blank pairs from the given collection itself, iterating a ToList
        /// snapshot because removing from an ObservableCollection while enumerating it throws. A
        /// null collection is not accepted, since ToList throws on it. For example, pairs
        /// ("1","On"), ("",""), ("2","") keep the first and third. IsModified is set on every
        /// assignment, even of the same collection.
        /// </summary>
        [XmlArray]
        public ObservableCollection<PnDKeyValuePair> ListItems
        {
            get => this._listItems;
            set
            {
                this._listItems = value;
                foreach (var listItem in this._listItems.ToList())
                {
                    if (string.IsNullOrEmpty(listItem.Key) && string.IsNullOrEmpty(listItem.Value))
                    {
                        this._listItems.Remove(listItem);
                    }
                }

                this.IsModified = true;
                this.OnPropertyChanged("ListItems");
            }
        }

        /// <summary>
        /// Also writes into the persisted item when one is present. It raises no change
        /// notification and does not set IsModified.
        /// </summary>
        public ArrangementMethods ArrangementMethod
        {
            get => this._arrangementMethod;
            set
            {
                this._arrangementMethod = value;
                if (this._dataObject is { } data)
                {
                    data.ArrangementMethod = value;
                }
            }
        }

        /// <summary>
        /// Same write-through to the persisted item as ArrangementMethod, with no notification.
        /// </summary>
        public SortingMethods SortingMethod
        {
            get => this._sortingMethod;
            set
            {
                this._sortingMethod = value;
                if (this._dataObject is { } data)
                {
                    data.SortingMethod = value;
                }
            }
        }

        /// <summary>
        /// Change is decided by reference, so an equal pair held in a different object still counts
        /// as a change, sets IsModified and notifies.
        /// </summary>
        [XmlElement]
        public PnDKeyValuePair SelectedValueItem
        {
            get => this._selectedValueItem;
            set
            {
                if (!ReferenceEquals(this._selectedValueItem, value))
                {
                    this._selectedValueItem = value;

                    this.IsModified = true;
                    this.OnPropertyChanged("SelectedValueItem");
                }
            }
        }

        #endregion // Object Properties

        #region Public Methods

        /// <summary>
        /// Rebuilds the list from new pair objects, so the clone shares no pairs with this entry.
        /// The base Clone runs first.
        /// </summary>
        public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = true)
        {
            var odDataEntry = (ObjectDictionaryListDataEntry)itemViewModel ?? new ObjectDictionaryListDataEntry();
            odDataEntry = (ObjectDictionaryListDataEntry)base.Clone(odDataEntry, newID);

            var newList = new List<PnDKeyValuePair>();
            this.ListItems.ToList().ForEach(x => newList.Add(new PnDKeyValuePair { Key = x.Key, Value = x.Value }));
            odDataEntry.ListItems = new ObservableCollection<PnDKeyValuePair>(newList);

            // The selection is looked up in this entry's list, first by key and value, then by key
            // alone, and a copy of the found pair is stored. For example, selected ("2","Old")
            // against a list holding ("2","New") takes ("2","New"). When no key matches, the
            // clone's selection is not set here.
            if (this.SelectedValueItem != null)
            {
                var originalSelectedValueItem = this.ListItems.FirstOrDefault(x => x.Key == this.SelectedValueItem.Key && x.Value == this.SelectedValueItem.Value)
                    ?? this.ListItems.FirstOrDefault(x => x.Key == this.SelectedValueItem.Key);
                if (originalSelectedValueItem != null)
                {
                    odDataEntry.SelectedValueItem = new PnDKeyValuePair { Key = originalSelectedValueItem.Key, Value = originalSelectedValueItem.Value };
                }
            }

            // Copied after the list, through setters that raise no notification.
            odDataEntry.ArrangementMethod = this.ArrangementMethod;
            odDataEntry.SortingMethod = this.SortingMethod;

            return odDataEntry;
        }

        #endregion // Public Methods

        #region ObjectDictionaryDataEntry (override)

        /// <summary>
        /// After the last read value is copied into Value, the pair whose key equals ValueAsString
        /// is selected, or null when none matches. The explicit notification covers reselecting the
        /// same pair object, which the setter alone would not report.
        /// </summary>
        public override void GetParameter()
        {
            base.GetParameter();
            this.SelectedValueItem = this.ListItems.FirstOrDefault(obj => obj.Key == this.ValueAsString);
            this.OnPropertyChanged(nameof(this.SelectedValueItem));
        }

        #endregion // ObjectDictionaryDataEntry (override)

        #region IPersistable

        /// <summary>
        /// Wraps the base snapshot, an ObjectDictionaryDataItem&lt;int&gt;, and lets WriteDataItem
        /// fill the list fields. The base call inside WriteDataItem also rewrites the shared fields
        /// onto it.
        /// </summary>
        public override DataEntryBaseItem ToDataItem()
        {
            var item = new ObjectDictionaryListDataItem(base.ToDataItem() as ObjectDictionaryDataItem<int>);
            this.WriteDataItem(item);
            return item;
        }

        #endregion // IPersistable
    }

    /// <summary>
    /// Int entry with a bit number and a description kept in its own backing item.
    /// </summary>
    [Serializable]
    public class ObjectDictionaryMaskedBitDataEntry : ObjectDictionaryDataEntry<int>
    {
        #region Constructor

        public ObjectDictionaryMaskedBitDataEntry()
        {
        }

        #endregion // Constructor

        #region IPersistable

        #region Member Fields

        /// <summary>
        /// Holds BitNumber and BitMaskDescription. Because those properties read this field
        /// directly, assigning DataObject brings them in by replacing the field, not through
        /// ReadDataItem.
        /// </summary>
        private ObjectDictionaryMaskedBitDataItem _dataObject = new ObjectDictionaryMaskedBitDataItem();

        #endregion // Member Fields

        #region Object Properties

        [XmlIgnore]
        public override DataItem DataObject
        {
            get
            {
                this.WriteDataItem(this._dataObject);
                return this._dataObject;
            }
            set
            {
                this._dataObject = (ObjectDictionaryMaskedBitDataItem)value;
                this.ReadDataItem(this._dataObject);
            }
        }

        #endregion // Object Properties

        #region Public Methods

        /// <summary>
        /// Only forwards to the base, because the bit fields already live in _dataObject and need
        /// no extra copy when item is that object.
        /// </summary>
        public void WriteDataItem(DataItem item)
        {
            base.WriteDataItem(item);
        }

        public void ReadDataItem(DataItem item)
        {
            base.ReadDataItem(item);
        }

        #endregion // Public Methods

        #endregion // IPersistable

        #region Object Properties

        /// <summary>
        /// Every assignment sets IsModified and notifies, even when the number is unchanged;
        /// BitMaskDescription behaves the same.
        /// </summary>
        [XmlElement]
        public int BitNumber
        {
            get => this._dataObject.BitNumber;
            set
            {
                this._dataObject.BitNumber = value;

                this.IsModified = true;
                this.OnPropertyChanged(nameof(this.BitNumber));
            }
        }

        [XmlElement]
        public string BitMaskDescription
        {
            get => this._dataObject.BitMaskDescription;
            set
            {
                this._dataObject.BitMaskDescription = value;

                this.IsModified = true;
                this.OnPropertyChanged(nameof(this.BitMaskDescription));
            }
        }

        #endregion // Object Properties

        #region Public Methods

        /// <summary>
        /// Copies the base fields first, then the bit number and description.
        /// </summary>
        public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = true)
        {
            var odDataEntry = (ObjectDictionaryMaskedBitDataEntry)itemViewModel ?? new ObjectDictionaryMaskedBitDataEntry();
            odDataEntry = (ObjectDictionaryMaskedBitDataEntry)base.Clone(odDataEntry, newID);

            odDataEntry.BitNumber = this.BitNumber;
            odDataEntry.BitMaskDescription = this.BitMaskDescription;

            return odDataEntry;
        }

        #endregion // Public Methods

        #region IPersistable

        /// <summary>
        /// Builds a new item rather than returning _dataObject, copying the bit fields from this
        /// entry's backing item.
        /// </summary>
        public override DataEntryBaseItem ToDataItem()
        {
            var item = new ObjectDictionaryMaskedBitDataItem(base.ToDataItem() as ObjectDictionaryDataItem<int>);
            item.IsSafeValue = this.IsSafeValue;
            item.BitNumber = this.BitNumber;
            item.BitMaskDescription = this.BitMaskDescription;
            return item;
        }

        #endregion // IPersistable
    }

    /// <summary>
    /// Int entry with a mask, a shift and a description kept in its own backing item.
    /// </summary>
    [Serializable]
    public class ObjectDictionaryMaskedDataEntry : ObjectDictionaryDataEntry<int>
    {
        #region Constructor

        public ObjectDictionaryMaskedDataEntry()
        {
        }

        #endregion // Constructor

        #region IPersistable

        #region Member Fields

        /// <summary>
        /// BitShift, BitMask and BitMaskDescription read and write this field directly, so
        /// replacing DataObject brings them in without ReadDataItem.
        /// </summary>
        private ObjectDictionaryMaskedDataItem _dataObject = new ObjectDictionaryMaskedDataItem();

        #endregion // Member Fields

        #region Object Properties

        [XmlIgnore]
        public override DataItem DataObject
        {
            get
            {
                this.WriteDataItem(this._dataObject);
                return this._dataObject;
            }
            set
            {
                this._dataObject = (ObjectDictionaryMaskedDataItem)value;
                this.ReadDataItem(this._dataObject);
            }
        }

        #endregion // Object Properties

        #region Public Methods

        /// <summary>
        /// Only forwards to the base; the mask fields already live in _dataObject.
        /// </summary>
        public void WriteDataItem(DataItem item)
        {
            base.WriteDataItem(item);
        }

        public void ReadDataItem(DataItem item)
        {
            base.ReadDataItem(item);
        }

        #endregion // Public Methods

        #endregion // IPersistable

        #region Object Properties

        /// <summary>
        /// Every assignment sets IsModified and notifies, whether or not the value changed; BitMask
        /// and BitMaskDescription behave the same.
        /// </summary>
        [XmlElement]
        public int BitShift
        {
            get => this._dataObject.BitShift;
            set
            {
                this._dataObject.BitShift = value;

                this.IsModified = true;
                this.OnPropertyChanged(nameof(this.BitShift));
            }
        }

        [XmlElement]
        public int BitMask
        {
            get => this._dataObject.BitMask;
            set
            {
                this._dataObject.BitMask = value;

                this.IsModified = true;
                this.OnPropertyChanged(nameof(this.BitMask));
            }
        }

        [XmlElement]
        public string BitMaskDescription
        {
            get => this._dataObject.BitMaskDescription;
            set
            {
                this._dataObject.BitMaskDescription = value;

                this.IsModified = true;
                this.OnPropertyChanged(nameof(this.BitMaskDescription));
            }
        }

        #endregion // Object Properties

        #region Public Methods

        /// <summary>
        /// Copies the base fields first, then the mask, shift and description.
        /// </summary>
        public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = true)
        {
            var odDataEntry = (ObjectDictionaryMaskedDataEntry)itemViewModel ?? new ObjectDictionaryMaskedDataEntry();
            odDataEntry = (ObjectDictionaryMaskedDataEntry)base.Clone(odDataEntry, newID);

            odDataEntry.BitMask = this.BitMask;
            odDataEntry.BitShift = this.BitShift;
            odDataEntry.BitMaskDescription = this.BitMaskDescription;

            return odDataEntry;
        }

        #endregion // Public Methods

        #region IPersistable

        /// <summary>
        /// Builds a new item from the base snapshot and copies the mask fields from this entry's
        /// backing item.
        /// </summary>
        public override DataEntryBaseItem ToDataItem()
        {
            var item = new ObjectDictionaryMaskedDataItem(base.ToDataItem() as ObjectDictionaryDataItem<int>);
            item.IsSafeValue = this.IsSafeValue;
            item.BitShift = this.BitShift;
            item.BitMaskDescription = this.BitMaskDescription;
            item.BitMask = this.BitMask;
            return item;
        }

        #endregion // IPersistable
    }
}
