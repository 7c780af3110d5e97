/*
 * Models a module node whose children are properties groups, persisted as a ModuleDataItem that
 * holds one PropertiesGroupDataItem per saved group plus an AutoImportActualValues flag. Getting
 * DataObject rebuilds the group list from the children, skipping actual value groups, before the
 * base writes. Setting DataObject lets the base read, then adds a new PnDPropertiesGroup for each
 * stored group. Read-only properties gather groups, module entries and data entries out of
 * GetAllItems into fresh collections. Helpers climb from the module to its system and project,
 * with or without a modules group in between.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.service.tree.interfaces;
using System.Collections.Generic;
using lanbenia.pnds.service.tree.dataentries;

namespace lanbenia.pnds.service.tree
{
    [Serializable]
    public class PnDModule : PnDProjectDataStructure, IPersistable
    {
        /// <summary>
        /// Backing store for the saved groups and the auto-import flag. It is set to null when
        /// disposing.
        /// </summary>
        private ModuleDataItem _dataObject = new ModuleDataItem();

        public PnDModule()
        {
        }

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
                _dataObject = (ModuleDataItem)value;
                ReadDataItem(_dataObject);
            }
        }

        public void WriteDataItem(DataItem item)
        {
            _dataObject.PropertiesGroups = new List<PropertiesGroupDataItem>();
            foreach (ITreeNode<ItemViewModel> node in Siblings)
            {
                // PnDActualValuesGroup derives from PnDPropertiesGroup, so it passes this test and
                // needs the inner skip. PnDMonitoringModule stores such groups in its own data
                // item.
                if (node is PnDPropertiesGroup)
                {
                    // Actual value groups are not saved here
                    if (node is PnDActualValuesGroup actualValueGroup)
                    {
                        continue;
                    }

                    // Each group's DataObject getter runs that group's write, so saving a module
                    // also saves its groups and their entries.
                    _dataObject.PropertiesGroups.Add((node as PnDPropertiesGroup).DataObject as PropertiesGroupDataItem);
                }
                else throw new ArgumentException("Illegal format");
            }

            base.WriteDataItem(item);
        }

        public void ReadDataItem(DataItem item)
        {
            base.ReadDataItem(item);
            // Each stored group item is loaded through a new PnDPropertiesGroup's DataObject
            // setter and then attached as a child.
            foreach (PropertiesGroupDataItem dataItem in _dataObject.PropertiesGroups)
            {
                PnDPropertiesGroup newGroup = new PnDPropertiesGroup()
                {
                    DataObject = dataItem
                };
                AddNode(newGroup);
            }
        }

        [XmlElement]
        public bool AutoImportActualValues
        {
            get { return _dataObject.AutoImportActualValues; }
            // Unlike most setters in this tree, this one neither marks the module modified nor
            // raises a change notice.
            set { _dataObject.AutoImportActualValues = value; }
        }

        [XmlIgnore]
        public ObservableCollection<PnDPropertiesGroup> Groups
        {
            get
            {
                // Each read builds a new collection from GetAllItems, so changes to the returned
                // collection do not reach the tree.
                ObservableCollection<PnDPropertiesGroup> groups = new ObservableCollection<PnDPropertiesGroup>();
                foreach (var item in GetAllItems())
                {
                    if (item is PnDPropertiesGroup group)
                    {
                        groups.Add(group);
                    }
                }

                return groups;
            }
        }

        [XmlIgnore]
        public override ObservableCollection<ModuleEntry> ModuleEntries
        {
            get
            {
                // Uses the same filtering as Groups, keeping only items that are ModuleEntry.
                ObservableCollection<ModuleEntry> entries = new ObservableCollection<ModuleEntry>();
                foreach (var item in GetAllItems())
                {
                    if (item is ModuleEntry moduleEntry)
                    {
                        entries.Add(moduleEntry);
                    }
                }

                return entries;
            }
        }

        [XmlIgnore]
        public override ObservableCollection<DataEntryBase> DataEntries
        {
            get
            {
                // Uses the same filtering again, keeping only items that are DataEntryBase.
                ObservableCollection<DataEntryBase> dataEntries = new ObservableCollection<DataEntryBase>();
                foreach (var item in GetAllItems())
                {
                    if (item is DataEntryBase dataEntry)
                    {
                        dataEntries.Add(dataEntry);
                    }
                }

                return dataEntries;
            }
        }

        public void AddGroup(PnDPropertiesGroup propertyGroup)
        {
            // The position is the group count before the add. For example, it is 0 for the first
            // group and 2 when two groups already exist.
            propertyGroup.PositionNo = Groups.Count;
            AddTreeNode(propertyGroup);
        }

        public void InsertGroup(int index, PnDPropertiesGroup propertyGroup)
        {
            // PositionNo takes the index as given. The positions of other groups are not
            // renumbered here.
            propertyGroup.PositionNo = index;
            this.InsertTreeNode(index, propertyGroup);
        }

        public PnDModulesGroup GetPnDModulesGroup()
        {
            // Returns null when the module sits directly under a system or has no parent.
            return Parent is PnDModulesGroup pnDModulesGroup ? pnDModulesGroup : null;
        }

        public PnDSystem GetPnDSystem()
        {
            // Handles both layouts, system then modules group then module, and system then module.
            // It yields null when the parents are of other types.
            if (Parent is PnDModulesGroup)
                return (Parent as PnDModulesGroup).Parent as PnDSystem;
            return Parent as PnDSystem;
        }

        public PnDProject GetPnDProject()
        {
            // The null-conditional steps give null rather than an exception when a level is
            // missing or of another type.
            if (Parent is PnDModulesGroup)
                return ((Parent as PnDModulesGroup).Parent as PnDSystem)?.Parent as PnDProject;
            return (Parent as PnDSystem)?.Parent as PnDProject;
        }
        public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = false)
        {
            var clone = (itemViewModel ?? new PnDModule()) as PnDModule;
            clone = base.Clone(clone, newID) as PnDModule;

            // Name and the auto-import flag are copied after the base clone.
            clone.Name = Name;
            clone.AutoImportActualValues = AutoImportActualValues;

            return clone;
        }
    }
}
