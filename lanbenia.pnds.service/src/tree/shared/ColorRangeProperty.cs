/*
 * ColorRangeProperty holds an editable integer range with optional bounds, plus an entry value, a
 * description, a color and a bold flag, and raises change notifications through the base
 * OnPropertyChanged. DataObject turns these into a ColorRangePropertyDataItem and back, writing
 * the color as an HTML string with ColorTranslator.ToHtml and reading it with
 * ColorHtmlStringConverter. FromDataItem reads a data item the same way into a new instance, and
 * Clone copies the values into one. For XML, the color is written through RangeColorString under
 * the element name "RangeColor", while the System.Drawing.Color property itself is ignored.
 * WindowsMediaColor is recomputed from RangeColor on every read.
 */
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.wpfbase.converters;
using lanbenia.pnds.view.style;
using System;
using System.Drawing;
using System.Windows.Media;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.shared
{
    /// <summary>
    ///  Integer color-range property implementation for PropertyKeyValuePair
    ///  
    ///  use to edit integer which should be presented in defined color-ranges 
    /// </summary>
    [Serializable]
    public class ColorRangeProperty : PropertyKeyValuePair
    {
        #region Class Members

        /// <summary>
        /// Both bounds start as null, so a new instance reports IsValidRange as false until both
        /// have been set.
        /// </summary>
        private int? minRange = null;
        private int? maxRange = null;
        private string entryValue;
        //Range specific
        private string rangeDescription;
        /// <summary>
        /// Set by the constructor from GenericResources only when those resources are valid;
        /// otherwise it keeps the default Color value.
        /// </summary>
        private System.Drawing.Color rangeColor;
        private bool rangeIsBolded;

        #endregion

        #region Public Members

        /*************
		 * Overrides PnDKeyValuePair
		 * implementation of INotifyDataChange
		 * for usage in DataBaseStructure
		 ************/
        /// <summary>
        /// Get or Set a specific DataObject propertyKeyValueDataItem which can be serialized
        /// </summary>
        [XmlIgnore]
        public override DataItem DataObject
        {
            get
            {
                // A new data item is built on each read, so changes made to it reach this object
                // only when it is assigned back through the setter.
                return new ColorRangePropertyDataItem
                {
                    Key = Key,
                    Value = Value,
                    PropertyType = PropertyType,
                    MinRange = MinRange,
                    MaxRange = MaxRange,
                    RangeDescription = rangeDescription,
                    RangeColor = System.Drawing.ColorTranslator.ToHtml(RangeColor),
                    RangeIsBolded = RangeIsBolded,
                    EntryValue = EntryValue
                };
            }
            // Null or any other data item type is ignored and leaves every current value
            // unchanged.
            set
            {
                //set data object always, we want to have a valid one
                if ((null != value) && (value is ColorRangePropertyDataItem))
                {
                    // Each assignment below goes through a property setter, so one call raises
                    // several PropertyChanged events.
                    Key = ((ColorRangePropertyDataItem)value).Key;
                    Value = ((ColorRangePropertyDataItem)value).Value;
                    PropertyType = ((ColorRangePropertyDataItem)value).PropertyType;
                    MinRange = ((ColorRangePropertyDataItem)value).MinRange;
                    MaxRange = ((ColorRangePropertyDataItem)value).MaxRange;
                    RangeDescription = ((ColorRangePropertyDataItem)value).RangeDescription;
                    // The color arrives as an HTML string. ToHtml writes a known color's name or
                    // the red, green and blue parts only, so alpha is not carried.
                    RangeColor = ColorHtmlStringConverter.ConvertColorFromString(((ColorRangePropertyDataItem)value).RangeColor);
                    RangeIsBolded = ((ColorRangePropertyDataItem)value).RangeIsBolded;
                    EntryValue = ((ColorRangePropertyDataItem)value).EntryValue;
                }
            }
        }

        /// <summary>
        /// minimal bound of given color-range
        /// </summary>
        [XmlElement]
        public int? MinRange
        {
            get
            {
                return this.minRange;
            }
            set
            {
                this.minRange = value;
                // IsValidRange has no field and no setter, so each bound change also notifies it
                // and bound views re-read it.
                this.OnPropertyChanged("MinRange");
                this.OnPropertyChanged("IsValidRange");
            }
        }

        /// <summary>
        /// maximum bound of given color-range
        /// </summary>
        [XmlElement]
        public int? MaxRange
        {
            get
            {
                return this.maxRange;
            }
            set
            {
                this.maxRange = value;
                // Same reason as MinRange: validity depends on both bounds.
                this.OnPropertyChanged("MaxRange");
                this.OnPropertyChanged("IsValidRange");
            }
        }

        [XmlElement]
        public string EntryValue
        {
            get
            {
                return this.entryValue;
            }
            set
            {
                this.entryValue = value;
                this.OnPropertyChanged("EntryValue");
            }
        }

        /// <summary>
        /// returns if given range is valid or not
        /// 
        /// will check that ranges are set and if max is less or equal to min
        /// </summary>
        public bool IsValidRange
        {
            get
            {
                if (!MinRange.HasValue)
                {
                    return false;
                }

                if (!MaxRange.HasValue)
                {
                    return false;
                }

                // Equal bounds are valid. For example, Min 5 and Max 5 gives true, and Min 6 and
                // Max 5 gives false.
                return (MinRange.Value <= MaxRange.Value);
            }
        }

        /// <summary>
        /// description string of current color-range   
        /// </summary>
        [XmlElement]               
        public string RangeDescription
        {
            get
            {
                return this.rangeDescription;
            }
            set
            {
                this.rangeDescription = value;
                this.OnPropertyChanged("RangeDescription");
            }
        }
        /// <summary>
        /// Color of Range
        /// </summary>
        
        [XmlElement("RangeColor")]
        public string RangeColorString
        {
            get
            {
                // This has no field of its own. It is derived from RangeColor on each read, so it
                // always matches the current color.
                return System.Drawing.ColorTranslator.ToHtml(RangeColor);
            }
            set
            {
                // Writing goes through RangeColor, so RangeColor and WindowsMediaColor
                // notifications both fire.
                RangeColor = ColorHtmlStringConverter.ConvertColorFromString(value);
            }
        }

        // property not serializable
        [XmlIgnore]
        public System.Drawing.Color RangeColor
        {
            get 
            { 
                return this.rangeColor;
            }
            set
            {
                this.rangeColor = value;
                this.OnPropertyChanged("RangeColor");
                // WindowsMediaColor is computed with no setter, so this notification is the only
                // signal bound views get when it changes.
                this.OnPropertyChanged("WindowsMediaColor");
            }
        }

        [XmlIgnore]
        public System.Windows.Media.Color WindowsMediaColor
        {
            // All four channels are copied, alpha included. For example, ARGB(128, 200, 0, 0) maps
            // to the same WPF color.
            get { return System.Windows.Media.Color.FromArgb(this.RangeColor.A, this.RangeColor.R, this.RangeColor.G, this.RangeColor.B); }
        }

        /// <summary>
        /// should this range show bolded
        /// </summary>
        [XmlElement]
        public bool RangeIsBolded
        {
            get
            {
                return this.rangeIsBolded;
            }
            set
            {
                this.rangeIsBolded = value;
                this.OnPropertyChanged("RangeIsBolded");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ColorRangeProperty()
        {
            // When the resources are not valid, the color keeps its default value.
            if (GenericResources.IsValid)
            {
                // Builds a System.Drawing.Color from the resource color's channels, because that
                // resource and this field use different color types.
                rangeColor = System.Drawing.Color.FromArgb(
                    GenericResources.ReferenceHighlightColor.A,
                    GenericResources.ReferenceHighlightColor.R,
                    GenericResources.ReferenceHighlightColor.G,
                    GenericResources.ReferenceHighlightColor.B);
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Clone the value
        /// </summary>
        /// <returns>cloned value</returns>
        public override object Clone()
        {
            // The constructor first applies the resource default color, then the initializer
            // overwrites it with this RangeColor. Each assignment raises notifications on the new
            // instance.
            ColorRangeProperty clone = new ColorRangeProperty
            {
                Value = Value,
                Key = Key,
                MinRange = this.MinRange,
                MaxRange = this.MaxRange,
                RangeDescription = this.RangeDescription,
                RangeColor = this.RangeColor,
                RangeIsBolded = this.RangeIsBolded,
                EntryValue = this.EntryValue,
                PropertyType = this.PropertyType
            };

            return clone;
        }
        /// <summary>
        /// Converts a data item passing the Key and Value to a pnd key value pair
        /// </summary>
        /// <param name="item">data item to convert</param>
        /// <returns>converted PnD key value pair</returns>
        public override PnDKeyValuePair FromDataItem(KeyValuePairDataItem item)
        {
            // Unlike the DataObject setter, this casts directly and throws InvalidCastException
            // when item is another KeyValuePairDataItem type.
            return new ColorRangeProperty
            {
                Key = item.Key,
                Value = item.Value,
                MinRange = ((ColorRangePropertyDataItem)item).MinRange,
                MaxRange = ((ColorRangePropertyDataItem)item).MaxRange,
                RangeDescription = ((ColorRangePropertyDataItem)item).RangeDescription,
                PropertyType = ((ColorRangePropertyDataItem)item).PropertyType,
                RangeColor = ColorHtmlStringConverter.ConvertColorFromString(((ColorRangePropertyDataItem)item).RangeColor),
                RangeIsBolded = ((ColorRangePropertyDataItem)item).RangeIsBolded,
                EntryValue = ((ColorRangePropertyDataItem)item).EntryValue
            };
        }
        #endregion
    }
}
