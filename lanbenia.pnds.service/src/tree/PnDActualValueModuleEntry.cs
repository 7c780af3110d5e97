/*
 * Models a module entry shown as an actual value and keeps its object dictionary index, subindex
 * and control type in a MonitoringModuleEntryDataItem. Reading DataObject first pushes the entry's
 * state into that item through WriteDataItem. Setting it casts the item and loads it through
 * ReadDataItem, so the data item is the entry's persisted form. The converting constructor builds
 * an entry from any module entry by copying its settings and a clone of its data entry.
 */
using System;
using System.Xml.Serialization;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.module;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.service.tree
{
    [Serializable]
    public class PnDActualValueModuleEntry : ModuleEntry, IPersistable
    {
        /// <summary>
        /// Backing store for Index, Subindex and ControlType. It is set to null when the entry is
        /// disposed with disposing true.
        /// </summary>
        private MonitoringModuleEntryDataItem _dataObject =
            new MonitoringModuleEntryDataItem();

        /// <summary>
        /// Returns false at once if the entry is already disposed. Otherwise it drops the data item
        /// and returns whatever the base dispose returns.
        /// </summary>
        public override bool Dispose(bool disposing)
        {
            if (Disposed)
            {
                return false;
            }

            if (disposing)
            {
                _dataObject = null;
            }

            return base.Dispose(disposing);
        }

        [XmlIgnore]
        public override DataItem DataObject
        {
            get
            {
                // Every read of DataObject runs WriteDataItem first, so reading it throws when
                // this entry has children.
                WriteDataItem(_dataObject);
                return _dataObject;
            }
            set
            {
                // Any DataItem that is not a MonitoringModuleEntryDataItem makes this cast throw
                // InvalidCastException before anything is read.
                _dataObject = (MonitoringModuleEntryDataItem)value;
                ReadDataItem(_dataObject);
            }
        }

        public void WriteDataItem(DataItem item)
        {
            // An actual value entry must be a leaf. Any child nodes stop the write before the base
            // writes its fields.
            if (Siblings != null
                && Siblings.Count > 0)
            {
                throw new ArgumentException("Illegal format");
            }


            base.WriteDataItem(item);
        }

        public void ReadDataItem(DataItem item)
        {
            base.ReadDataItem(item);
        }

        public PnDActualValueModuleEntry()
        {
        }

        /// <summary>
        /// Copies the display, access and refresh settings from source and sets the given parent.
        /// It then takes its data entry from the result of source's DataEntry.Clone.
        /// </summary>
        public PnDActualValueModuleEntry(ModuleEntry source, ItemViewModel parent)
        {
            Name = source.Name;
            IsVisible = source.IsVisible;
            IsEditable = source.IsEditable;
            Accessibility = source.Accessibility;
            Editability = source.Editability;
            Version = source.Version;
            Type = source.Type;
            ODFormat = source.ODFormat;
            HelpTopicIndex = source.HelpTopicIndex;
            AutoRefresh = source.AutoRefresh;
            Parent = parent;
            DataEntry = (dataentries.DataEntryBase)source.DataEntry.Clone(null, true);

            // The cloned element always has IsSafeValue turned off.
            if (DataEntry is IObjectDictionaryElement element)
            {
                element.IsSafeValue = false;
            }
            
            // PnDActualValuesGroup passes only entries whose data entry is an
            // IObjectDictionaryElement. With any other entry the as-cast yields null and this line
            // throws NullReferenceException.
            Index = (DataEntry as IObjectDictionaryElement).Index;
            Subindex = (DataEntry as IObjectDictionaryElement).SubIndex;
            // Converted entries always start as a text control.
            ControlType = ActualValuesControlTypeEnum.Text;
        }

        [XmlElement]
        public int Index
        {
            get { return _dataObject.Index; }
            // Each of the three setters marks the entry modified and raises a change notice, even
            // when the value is unchanged.
            set
            {
                _dataObject.Index = value;
                IsModified = true;
                OnPropertyChanged("Index");
            }
        }

        [XmlElement]
        public int Subindex
        {
            get { return _dataObject.Subindex; }
            set
            {
                _dataObject.Subindex = value;
                IsModified = true;
                OnPropertyChanged("Subindex");
            }
        }

        [XmlElement]
        public ActualValuesControlTypeEnum ControlType
        {
            get { return _dataObject.ControlType; }
            set
            {
                _dataObject.ControlType = value;
                IsModified = true;
                OnPropertyChanged("ControlType");
            }
        }

        /// <summary>
        /// Uses the given target or a new entry, lets the base copy the shared state, then copies
        /// the three monitoring fields. Going through the setters leaves the clone marked modified.
        /// </summary>
        public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = false)
        {
            var clone = (itemViewModel ?? new PnDActualValueModuleEntry()) as PnDActualValueModuleEntry;
            clone = base.Clone(clone, newID) as PnDActualValueModuleEntry;

            clone.Index = Index;
            clone.Subindex = Subindex;
            clone.ControlType = ControlType;

            return clone;
        }
    }
}
