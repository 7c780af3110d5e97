using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.techbase.general;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.dataentries
{
    /// <summary>
    /// Base class for a data entry that belongs to an object entry in an object dictionary.
    /// </summary>
    [Serializable]
    public abstract class DataEntryBase : ItemViewModel
    {
        #region Fields
        /// <summary>
        /// Unit goes through Set and Access through SetProperty; both raise change events only on a
        /// real change.
        /// </summary>
        private Unit _unit;
        private ObjectAccess _access;
        #endregion

        #region Methods
        /// <summary>
        /// Setzt aus einem Integerwert einen Wert in dem Datenbereich des Eintrages.
        /// </summary>
        public abstract void SetValueFromInt(int value);

        public abstract void SetValueFromString(string valueStr, ODFormatEnum dataFormat);

        public abstract int GetValueAsInt();

        #endregion
        #region Properties

        /// <summary>
        /// Unit of data entry.
        /// </summary>
        [XmlElement]
        public Unit Unit
        {
            get { return _unit; }
            set { Set(ref _unit, value); }
        }


        /// <summary>
        /// Data entry access rights.
        /// </summary>
        [XmlElement]
        public ObjectAccess Access
        {
            get { return _access; }
            set { SetProperty(ref _access, value); }
        }

        /// <summary>
        /// Type of object entry the data entry correspond to.
        /// </summary>
        [XmlElement]
        public ObjectEntryDataType ValueType { get; set; }

        /// <summary>
        /// Type of data entry.
        /// </summary>
        [XmlElement]
        public DataEntryType DataEntryType { get; set; }

        /// <summary>
        /// Is setting true, signal a change to the owner of this member.
        /// </summary>
        [XmlIgnore]
        public override bool IsModified
        {
            get { return isModified; }
            set
            {
                // IsModified only moves upward to the Owner. Clearing it here never clears the
                // owner's flag.
                if (isModified != value)
                {
                    isModified = value;
                    // A null Owner, for example after Dispose, stops the change from propagating.
                    if (isModified && Owner is not null) Owner.IsModified = true;
                }
            }
        }

        /// <summary>
        /// Get the corresponding <see cref="ItemViewModel"/>
        /// </summary>
        [XmlIgnore]
        public ItemViewModel Owner { get; set; }

        /// <summary>
        /// LastReadUnit is not copied by Clone or by the DataEntry(DataEntryBase) constructor, but
        /// it is saved by ToDataItem.
        /// </summary>
        public string LastReadUnit { get; set; } = String.Empty;

        /// <summary>
        /// Represents the Unit-Property of the <see cref="DataEntryBase"/> as string.
        /// </summary>
        [XmlIgnore]
        public virtual string UnitAsString
        {
            get
            {
                return EnumHelper.GetDescription(Unit);
            }
        }

        #endregion

        protected DataEntryBase()
        {
        }

        #region Methods

        public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = true)
        {
            // Clone parent class
            DataEntryBase clone = (DataEntryBase)base.Clone(itemViewModel, newID);

            // Clone properties of this class
            clone.Name = Name; // Is not set in ItemViewModel Clone
            clone.Unit = Unit;
            clone.Access = Access;
            clone.ValueType = ValueType;
            clone.DataEntryType = DataEntryType;

            // Return clone
            return clone;
        }

        public override bool Dispose(bool disposing)
        {
            if (Disposed)
            {
                return false;
            }

            if (disposing)
            {
                // Owner is cleared only on explicit disposal, so later changes no longer mark the
                // former owner.
                Owner = null;
            }
            return base.Dispose(disposing);
        }

        /// <summary>
        /// A type with a public Value property gets a DataEntryItem of that property's type; any
        /// other type gets a plain DataEntryBaseItem.
        /// </summary>
        public virtual DataEntryBaseItem ToDataItem()
        {
            // Get value from this object to separate value field (special handling)
            // Get type of this object
            var t = this.GetType();
            // Get property info for Value property
            var propInfo = t.GetProperty("Value");
            // GetProperty("Value") throws AmbiguousMatchException if a subclass hides Value with
            // another type.
            Type genericType;
            // Generic type parameter
            if (propInfo != null)
            {
                // Get the real generic type
                var valueType = t.GetProperty("Value").PropertyType;
                // Create the actual generic type from the original type and the parameter
                genericType = typeof(DataEntryItem<>).MakeGenericType(new[] { valueType });
            }
            else
            {
                genericType = typeof(DataEntryBaseItem);
            }
            // Create instance of persistable object
            var item = Activator.CreateInstance(genericType);
            // Propagate properties
            ((DataEntryBaseItem)item).Access = Access;
            ((DataEntryBaseItem)item).Unit = Unit;
            ((DataEntryBaseItem)item).ValueType = ValueType;
            ((DataEntryBaseItem)item).DataEntryType = DataEntryType;
            // Propagate properties of DataItem base class
            ((DataEntryBaseItem)item).ID = ID;
            ((DataEntryBaseItem)item).OwnerID = OwnerID;
            ((DataEntryBaseItem)item).Name = Name;
            ((DataEntryBaseItem)item).PositionNo = PositionNo;
            ((DataEntryBaseItem)item).IsEditable = IsEditable;
            ((DataEntryBaseItem)item).IsVisible = IsVisible;
            ((DataEntryBaseItem)item).Accessibility = Accessibility;
            ((DataEntryBaseItem)item).Editability = Editability;
            ((DataEntryBaseItem)item).ObjectVersion = ObjectVersion;
            ((DataEntryBaseItem)item).LastReadUnit = LastReadUnit;
            ((DataEntryBaseItem)item).Version = "";
            ((DataEntryBaseItem)item).Description = "";
            ((DataEntryBaseItem)item).Attributes = [];
            ((DataEntryBaseItem)item).Properties = [];
            // If we have a value property
            if (genericType != typeof(DataEntryBaseItem))
            {
                // Get the value
                object valueObject = t.GetProperty("Value").GetValue(this);
                // Set the value in the new object
                item.GetType().GetProperty("Value").SetValue(item, valueObject);
            }
            // Return new object
            return item as DataEntryBaseItem;
        }

        #endregion
    }
}
