/*
 * Provides a key/value pair that raises change notifications, backed by a KeyValuePairDataItem
 * that is its persisted form. Property-specific subclasses add a property type and control flags
 * for a properties view. The XmlInclude list lets the XML serializer read and write the listed
 * subclasses wherever a PnDKeyValuePair is declared. Key and Value read and write the backing
 * item, while the shown subclasses override DataObject to hand out a new item on each read and
 * accept only their own item type. Clone and FromDataItem are overridden along the chain, so the
 * shown subclasses copy into their own type.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.shared;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.shared
{
    [Serializable]
    [XmlInclude(typeof(TextBoxPropertyKeyValuePair))]
    [XmlInclude(typeof(ComboBoxPropertyKeyValuePair))]
    [XmlInclude(typeof(CheckBoxPropertyKeyValuePair))]
    [XmlInclude(typeof(ButtonPropertyKeyValuePair))]
    [XmlInclude(typeof(DateTimePropertyKeyValuePair))]
    [XmlInclude(typeof(ColorRangeProperty))]
    public class PnDKeyValuePair : INotifyPropertyChanged, ICloneable, IDisposable
    {
        #region private members

        private bool _disposed;
        /// <summary>
        /// Not serialized; it only drives whether a bound control is enabled, and it starts out
        /// true.
        /// </summary>
        private bool isControlEnabled = true;

        #endregion

        #region construction/destruction

        public PnDKeyValuePair()
        {
            // Empty strings rather than null, so Key and Value are not null on a new pair.
            _dataObject = new KeyValuePairDataItem { Key = string.Empty, Value = string.Empty };
        }

        public PnDKeyValuePair(string akey, string avalue)
        {
            _dataObject = new KeyValuePairDataItem { Key = akey, Value = avalue };
        }

        public PnDKeyValuePair(KeyValuePairDataItem pairDataItem)
        {
            // Goes through the virtual DataObject setter; in the base class, an item that is not a
            // KeyValuePairDataItem throws InvalidCastException.
            DataObject = pairDataItem;
        }

        ~PnDKeyValuePair()
        {
            // Runs only if Dispose() was not called, and then frees nothing managed.
            Dispose(false);
        }

        #endregion

        public override string ToString()
        {
            // Returns the type's full name from object.ToString, not the key or value.
            return base.ToString();
        }

        [XmlIgnore]
        public bool IsControlEnabled
        {
            set
            {
                isControlEnabled = value;
                OnPropertyChanged();
            }
            get => isControlEnabled;
        }

        #region protected members

        public bool Disposed => _disposed;

        #endregion

        public string PropertyType { get; set; } = String.Empty;

        [XmlIgnore]
        public virtual DataItem DataObject
        {
            // The base getter returns the live backing item, so changes to it show up in Key and
            // Value; the shown subclasses return a snapshot instead.
            get => _dataObject;
            set => _dataObject = (KeyValuePairDataItem)value;
        }

        /// <summary>
        /// The field initializer runs before every constructor, and each constructor then replaces
        /// this item.
        /// </summary>
        protected KeyValuePairDataItem _dataObject = new KeyValuePairDataItem();
        public event PropertyChangedEventHandler PropertyChanged;

        #region properties

        [XmlElement]
        public string Key
        {
            set
            {
                _dataObject.Key = value;
                OnPropertyChanged();
            }
            // Key and Value must not be used after disposal, because the backing item is then
            // null.
            get => _dataObject.Key;
        }

        [XmlElement]
        public string Value
        {
            set
            {
                _dataObject.Value = value;
                OnPropertyChanged();
            }
            get => _dataObject.Value;
        }

        #endregion

        public virtual object Clone()
        {
            // Copies only Key and Value into a plain PnDKeyValuePair; PropertyType and
            // IsControlEnabled keep their defaults.
            return new PnDKeyValuePair
            {
                Key = Key,
                Value = Value
            };
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual PnDKeyValuePair FromDataItem(KeyValuePairDataItem item)
        {
            // Builds a plain pair whatever this instance's type.
            return new PnDKeyValuePair(item.Key, item.Value);
        }

        #region IDisposable

        /// <summary>
        ///     Performs the task needed to free, release or reset unmanaged resources. Call from <code>Dispose()</code> and/or
        ///     from the destructor.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing.
            if (_disposed) return;

            if (disposing)
            {
                // free other managed objects that implement the Idisposable pattern.
                _dataObject = null;
            }

            _disposed = true;
        }

        /// <summary>
        ///     Releases all resources used by this class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    [Serializable]
    public class PropertyKeyValuePair : PnDKeyValuePair
    {
        [XmlIgnore]
        public override DataItem DataObject
        {
            // Each read builds a new data item from the current values, so editing the returned
            // item does not change this pair.
            get => new PropertyKeyValuePairDataItem()
            {
                Key = Key,
                Value = Value,
                PropertyType = PropertyType
            };
            set
            {
                // Null or another item type is ignored without error, leaving the current values.
                if (value != null && value is PropertyKeyValuePairDataItem)
                {
                    Key = ((PropertyKeyValuePairDataItem)value).Key;
                    Value = ((PropertyKeyValuePairDataItem)value).Value;
                    PropertyType = ((PropertyKeyValuePairDataItem)value).PropertyType;
                }
            }
        }

        /// <summary>
        /// Returns a new instance of this object's own type carrying Key, Value and PropertyType.
        /// </summary>
        public override object Clone()
        {
            // Creating the copy through GetType keeps a subclass's runtime type, which requires a
            // parameterless constructor; IsControlEnabled is not copied.
            var copy = (PropertyKeyValuePair)Activator.CreateInstance(GetType());
            copy.Key = Key;
            copy.Value = Value;
            copy.PropertyType = PropertyType;
            return copy;
        }

        public override PnDKeyValuePair FromDataItem(KeyValuePairDataItem item)
        {
            // The item must be a PropertyKeyValuePairDataItem, or the cast throws
            // InvalidCastException.
            return new PropertyKeyValuePair
            {
                Key = item.Key,
                Value = item.Value,
                PropertyType = ((PropertyKeyValuePairDataItem)item).PropertyType
            };
        }
    }

    [Serializable]
    public class TextBoxPropertyKeyValuePair : PropertyKeyValuePair
    {
        /// <summary>
        /// Not serialized; it only controls whether a bound text box is read-only.
        /// </summary>
        private bool _isControlReadOnly;

        [XmlIgnore]
        public bool IsControlReadOnly
        {
            get => _isControlReadOnly;
            set
            {
                _isControlReadOnly = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public override DataItem DataObject
        {
            get => new TextBoxPropertyKeyValuePairDataItem()
            {
                Key = Key,
                Value = Value,
                PropertyType = PropertyType
            };
            set
            {
                if (value != null && value is TextBoxPropertyKeyValuePairDataItem)
                {
                    Key = ((TextBoxPropertyKeyValuePairDataItem)value).Key;
                    Value = ((TextBoxPropertyKeyValuePairDataItem)value).Value;
                    PropertyType = ((TextBoxPropertyKeyValuePairDataItem)value).PropertyType;
                }
            }
        }

        public override object Clone()
        {
            // Unlike the base clones, this also copies both control flags.
            return new TextBoxPropertyKeyValuePair
            {
                Key = Key,
                Value = Value,
                PropertyType = PropertyType,
                IsControlEnabled = IsControlEnabled,
                IsControlReadOnly = IsControlReadOnly
            };
        }

        public override PnDKeyValuePair FromDataItem(KeyValuePairDataItem item)
        {
            // Requires a TextBoxPropertyKeyValuePairDataItem; the control flags start at their
            // defaults.
            return new TextBoxPropertyKeyValuePair
            {
                Key = item.Key,
                Value = item.Value,
                PropertyType = ((TextBoxPropertyKeyValuePairDataItem)item).PropertyType
            };
        }
    }
}
