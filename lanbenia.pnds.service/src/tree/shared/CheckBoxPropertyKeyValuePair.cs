using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.shared;
using System;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.shared
{
    /// <summary>
    /// Check box property implementation for PropertyKeyValuePair
    /// 
    /// use to edit boolean based properties
    /// </summary>
    [Serializable]
    public class CheckBoxPropertyKeyValuePair : PropertyKeyValuePair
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
                // IsSwitch is stored next to the base fields; IsControlEnabled is not kept in the
                // data item.
                return new CheckBoxPropertyKeyValuePairDataItem
                {
                    Key = Key,
                    Value = Value,
                    PropertyType = PropertyType,
                    IsSwitch = IsSwitch
                };
            }
            // A mismatched or null record is ignored, so the properties keep their previous
            // values.
            set
            {
                //set data object always, we want to have a valid one
                if ((null != value) && (value is CheckBoxPropertyKeyValuePairDataItem))
                {
                    Key = ((CheckBoxPropertyKeyValuePairDataItem)value).Key;
                    Value = ((CheckBoxPropertyKeyValuePairDataItem)value).Value;
                    PropertyType = ((CheckBoxPropertyKeyValuePairDataItem)value).PropertyType;
                    IsSwitch = ((CheckBoxPropertyKeyValuePairDataItem)value).IsSwitch;
                }
            }
        }
        /// <summary>
        /// A plain auto-property with no change notification, unlike the other observable
        /// properties of these entries.
        /// </summary>
        public bool IsSwitch { get; set; }
        #endregion

        #region Overrides

        /// <summary>
        /// Clone the value
        /// </summary>
        /// <returns>cloned value</returns>
        public override object Clone()
        {
            return new CheckBoxPropertyKeyValuePair
            {
                Key = Key,
                Value = Value,
                PropertyType = PropertyType,
                IsSwitch = IsSwitch,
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
            // The hard cast throws InvalidCastException for any other data item type.
            return new CheckBoxPropertyKeyValuePair
            {
                Key = item.Key,
                Value = item.Value,
                PropertyType = ((CheckBoxPropertyKeyValuePairDataItem)item).PropertyType,
                IsSwitch = ((CheckBoxPropertyKeyValuePairDataItem)item).IsSwitch,
            };
        }

        #endregion
    }

}
