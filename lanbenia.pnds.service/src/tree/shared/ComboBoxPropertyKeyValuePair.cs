using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.shared;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.shared
{
    /// <summary>
    /// Combo box property implementation for PropertyKeyValuePair
    /// 
    /// use to select a value from a list of options
    /// </summary>
    [Serializable]
    public class ComboBoxPropertyKeyValuePair : PropertyKeyValuePair
    {
        #region Class Members

        /// <summary>
        /// Starts as an empty list, so the option list is never null unless null is assigned.
        /// </summary>
        private List<string> _propertyValue = new List<string>();

        /// <summary>
        /// Contains a list of all combobox options
        /// </summary>
        [XmlArray]
        public List<string> PropertyValue
        {
            get
            {
                return this._propertyValue;
            }
            set
            {
                this._propertyValue = value;
                this.OnPropertyChanged("PropertyValue");
            }
        }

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
                // The list is handed over by reference, so the data item and this entry share one
                // option list.
                return new ComboBoxPropertyKeyValuePairDataItem
                {
                    Key = Key,
                    Value = Value,
                    PropertyType = PropertyType,
                    PropertyValue = PropertyValue
                };
            }
            set
            {
                //set data object always, we want to have a valid one
                if ((null != value) && (value is ComboBoxPropertyKeyValuePairDataItem))
                {
                    Key = ((ComboBoxPropertyKeyValuePairDataItem)value).Key;
                    Value = ((ComboBoxPropertyKeyValuePairDataItem)value).Value;
                    PropertyType = ((ComboBoxPropertyKeyValuePairDataItem)value).PropertyType;
                    // The incoming list is taken over by reference, so later edits to the record's
                    // list show up here.
                    PropertyValue = ((ComboBoxPropertyKeyValuePairDataItem)value).PropertyValue;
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
            // The clone shares the option list with the original, so changing the options of one
            // changes the other.
            return new ComboBoxPropertyKeyValuePair
            {
                Key = Key,
                Value = Value,
                PropertyType = PropertyType,
                IsControlEnabled = IsControlEnabled,
                PropertyValue = PropertyValue
            };
        }
        /// <summary>
        /// Converts a data item passing the Key and Value to a pnd key value pair
        /// </summary>
        /// <param name="item">data item to convert</param>
        /// <returns>converted PnD key value pair</returns>
        public override PnDKeyValuePair FromDataItem(KeyValuePairDataItem item)
        {
            // The hard cast throws InvalidCastException for any other item type. The list is
            // shared with the data item, not copied.
            return new ComboBoxPropertyKeyValuePair
            {
                Key = item.Key,
                Value = item.Value,
                PropertyType = ((ComboBoxPropertyKeyValuePairDataItem)item).PropertyType,
                PropertyValue = ((ComboBoxPropertyKeyValuePairDataItem)item).PropertyValue
            };
        }
        #endregion
    }
}
