using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.techbase.interfaces;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.dataentries
{
    /// <summary>
    /// Implementation of <see cref="DataEntry"/> for managing binary values and its representation as bit values
    /// </summary>
    [Serializable]
    public class ObjectDictionaryBitDataEntry
            : ObjectDictionaryDataEntry<int>,
              IBitContainerDataEntry
    {
        #region Private Fields

        private string lastReadBitValue;

        private int bitIndex;

        private string bitDescription = lanbenia.pnds.service.Properties.Resources.ObjectDictionaryBitDataEntry_bitDescription_Bit_description;

        private string trueBitLabel = lanbenia.pnds.core.Properties.Resources.common_TRUE_;

        private string falseBitLabel = lanbenia.pnds.core.Properties.Resources.common_FALSE_;

        #endregion Private Fields

        /// <summary>
        /// Object that contains the data not affected by PropertyChanged events
        /// Can be used instead of the public members of this class
        /// </summary>
        private ObjectDictionaryBitDataItem _dataObject = new ObjectDictionaryBitDataItem();

        #region Public Constructors

        public ObjectDictionaryBitDataEntry() { }

        #endregion

        #region Public Properties for serialization to ditigal twin

        /// <summary>
        /// The representation of the object's data object
        /// </summary>
        [XmlIgnore]
        public override DataItem DataObject
        {
            get
            {
                // The getter refreshes the cached item from current state each time, so callers
                // always receive the live values rather than what was last loaded.
                WriteDataItem(_dataObject);

                return _dataObject;
            }
            set
            {
                // Throws an InvalidCastException if an item of another type is assigned.
                _dataObject = (ObjectDictionaryBitDataItem)value;
                ReadDataItem(_dataObject);
            }
        }

        /// <summary>
        /// Writes the object's state into the given data item
        /// </summary>
        /// <param name="item"></param>
        public void WriteDataItem(DataItem item)
        {
            ((ObjectDictionaryBitDataItem)item).BitDescription = this.BitDescription;
            ((ObjectDictionaryBitDataItem)item).BitIndex = this.BitIndex;
            ((ObjectDictionaryBitDataItem)item).FalseBitLabel = this.FalseBitLabel;
            ((ObjectDictionaryBitDataItem)item).LastReadBitValue = this.LastReadBitValue;
            ((ObjectDictionaryBitDataItem)item).TrueBitLabel = this.TrueBitLabel;

            // Bit-specific fields are written first, then the base type adds its own fields to the
            // same item.
            base.WriteDataItem(item);
        }

        /// <summary>
        /// Reads the given data item into the object's state
        /// </summary>
        /// <param name="item"></param>
        public void ReadDataItem(DataItem item)
        {
            this.BitDescription = ((ObjectDictionaryBitDataItem)item).BitDescription;
            this.BitIndex = ((ObjectDictionaryBitDataItem)item).BitIndex;
            FalseBitLabel = ((ObjectDictionaryBitDataItem)item).FalseBitLabel;
            LastReadBitValue = ((ObjectDictionaryBitDataItem)item).LastReadBitValue;
            TrueBitLabel = ((ObjectDictionaryBitDataItem)item).TrueBitLabel;

            // The base read runs last, so any property it sets after the bit fields takes
            // precedence over them.
            base.ReadDataItem(item);
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets the bit index of the data entry
        /// </summary>
        [XmlElement]
        public int BitIndex
        {
            get { return bitIndex; }
            set
            {
                bitIndex = value;
                // Changing the bit index changes which bit is read, so the entry is flagged
                // modified and dependants of LastReadBitValue are told to refresh.
                IsModified = true;
                this.OnPropertyChanged(nameof(BitIndex));
                this.OnPropertyChanged(nameof(LastReadBitValue));
            }
        }

        /// <summary>
        /// Gets or sets the data entry's bit description.
        /// </summary>
        [XmlElement]
        public string BitDescription
        {
            get
            {
                return this.bitDescription;
            }
            set { this.Set(ref this.bitDescription, value); }
        }

        /// <summary>
        /// Gets or sets the data entry's bit labels; 
        /// </summary>
        [XmlElement]
        public string TrueBitLabel
        {
            get
            {
                return this.trueBitLabel;
            }
            set { this.Set(ref this.trueBitLabel, value); }
        }

        [XmlElement]
        public string FalseBitLabel
        {
            get
            {
                return this.falseBitLabel;
            }
            set { this.Set(ref this.falseBitLabel, value); }
        }

        /// <summary>
        /// Mask with only bit BitIndex set, e.g. BitIndex 3 gives 0x8. C# takes a uint shift count
        /// modulo 32, so BitIndex 33 yields the same mask as 1.
        /// </summary>
        public uint GetBitMask => 1u << this.BitIndex;

        /// <summary>
        /// Determines whether [is overlap] [the specified data entry].
        /// </summary>
        /// <param name="dataEntry">The data entry.</param>
        /// <returns>
        ///   <c>true</c> if [is overlap] [the specified data entry]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsOverlap(IBitContainerDataEntry dataEntry)
        {
            // Two bit entries overlap only when they address the same index and sub-index and
            // their masks share a bit, which with single-bit masks means the same bit index.
            return (dataEntry.Index == this.Index) &&
                (dataEntry.SubIndex == this.SubIndex) &&
                ((GetBitMask & dataEntry.GetBitMask) != 0);
        }

        #endregion
        #region IBitContainer

        /// <summary>
        /// Gets the masked value.
        /// </summary>
        /// <value>
        /// The masked value.
        /// </value>
        public int GetMaskedValue
        {
            get
            {
                // Value holds the extracted bit (0 or 1), so any non-zero value reports the bit's
                // mask in its original position, e.g. bit 5 set gives 32.
                if (Value == 0)
                {
                    return 0;
                }

                // For BitIndex 31 the mask 0x80000000 converts to int.MinValue.
                return (int)GetBitMask;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is masked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is masked; otherwise, <c>false</c>.
        /// </value>
        public bool IsMasked => false;

        /// <summary>
        /// Gets a value indicating whether this instance is bit.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is bit; otherwise, <c>false</c>.
        /// </value>
        public bool IsBit => true;
        #endregion
        #region shared methods
        /// <summary>
        /// Gets or sets the string value determining the bit's value in the last read
        /// </summary>
        [XmlElement]
        public string LastReadBitValue
        {
            get
            {
                return this.lastReadBitValue;
            }
            set { this.SetProperty(ref this.lastReadBitValue, value); }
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
            // When a target is passed in it is filled rather than replaced, letting derived types
            // reuse this copy logic; a target of another type throws.
            var item = (ObjectDictionaryBitDataEntry)itemViewModel ?? new ObjectDictionaryBitDataEntry();
            item = (ObjectDictionaryBitDataEntry)base.Clone(item, newID);
            // LastReadBitValue is not copied, so a clone starts without the last read text.
            item.BitIndex = this.BitIndex;
            item.BitDescription = this.BitDescription;
            item.TrueBitLabel = this.TrueBitLabel;
            item.FalseBitLabel = this.FalseBitLabel;

            return item;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var formatString = "Index: {0}, Sub-index: {1}, Bit index: {2}, Value = {3}";

            return String.Format(formatString, IndexAsHex, SubindexAsHex, BitIndex, Value);
        }

        /// <summary>
        /// Translates the given binary value of the data entry by considering its bit assignment,
        /// every property implementing an specialized logic for a concrete <see cref="DataEntry"/>
        /// class (see <see cref="DataEntry"/>.LastReadValue)
        ///     <para>
        ///              (e.g. string description, hexadecimal or decimal representation), 
        ///              that is displayed in the UI.
        /// </para>
        /// </summary>
        public override void GetParameter()
        {
            // Shifts the raw word so the addressed bit lands at position 0, then masks it; e.g.
            // LastReadValue 0b1010 with BitIndex 1 gives Value 1, with BitIndex 2 gives 0.
            Value = (LastReadValue >> BitIndex) & 0x01;
        }
        #endregion

        /// <summary>
        /// Gets the serializable data item for this object
        /// </summary>
        /// <returns></returns>
        public override DataEntryBaseItem ToDataItem()
        {
            // The base item is passed in so its common fields carry over; if the base returns
            // another type, "as" hands the constructor null.
            var data = new ObjectDictionaryBitDataItem(base.ToDataItem() as ObjectDictionaryDataItem<int>)
            {
                BitDescription = this.BitDescription,
                BitIndex = this.BitIndex,
                FalseBitLabel = this.FalseBitLabel,
                LastReadBitValue = this.LastReadBitValue,
                TrueBitLabel = this.TrueBitLabel
            };
            // Set after the initializer because the copied base item does not carry IsSafeValue
            // across.
            data.IsSafeValue = IsSafeValue;

            return data;
        }
    }
}
