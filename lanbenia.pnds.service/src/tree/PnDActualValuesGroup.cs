/*
 * Holds a group of actual value entries shown in one display column, persisted as a
 * MonitoringGroupDataItem with one MonitoringModuleEntryDataItem per child entry. Getting
 * DataObject rebuilds that list from the children before the base writes its own fields. Setting
 * DataObject lets the base read, then creates and adds a child entry for each stored item. The
 * converting constructor turns a properties group into an actual value group and keeps only its
 * plain object dictionary entries. Adding and removing entries raise ActualValuesModuleEntries
 * notices so bound views refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.model.persistance.tree.module;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.moduleentries;
using System.Collections.Generic;
using lanbenia.pnds.service.Properties;

namespace lanbenia.pnds.service.tree
{
    [Serializable]
    public class PnDActualValuesGroup : PnDPropertiesGroup, IPersistable
    {
        private MonitoringGroupDataItem _dataObject =
            new MonitoringGroupDataItem();

        /// <summary>
        /// Follows the same pattern as the entry: it returns false if already disposed, otherwise
        /// drops the data item and defers to the base.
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
                WriteDataItem(_dataObject);
                return _dataObject;
            }
            set
            {
                _dataObject = (MonitoringGroupDataItem)value;
                ReadDataItem(_dataObject);
            }
        }

        public void WriteDataItem(DataItem item)
        {
            // The list is replaced on every write, so entries removed from the tree drop out of
            // the saved data. Reading each child's DataObject runs that child's own write.
            _dataObject.MonitoringItems = new List<MonitoringModuleEntryDataItem>();
            foreach (ITreeNode<ItemViewModel> node in Siblings)
            {
                if (node is PnDActualValueModuleEntry moduleEntry)
                {
                    _dataObject.MonitoringItems.Add((moduleEntry.DataObject as MonitoringModuleEntryDataItem));
                }
                else
                {
                    // A child that is not an actual value entry makes the whole write fail,
                    // including the base part.
                    throw new ArgumentException("Illegal format");
                }
            }

            base.WriteDataItem(item);
        }

        public void ReadDataItem(DataItem item)
        {
            base.ReadDataItem(item);
            // The base reads first. Each stored item then becomes a new entry loaded through its
            // DataObject setter and is added as a child.
            foreach (MonitoringModuleEntryDataItem dataItem in _dataObject.MonitoringItems)
            {
                PnDActualValueModuleEntry newActualValueEntry = new PnDActualValueModuleEntry()
                {
                    DataObject = dataItem
                };
                AddNode(newActualValueEntry);
            }
        }

        public PnDActualValuesGroup()
        {
        }

        public PnDActualValuesGroup(PnDPropertiesGroup source, ItemViewModel parent)
        {
            Name = source.Name;
            IsVisible = source.IsVisible;
            IsEditable = source.IsEditable;
            Accessibility = source.Accessibility;
            Editability = source.Editability;
            Version = source.Version;
            // Converted groups always start in column 0.
            ColumnIndex = 0;
            Parent = parent;

            // Complex entries and entries whose data entry is not an object dictionary element are
            // skipped. For example, a source group with three entries, one of them complex, yields
            // two actual value entries.
            source.ModuleEntries.ToList().ForEach(me =>
            {
                if (!(me is ComplexModuleEntry) && me.DataEntry is IObjectDictionaryElement)
                {
                    this.AddActualValueModuleEntry(new PnDActualValueModuleEntry(me, this));
                }
            });
        }

        [XmlElement]
        public short ColumnIndex
        {
            get { return _dataObject.ColumnIndex; }
            set
            {
                // Only a real change marks the group modified and raises a notice. Setting the
                // same column again does nothing.
                if (_dataObject.ColumnIndex != value)
                {
                    _dataObject.ColumnIndex = value;
                    IsModified = true;
                    OnPropertyChanged("ColumnIndex");
                }
            }
        }

        [XmlIgnore]
        public ObservableCollection<PnDActualValueModuleEntry> ActualValuesModuleEntries
        {
            get
            {
                // A new collection is built from GetAllItems on every read, so adding to or
                // removing from the returned collection does not change the group.
                return new ObservableCollection<PnDActualValueModuleEntry>(GetAllItems()
                    .OfType<PnDActualValueModuleEntry>().ToList());
            }
        }

        public void AddActualValueModuleEntry(PnDActualValueModuleEntry actualValueModuleEntry)
        {
            // Every actual value entry derives from ModuleEntry, so only a null argument reaches
            // the ArgumentException.
            if (actualValueModuleEntry is ModuleEntry moduleEntry)
            {
                this.AddModuleEntry(moduleEntry);
                OnPropertyChanged("ActualValuesModuleEntries");
            }
            else throw new ArgumentException(Resources.PnDActualValuesGroup_AddActualValueModuleEntry_Only_Module_Entries_could_be_added_to_the_project_);
        }

        /// <summary>
        /// Passes the index on to InsertModuleEntry. No ActualValuesModuleEntries notice is raised
        /// here.
        /// </summary>
        public void InsertActualValueModuleEntry(int index, PnDActualValueModuleEntry actualValueModuleEntry)
        {
            if (actualValueModuleEntry is ModuleEntry moduleEntry)
            {
                this.InsertModuleEntry(moduleEntry, index);
            }
            else throw new ArgumentException(Resources.PnDActualValuesGroup_InsertActualValueModuleEntry_Only_Module_Entries_could_be_included_to_the_project_);
        }

        public void RemoveActualValueModuleEntry(PnDActualValueModuleEntry actualValueModuleEntry)
        {
            if (actualValueModuleEntry is ModuleEntry moduleEntry)
            {
                // The entry is detached through RemoveNode, and the notice lets views bound to
                // ActualValuesModuleEntries rebuild their list.
                this.RemoveNode(moduleEntry);
                OnPropertyChanged("ActualValuesModuleEntries");
            }
            else throw new ArgumentException(Resources.PnDActualValuesGroup_RemoveActualValueModuleEntry_Only_Module_Entries_could_be_handled_in_the_project_);
        }

        /// <summary>
        /// Copies ColumnIndex after the base clone. The clone is marked modified only when its
        /// column differed from this group's.
        /// </summary>
        public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = false)
        {
            var clone = (itemViewModel ?? new PnDActualValuesGroup()) as PnDActualValuesGroup;
            clone = base.Clone(clone, newID) as PnDActualValuesGroup;

            clone.ColumnIndex = this.ColumnIndex;

            return clone;
        }
    }
}
