/*
 * Holds a device's CAN bus settings, the device ID and baud rate, in a persisted data item, and
 * mirrors both into two data entries shown in the tree. The property setters write the data item
 * and raise change notifications, and OnPropertyChanged copies those changes into the entries.
 * Init goes the other way, pulling values from the entries into the properties. Both directions
 * rely on the entry order set up by CreateDefaultDataEntries: the uint device ID at index 0 and
 * the int baud rate at index 1.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.communication;
using lanbenia.pnds.service.Properties;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.services.nanolib.enums;
using lanbenia.techbase.interfaces;
using Serilog;

namespace lanbenia.pnds.service.tree.moduleentries
{
    [Serializable]
    public class CanSettingsModuleEntry : ComplexModuleEntry, IPersistable, IInitiiable
    {
        private CanSettingsModuleEntryDataItem _dataObject = new CanSettingsModuleEntryDataItem();

        public CanSettingsModuleEntry()
        {
            Type = ModuleEntryType.CanSettings;

            // Removing before adding keeps at most one subscription of this handler, so each
            // change is mirrored once.
            PropertyChanged -= OnPropertyChanged;
            PropertyChanged += OnPropertyChanged;
        }

        #region Data Obkect

        [System.Xml.Serialization.XmlIgnore]
        public override DataItem DataObject
        {
            get
            {
                // Refreshing before returning means the caller gets the current settings, not
                // those from the last load.
                WriteDataItem(_dataObject);
                return _dataObject;
            }
            set
            {
                _dataObject = (CanSettingsModuleEntryDataItem)value;
                ReadDataItem(_dataObject);
            }
        }

        #endregion

        #region IDisposable

        public override bool Dispose(bool disposing)
        {
            // Returns false without calling the base when already disposed.
            if (Disposed) return false;

            if (disposing)
            {
                _dataObject = null;
            }

            return base.Dispose(disposing);
        }

        #endregion

        public void WriteDataItem(DataItem item)
        {
            base.WriteDataItem(item);
        }

        public void ReadDataItem(DataItem item)
        {
            base.ReadDataItem(item);
        }

        [System.Xml.Serialization.XmlIgnore]
        public uint DeviceID
        {
            // Reads and writes go straight to _dataObject, so these properties and the item handed
            // out by DataObject share one copy.
            get => _dataObject.DeviceId;
            set
            {
                _dataObject.DeviceId = value;
                OnPropertyChanged();
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public CanBusBaudrate CanBusBaudrate
        {
            get => _dataObject.CanBusBaudrate;
            set
            {
                _dataObject.CanBusBaudrate = value;
                OnPropertyChanged();
            }
        }

        public void Init()
        {
            // Does nothing unless exactly two entries exist. Setting the properties here raises
            // change notifications that write the same values back into the entries.
            if (DataEntries.Count == 2)
            {

                DeviceID = (DataEntries[0] as DataEntry<uint>).Value;
                CanBusBaudrate = (CanBusBaudrate)(DataEntries[1] as DataEntry<int>).Value;
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // With any count other than two, the entries are left untouched and only the data item
            // changes. For example, if setting DeviceID to 5 raises a change named DeviceID, 5 is
            // stored in the data item and then in entry 0.
            if (DataEntries.Count == 2)
                switch (e.PropertyName)
                {
                    case "DeviceID":
                        (DataEntries[0] as DataEntry<uint>).Value = DeviceID;
                        break;
                    case "CanBusBaudrate":
                        (DataEntries[1] as DataEntry<int>).Value = (int)CanBusBaudrate;
                        break;
                }
        }

        #region Properties

        public override void CreateDefaultDataEntries()
        {
            DataEntries = new List<DataEntryBase>();
            // Init and OnPropertyChanged read index 0 as DataEntry<uint> and index 1 as
            // DataEntry<int>, so the order of these two additions must not change.
            AddDataEntry(
                new DataEntry<uint>
                {
                    Name = Resources.CanSettingsModuleEntry_CreateDefaultDataEntries_Device_ID,
                    Value = 127,
                    Unit = Unit.NoUnit
                });

            AddDataEntry(
                new DataEntry<int>
                {
                    Name = "Baudrate",
                    Value = 0,
                    Unit = Unit.NoUnit
                });

            // These are set after both entries exist, so the data item gets the same defaults, 127
            // and 0, as the entries.
            DeviceID = 127;
            CanBusBaudrate = 0;
        }

        public override ComplexModuleEntry CloneComplexUC(ComplexModuleEntry complexModuleEntry = null)
        {
            CanSettingsModuleEntry canSettingsModuleEntry = new CanSettingsModuleEntry();
            canSettingsModuleEntry.CreateDefaultDataEntries();
            // Values are copied only from a CanSettingsModuleEntry source; null or any other type
            // yields the defaults.
            if (complexModuleEntry is CanSettingsModuleEntry c)
            {
                canSettingsModuleEntry.DeviceID = c.DeviceID;
                canSettingsModuleEntry.CanBusBaudrate = c.CanBusBaudrate;
            }

            return canSettingsModuleEntry;
        }

        #endregion
    }
}
