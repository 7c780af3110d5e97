using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.shared;
using System;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.shared
{
    /// <summary>
    /// Button property implementation for PropertyKeyValuePair
    /// </summary>
    [Serializable]
    public class ButtonPropertyKeyValuePair : PropertyKeyValuePair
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
                // Only Key, Value and PropertyType are stored; IsControlEnabled is not in the data
                // item and is lost on a save and load.
                return new ButtonPropertyKeyValuePairDataItem
                {
                    Key = Key,
                    Value = Value,
                    PropertyType = PropertyType,
                };
            }
            // A null value or a record of another type is ignored and leaves the current values as
            // they were.
            set
            {
                //set data object always, we want to have a valid one
                if ((null != value) && (value is ButtonPropertyKeyValuePairDataItem))
                {
                    Key = ((ButtonPropertyKeyValuePairDataItem)value).Key;
                    Value = ((ButtonPropertyKeyValuePairDataItem)value).Value;
                    PropertyType = ((ButtonPropertyKeyValuePairDataItem)value).PropertyType;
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
            // IsControlEnabled is copied here but is not in DataObject or FromDataItem.
            return new ButtonPropertyKeyValuePair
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
            // The cast throws InvalidCastException if the item is not a
            // ButtonPropertyKeyValuePairDataItem, whereas the DataObject setter ignores such
            // input.
            return new ButtonPropertyKeyValuePair
            {
                Key = item.Key,
                Value = item.Value,
                PropertyType = ((ButtonPropertyKeyValuePairDataItem)item).PropertyType,
            };
        }
        #endregion
    }
}
