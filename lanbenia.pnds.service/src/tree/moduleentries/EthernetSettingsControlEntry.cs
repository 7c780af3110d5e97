/*
 * Represents a device's Ethernet configuration (static-IP flag, IP address, subnet mask and
 * gateway), held in one EthernetSettingsDataEntry stored in DataEntry. The four properties read
 * and write that entry directly. Property changes raised by the entry are re-raised here under the
 * same names, so listeners on this module entry see them. Persistence goes through DataObject:
 * reading it converts the entry into the data item, and assigning it rebuilds the entry from the
 * stored item. The entry also attaches itself to a hardware connectivity holder the first time one
 * can be found.
 */
using System.ComponentModel;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.communication;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.service.tree.moduleentries
{
    [Serializable]
    public class EthernetSettingsControlEntry : ComplexModuleEntry, IPersistable
    {
        /// <summary>
        /// Persisted form; its DataEntry field carries the converted settings entry.
        /// </summary>
        private EthernetSettingsControlEntryDataItem _dataObject = new EthernetSettingsControlEntryDataItem();

        public EthernetSettingsControlEntry()
        {
            Type = ModuleEntryType.EthernetSettingsControl;
            // The settings entry exists from construction, so the properties and DataEntries work
            // before any load.
            DataEntry = new EthernetSettingsDataEntry();
        }

        #region IDisposable

        public override bool Dispose(bool disposing)
        {
            if (Disposed) return false;

            if (disposing)
            {
                _dataObject = null;
            }

            return base.Dispose(disposing);
        }

        #endregion

        #region Data Obkect

        [System.Xml.Serialization.XmlIgnore]
        public override DataItem DataObject
        {
            get
            {
                WriteDataItem(_dataObject);
                return _dataObject;
            }
            set
            {
                _dataObject = (EthernetSettingsControlEntryDataItem)value;
                ReadDataItem(_dataObject);
            }
        }

        #endregion

        public void WriteDataItem(DataItem item)
        {
            base.WriteDataItem(item);
            // The converted settings are stored on _dataObject, the same item the DataObject
            // getter passes in.
            _dataObject.DataEntry = Data.ToDataItem() as EthernetSettingsDataItem;
        }

        public void ReadDataItem(DataItem item)
        {
            base.ReadDataItem(item);

            // The settings entry is replaced with a new object built from the stored item rather
            // than updated in place.
            DataEntry = DataEntryConverter.FromDataItem(
                ((EthernetSettingsControlEntryDataItem)item).DataEntry);
        }

        #region Properties

        [System.Xml.Serialization.XmlIgnore]
        public override List<DataEntryBase> DataEntries
        {
            get
            {
                // The list is built anew on every read from the single DataEntry, so it has at
                // most one element and changes made to the returned list are not kept.
                List<DataEntryBase> entries = new List<DataEntryBase>();
                if (DataEntry != null)
                    entries.Add(DataEntry);
                return entries;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool StaticIP
        {
            // These accessors require DataEntry to be an EthernetSettingsDataEntry; otherwise Data
            // is null and access throws NullReferenceException.
            get { return Data.StaticIP; }
            set { Data.StaticIP = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string IP
        {
            get { return Data.IP; }
            set { Data.IP = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string SubnetMask
        {
            get { return Data.SubnetMask; }
            set { Data.SubnetMask = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string Gateway
        {
            get { return Data.Gateway; }
            set { Data.Gateway = value; }
        }

        #endregion

        public override void AddDataEntry(DataEntryBase entry, ObjectDictionary DeviceDictionary = null)
        {
            // Any other entry type is ignored without error, so this entry holds at most its one
            // settings entry.
            if (entry is EthernetSettingsDataEntry ethernetSettingsDataEntry)
            {
                DataEntry = ethernetSettingsDataEntry;
                ethernetSettingsDataEntry.SetOwnerID(OwnerID);
                IsModified = true;
            }
        }

        /// <summary>
        /// Null when DataEntry is missing or of another type.
        /// </summary>
        protected EthernetSettingsDataEntry Data => DataEntry as EthernetSettingsDataEntry;

        protected override void DataEntryOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.DataEntryOnPropertyChanged(sender, e);
            // Only the four settings names are re-raised; other names reach just the base handler.
            switch (e.PropertyName)
            {
                case nameof(StaticIP):
                    OnPropertyChanged(nameof(StaticIP));
                    break;
                case nameof(IP):
                    OnPropertyChanged(nameof(IP));
                    break;
                case nameof(SubnetMask):
                    OnPropertyChanged(nameof(SubnetMask));
                    break;
                case nameof(Gateway):
                    OnPropertyChanged(nameof(Gateway));
                    break;
            }
        }

        protected override void CheckForHardwareConnectivityChanged()
        {
            // With no connectivity yet, a holder is looked up and attached only if one is found;
            // once connectivity exists, the base check handles later changes.
            if (GetHardwareConnectivity(false) == null)
            {
                IHardwareConnectivityHolder hardwareConnectivityHolder = LookupHardwareConnectivityHolder();
                if (hardwareConnectivityHolder != null)
                {
                    SetHardwareConnectivityHolder(hardwareConnectivityHolder);
                }
            }
            else
            {
                base.CheckForHardwareConnectivityChanged();
            }
        }

        public override void CreateDefaultDataEntries()
        {
            DataEntries = new List<DataEntryBase>();
            EthernetSettingsDataEntry data = new EthernetSettingsDataEntry();
            // A new entry starts with StaticIP off; the IP, mask and gateway keep the data entry's
            // own defaults.
            data.StaticIP = false;
            DataEntry = data;
        }

        public override ComplexModuleEntry CloneComplexUC(ComplexModuleEntry complexModuleEntry = null)
        {
            EthernetSettingsControlEntry ethernetSettingsControlEntry = new EthernetSettingsControlEntry();
            ethernetSettingsControlEntry.CreateDefaultDataEntries();
            // All four settings are copied from an Ethernet source; any other source leaves the
            // defaults.
            if (complexModuleEntry is EthernetSettingsControlEntry ec)
            {
                ethernetSettingsControlEntry.IP = ec.IP;
                ethernetSettingsControlEntry.SubnetMask = ec.SubnetMask;
                ethernetSettingsControlEntry.Gateway = ec.Gateway;
                ethernetSettingsControlEntry.StaticIP = ec.StaticIP;
            }

            return ethernetSettingsControlEntry;
        }
    }
}
