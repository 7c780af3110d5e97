/*
 * Stores a numeric object dictionary entry together with colour-coded ranges or entry values,
 * keeping two separate lists of ColorRangeProperty items and using IsListRange to decide which one
 * ListItems reads and replaces. State moves into and out of an ObjectDictionaryColorRangeDataItem
 * in two ways: through the DataObject property, which reuses the held _dataObject via
 * WriteDataItem and ReadDataItem, and through ToDataItem, which builds a fresh item. Colours are
 * kept as Color objects in memory and stored as HTML colour strings in the data items. DefaultText
 * and DefaultColor have no fields of their own and live only inside _dataObject.
 */
using lanbenia.pnds.model.enums.sorting;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.pnds.service.tree.shared;
using lanbenia.wpfbase.converters;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.dataentries
{
    /// <summary>
    /// Implementation of <see cref="DataEntry" /> for managing numerical values. Includes a range of modifiable properties to define and describe numeric ranges.
    /// </summary>
    [Serializable]
    public class ObjectDictionaryColorRangeDataEntry
            : ObjectDictionaryDataEntry<int>
    {
        #region Public Constructors

        /// <summary>
        /// Used by Clone when no target instance is passed in.
        /// </summary>
        public ObjectDictionaryColorRangeDataEntry() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectDictionaryColorRangeDataEntry" /> class.
        /// </summary>
        /// <param name="item">Item providing the initial data</param>
        public ObjectDictionaryColorRangeDataEntry(ObjectDictionaryDataItem<int> item)
        {
            // Copies only descriptive metadata from the item; lists, defaults, arrangement and
            // sorting stay at their initial values.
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
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Backing list returned by ListItems while IsListRange is true.
        /// </summary>
        private ObservableCollection<ColorRangeProperty> _rangeItems = [];
        /// <summary>
        /// Backing list returned by ListItems while IsListRange is false.
        /// </summary>
        private ObservableCollection<ColorRangeProperty> _entryItems = [];
        /// <summary>
        /// Starts true, so a new entry works on the range list until the flag changes.
        /// </summary>
        private bool _isListRange = true;

        #endregion Private Fields

        /// <summary>
        /// Object that contains the data not affected by PropertyChanged events
        /// Can be used instead of the public members of this class
        /// </summary>
        private ObjectDictionaryColorRangeDataItem _dataObject = new ObjectDictionaryColorRangeDataItem();
        /// <summary>
        /// Both method fields are mirrored into _dataObject by their setters.
        /// </summary>
        private ArrangementMethods _arrangementMethod;
        private SortingMethods _sortingMethod;

        /// <summary>
        /// Exposes each backing list directly, whatever IsListRange is set to.
        /// </summary>
        public ObservableCollection<ColorRangeProperty> EntryItems { get { return _entryItems; } }
        public ObservableCollection<ColorRangeProperty> RangeItems { get { return _rangeItems; } }

        #region Public Properties for serialization to ditigal twin

        /// <summary>
        /// The representation of the object's data object
        /// </summary>
        [XmlIgnore]
        public override DataItem DataObject
        {
            get
            {
                // Refreshes the held data item from the current state, so every read returns the
                // same instance with up-to-date contents.
                WriteDataItem(_dataObject);
                
                return _dataObject;
            }
            set
            {
                // The cast throws InvalidCastException for any other DataItem type; the new object
                // also becomes the store for DefaultText and DefaultColor.
                _dataObject = (ObjectDictionaryColorRangeDataItem)value;
                ReadDataItem(_dataObject);
            }
        }

        /// <summary>
        /// Writes the object's state into the given data item
        /// </summary>
        /// <param name="item"></param>
        public void WriteDataItem(DataItem item)
        {
            ((ObjectDictionaryColorRangeDataItem)item).ListItems = ListItems.Select(l => {
                // Builds a new data item per property, turning RangeColor into an HTML colour
                // string with ColorTranslator.ToHtml.
                return new ColorRangePropertyDataItem()
                {
                    Key = l.Key,
                    Value = l.Value,
                    PropertyType = l.PropertyType,
                    MinRange = l.MinRange,
                    MaxRange = l.MaxRange,
                    EntryValue = l.EntryValue,
                    RangeDescription = l.RangeDescription,
                    RangeColor = System.Drawing.ColorTranslator.ToHtml(l.RangeColor),
                    RangeIsBolded = l.RangeIsBolded
                }; 
            }).ToList();
            ((ObjectDictionaryColorRangeDataItem)item).IsListRange = IsListRange;
            ((ObjectDictionaryColorRangeDataItem)item).ArrangementMethod = ArrangementMethod;
            ((ObjectDictionaryColorRangeDataItem)item).SortingMethod = SortingMethod;

            // The base class writes its own fields after the colour range fields.
            base.WriteDataItem(item);
        }

        /// <summary>
        /// Reads the given data item into the object's state
        /// </summary>
        /// <param name="item"></param>
        public void ReadDataItem(DataItem item)
        {
            // Must come before ListItems is set, because the ListItems setter stores into the list
            // chosen by this flag; in the reverse order the loaded items would land in the other
            // list.
            IsListRange = ((ObjectDictionaryColorRangeDataItem)item).IsListRange;
            // Creates new ColorRangeProperty objects, so the entry shares no item instances with
            // the data item; colours are parsed back from their HTML strings.
            ListItems = new ObservableCollection<ColorRangeProperty>(((ObjectDictionaryColorRangeDataItem)item).ListItems.Select(l => {
                return new ColorRangeProperty()
                {
                    Key = l.Key,
                    Value = l.Value,
                    PropertyType = l.PropertyType,
                    MinRange = l.MinRange,
                    MaxRange = l.MaxRange,
                    EntryValue = l.EntryValue,
                    RangeDescription = l.RangeDescription,
                    RangeColor = ColorHtmlStringConverter.ConvertColorFromString(l.RangeColor),
                    RangeIsBolded = l.RangeIsBolded
                };
            }).ToList());

            // Both stored methods pass through ListItemsArranger before being assigned.
            ArrangementMethod = ListItemsArranger.NormalizeArrangementMethod(((ObjectDictionaryColorRangeDataItem)item).ArrangementMethod);
            SortingMethod = ListItemsArranger.NormalizeSortingMethod(((ObjectDictionaryColorRangeDataItem)item).SortingMethod);

            // The base class reads its own fields after the colour range fields.
            base.ReadDataItem(item);
        }

        /// <summary>
        /// Writing through to _dataObject keeps the held data item in step without waiting for the
        /// DataObject getter; no PropertyChanged is raised and IsModified is not set.
        /// </summary>
        public ArrangementMethods ArrangementMethod { 
            get => _arrangementMethod;
            set { 
                _arrangementMethod = value; 
                if (_dataObject != null)
                {
                    _dataObject.ArrangementMethod = value;
                }
            } 
        }
        /// <summary>
        /// Same write-through as ArrangementMethod, also with no change notification.
        /// </summary>
        public SortingMethods SortingMethod {
            get => _sortingMethod;
            set { 
                _sortingMethod = value; 
                if (_dataObject != null)
                {
                    _dataObject.SortingMethod = value;
                }
            }
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether this instance is list range.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is list range; otherwise, <c>false</c>.
        /// </value>
        [XmlElement]
        public bool IsListRange
        {
            get
            {
                return this._isListRange;
            }
            set
            {
                // Also notifies ListItems, since flipping the flag changes which list that
                // property returns.
                this.SetProperty(ref this._isListRange, value);
                this.OnPropertyChanged(nameof(ListItems));
            }
        }

        /// <summary>
        /// Gets or sets the list items.
        /// </summary>
        /// <value>
        /// The list items.
        /// </value>
        [XmlArray]
        public ObservableCollection<ColorRangeProperty> ListItems
        {
            get
            {
                // Returns the range list in range mode and the entry list otherwise.
                if (this.IsListRange)
                {
                    return this._rangeItems;
                }
                else
                {
                    return this._entryItems;
                }
            }
            set
            {
                // Replaces only the list chosen by the current flag and leaves the other list as
                // it was.
                if (this.IsListRange)
                {
                    this._rangeItems = value;
                }
                else
                {
                    this._entryItems = value;
                }

                IsModified = true;
                this.OnPropertyChanged(nameof(ListItems));
            }
        }

        /// <summary>
        /// Gets or sets the default text.
        /// </summary>
        /// <value>
        /// The default text.
        /// </value>
        [XmlElement]
        public string DefaultText
        {
            // Backed by _dataObject, so assigning DataObject changes this value; setting it does
            // not mark the entry modified.
            get { return _dataObject.DefaultText; }
            set {
                _dataObject.DefaultText = value;

                this.OnPropertyChanged(nameof(DefaultText));
            }
        }

        /// <summary>
        /// Gets or sets the default color.
        /// </summary>
        /// <value>
        /// The default color.
        /// </value>
        [XmlElement]
        public Color DefaultColor
        {
            // Parsed from the stored HTML string on every read, so each get converts again.
            get { return ColorHtmlStringConverter.ConvertColorFromString(_dataObject.DefaultColor); }
            set
            {
                // Stored as an HTML string; the getter converts it back to a Color.
                _dataObject.DefaultColor = System.Drawing.ColorTranslator.ToHtml(value);

                this.OnPropertyChanged(nameof(DefaultColor));
            }
        }

        #endregion

        #region DataEntry

        /// <summary>
        /// Performs an item's cloning.  
        /// Must be called by an object of a more concrete type 
        /// in order to apply strong type cloning functionality.
        /// </summary>
        public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = true)
        {

            // Fills the passed instance if there is one, otherwise a new one; a passed object of
            // another type throws on the cast.
            var item = (ObjectDictionaryColorRangeDataEntry)itemViewModel ?? new ObjectDictionaryColorRangeDataEntry();
            item = (ObjectDictionaryColorRangeDataEntry)base.Clone(item, newID);
            List<ColorRangeProperty> newList = new List<ColorRangeProperty>();
            // Clones every item so the copy and the original share no ColorRangeProperty objects.
            ListItems.ToList().ForEach(x => { newList.Add((ColorRangeProperty)x.Clone()); });

            // Set before ListItems so the copied items go into the same kind of list as in the
            // source.
            item.IsListRange = this.IsListRange;
            // Only the list that is currently active is copied; the clone's other list keeps its
            // initial contents.
            item.ListItems = new ObservableCollection<ColorRangeProperty>(newList);
            item.DefaultColor = this.DefaultColor;
            item.DefaultText = this.DefaultText;
            item.ArrangementMethod = ArrangementMethod;
            item.SortingMethod = SortingMethod;

            return item;
        }

        /// <summary>
        /// Gets the serializable data item for this object
        /// </summary>
        /// <returns></returns>
        public override DataEntryBaseItem ToDataItem()
        {
            // Builds a new data item from the base result instead of reusing _dataObject; the 'as'
            // cast passes null if the base returns a different item type.
            var data = new ObjectDictionaryColorRangeDataItem(base.ToDataItem() as ObjectDictionaryDataItem<int>)
            {
                DefaultText = this.DefaultText,
                DefaultColor = System.Drawing.ColorTranslator.ToHtml(this.DefaultColor),
                IsListRange = this.IsListRange,
            };
            data.IsSafeValue = IsSafeValue;
            data.ArrangementMethod = ArrangementMethod;
            data.SortingMethod = SortingMethod;
            // Converts the active list the same way WriteDataItem does, with colours turned into
            // HTML strings.
            data.ListItems = ListItems.Select(l => {
                return new ColorRangePropertyDataItem()
                {
                    Key = l.Key,
                    Value = l.Value,
                    PropertyType = l.PropertyType,
                    MinRange = l.MinRange,
                    MaxRange = l.MaxRange,
                    RangeDescription = l.RangeDescription,
                    RangeColor = System.Drawing.ColorTranslator.ToHtml(l.RangeColor),
                    RangeIsBolded = l.RangeIsBolded,
                    EntryValue = l.EntryValue,
                }; 
            }).ToList();

            return data;
        }
        #endregion
    }
}
