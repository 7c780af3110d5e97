/*
 * Represents a firmware update step that holds two binary blobs, the firmware file and a bin file,
 * as data entries, plus a file name and version saved in its data item. FwFile and BinFile are
 * shortcuts to those entries. They are linked by name when entries are added or when Init runs,
 * and by position when a data item is read.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.complex;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.techbase.interfaces;

namespace lanbenia.pnds.service.tree.moduleentries
{
    [Serializable]
    public class FirmwareUpdateModuleEntry : ComplexModuleEntry, IPersistable, IInitiiable
    {
        private FirmwareUpdateModuleEntryDataItem _dataObject = new FirmwareUpdateModuleEntryDataItem();

        public FirmwareUpdateModuleEntry()
        {
            Type = ModuleEntryType.FirmwareUpdate;
            ClassVersion = 2;
        }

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
                _dataObject = (FirmwareUpdateModuleEntryDataItem)value;
                ReadDataItem(_dataObject);
            }
        }

        #endregion

        /// <summary>
        /// FileName and Version are put on the item before the base writes its shared fields.
        /// </summary>
        public void WriteDataItem(DataItem item)
        {
            ((FirmwareUpdateModuleEntryDataItem)item).FileName = FileName;
            ((FirmwareUpdateModuleEntryDataItem)item).Version = Version;
            base.WriteDataItem(item);
        }

        public void ReadDataItem(DataItem item)
        {
            FileName = ((FirmwareUpdateModuleEntryDataItem)item).FileName;
            Version = ((FirmwareUpdateModuleEntryDataItem)item).Version;
            base.ReadDataItem(item);
            // Fresh empty blobs are assigned first, so both shortcuts are non-null when fewer than
            // two entries were loaded.
            BinFile = new BlobDataEntry();
            FwFile = new BlobDataEntry();

            // Position, not name, decides here: index 0 becomes the firmware file and index 1 the
            // bin file, matching the order in CreateDefaultDataEntries. A non-blob entry at either
            // index yields null.
            if (DataEntries.Count > 0)
                FwFile = DataEntries[0] as BlobDataEntry;

            if (DataEntries.Count > 1)
                BinFile = DataEntries[1] as BlobDataEntry;
        }

        #region Properties

        [System.Xml.Serialization.XmlElement]
        public string FileName { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public BlobDataEntry FwFile { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public BlobDataEntry BinFile { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string ObjectDictionary { get; set; }

        #endregion

        public override void AddDataEntry(DataEntryBase entry, ObjectDictionary DeviceDictionary = null)
        {
            base.AddDataEntry(entry);
            // Entries with any other name are added but not linked to either shortcut.
            if (entry.Name == "FW file")
            {
                FwFile = entry as BlobDataEntry;
            }
            else if (entry.Name == "Bin file")
            {
                BinFile = entry as BlobDataEntry;
            }
        }

        public void Init()
        {
            // Every entry must be a BlobDataEntry, because the foreach cast throws
            // InvalidCastException otherwise; names other than the two known ones are skipped.
            foreach (BlobDataEntry entry in DataEntries)
            {
                switch (entry.Name)
                {
                    case ("FW file"):
                        FwFile = entry;
                        break;
                    case ("Bin file"):
                        BinFile = entry;
                        break;
                }
            }
        }

        public override void CreateDefaultDataEntries()
        {
            DataEntries = new List<DataEntryBase>();
            // Both blobs start empty, and their order sets the positions ReadDataItem relies on.
            AddDataEntry(
                new BlobDataEntry
                {
                    Name = $"FW file",
                    Value = null,
                    Unit = Unit.NoUnit
                });
            AddDataEntry(
                new BlobDataEntry
                {
                    Name = $"Bin file",
                    Value = null,
                    Unit = Unit.NoUnit
                });
        }

        public override ComplexModuleEntry CloneComplexUC(ComplexModuleEntry complexModuleEntry = null)
        {
            // The source is ignored, so a copy never carries the blobs or the file name.
            FirmwareUpdateModuleEntry firmwareUpdateModuleEntry = new FirmwareUpdateModuleEntry();
            firmwareUpdateModuleEntry.CreateDefaultDataEntries();
            return firmwareUpdateModuleEntry;
        }
    }
}
