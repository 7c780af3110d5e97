using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.shared;
using System;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.shared
{
    /// <summary>
    /// DateTimePicker property implementation for PropertyKeyValuePair
    /// 
    /// use to edit a DateTime based property
    /// </summary>
    [Serializable]
    public class DateTimePropertyKeyValuePair : PropertyKeyValuePair
    {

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
                // Value is stored as it is in the base class; this record converts no dates.
                return new DateTimePropertyKeyValuePairDataItem
                {
                    Key = Key,
                    Value = Value,
                    PropertyType = PropertyType,
                };
            }
            // A null or mismatched record is ignored, so the entry keeps its current values.
            set
            {
                //set data object always, we want to have a valid one
                if ((null != value) && (value is DateTimePropertyKeyValuePairDataItem))
                {
                    Key = ((DateTimePropertyKeyValuePairDataItem)value).Key;
                    Value = ((DateTimePropertyKeyValuePairDataItem)value).Value;
                    PropertyType = ((DateTimePropertyKeyValuePairDataItem)value).PropertyType;
                }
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
            // IsControlEnabled is copied here but not saved in the data item.
            return new DateTimePropertyKeyValuePair
            {
                Key = Key,
                Value = Value,
                PropertyType = PropertyType,
                IsControlEnabled = IsControlEnabled
            };
        }
        /// <summary>
        /// Converts a data item passing the Key and Value to a pnd key value pair
        /// </summary>
        /// <param name="item">data item to convert</param>
        /// <returns>converted PnD key value pair</returns>
        public override PnDKeyValuePair FromDataItem(KeyValuePairDataItem item)
        {
            // The hard cast throws InvalidCastException if the item is not a
            // DateTimePropertyKeyValuePairDataItem.
            return new DateTimePropertyKeyValuePair
            {
                Key = item.Key,
                Value = item.Value,
                PropertyType = ((DateTimePropertyKeyValuePairDataItem)item).PropertyType,
            };
        }
        #endregion
    }
}
