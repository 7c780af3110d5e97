/*
 * Represents the autosetup module in the settings tree: an entry with no data entries of its own,
 * whose persisted form carries only the fields the shared base writes and reads. DataObject is the
 * persistence round trip, and emergency-stop notifications are passed on to whichever delegate has
 * been attached.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.complex;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.service.tree.moduleentries
{
    [Serializable]
    public class AutosetupModuleEntry : ComplexModuleEntry, IPersistable, IEmergencyStoppable
    {
        /// <summary>
        /// Backing item for persistence; it is refreshed from the entry on every DataObject read
        /// and replaced on every DataObject write.
        /// </summary>
        private AutosetupModuleEntryDataItem _dataObject = new AutosetupModuleEntryDataItem();

        public AutosetupModuleEntry()
        {
            Type = ModuleEntryType.Autosetup;
        }

        [System.Xml.Serialization.XmlIgnore]
        public override model.persistance.DataItem DataObject
        {
            get
            {
                // Refreshing before returning means callers get the current state rather than the
                // state from the last load.
                WriteDataItem(_dataObject);
                return _dataObject;
            }
            set
            {
                // A DataItem of any other type throws InvalidCastException here, before
                // ReadDataItem runs.
                _dataObject = (AutosetupModuleEntryDataItem)value;
                ReadDataItem(_dataObject);
            }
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

        public void WriteDataItem(DataItem item)
        {
            base.WriteDataItem(item);

        }

        public void ReadDataItem(DataItem item)
        {
            base.ReadDataItem(item);

        }
        
        #region IEmergencyStoppable
        
        [System.Xml.Serialization.XmlIgnore]
        public EmergencyStopActivated OnEmergencyStopActivated { get; set; }

        /// <summary>
        /// Does nothing when no handler is attached, because of the null-conditional invoke.
        /// </summary>
        public void EmergencyStopActivated()
        {
            OnEmergencyStopActivated?.Invoke();
        }
        
        #endregion

        public override void CreateDefaultDataEntries()
        {
            DataEntries = new List<DataEntryBase>();
        }

        /// <summary>
        /// The argument is ignored: the copy is a fresh entry with an empty data entry list, since
        /// there are no settings to carry over.
        /// </summary>
        public override ComplexModuleEntry CloneComplexUC(ComplexModuleEntry complexModuleEntry = null)
        {
            AutosetupModuleEntry autosetupModuleEntry = new AutosetupModuleEntry();
            autosetupModuleEntry.CreateDefaultDataEntries();
            return autosetupModuleEntry;
        }
    }
}
