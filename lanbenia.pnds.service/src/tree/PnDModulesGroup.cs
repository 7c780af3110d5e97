/*
 * Models a node that groups modules, persisted as a ModulesGroupDataItem with one ModuleDataItem
 * per child module. Getting DataObject refreshes that list from the children, each module writing
 * itself through its own DataObject getter, before the base writes. Setting DataObject lets the
 * base read, then adds a new PnDModule for each stored item. Read-only properties collect modules,
 * groups, module entries and data entries from GetAllItems into new collections. Two helpers find
 * the owning system and project through the parent chain.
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
    public class PnDModulesGroup : PnDProjectDataStructure, IPersistable
    {
        private ModulesGroupDataItem _dataObject =
            new ModulesGroupDataItem();

        /// <summary>
        /// Returns false if already disposed. Otherwise it drops the data item and returns the base
        /// dispose result.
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
                _dataObject = (ModulesGroupDataItem)value;
                ReadDataItem(_dataObject);
            }
        }

        public void WriteDataItem(DataItem item)
        {
            // The list is rebuilt from scratch on every write. Any child that is not a PnDModule
            // aborts the write with ArgumentException before the base writes.
            _dataObject.Modules = new List<ModuleDataItem>();
            foreach (ITreeNode<ItemViewModel> node in Siblings)
            {
                if (node is PnDModule)
                {
                    _dataObject.Modules.Add((node as PnDModule).DataObject as ModuleDataItem);
                }
                else throw new ArgumentException("Illegal format");
            }

            base.WriteDataItem(item);
        }
        public void ReadDataItem(DataItem item)
        {
            base.ReadDataItem(item);
            // Each stored item becomes a plain PnDModule whose DataObject setter loads it along
            // with its groups, and the module is then added as a child.
            foreach (ModuleDataItem dataItem in _dataObject.Modules)
            {
                PnDModule newModule = new PnDModule()
                {
                    DataObject = dataItem
                };
                AddNode(newModule);
            }
        }
        [XmlIgnore]
        public ObservableCollection<PnDModule> Modules
        {
            get
            {
                // Each read filters GetAllItems down to PnDModule items in a new collection, so
                // edits to the result do not reach the tree.
                ObservableCollection<PnDModule> modules = new ObservableCollection<PnDModule>();
                foreach (var item in GetAllItems())
                {
                    if (item is PnDModule module)
                    {
                        modules.Add(module);
                    }
                }

                return modules;
            }
        }

        [XmlIgnore]
        public ObservableCollection<PnDPropertiesGroup> Groups
        {
            get
            {
                // Uses the same filtering as Modules, keeping only PnDPropertiesGroup items.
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
                // Uses the same filtering, keeping only ModuleEntry items.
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
                // Uses the same filtering, keeping only DataEntryBase items.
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

        public void AddModule(PnDModule module)
        {
            // Unlike InsertModule and PnDModule.AddGroup, this method assigns no PositionNo.
            AddTreeNode(module);
        }

        public void InsertModule(int index, PnDModule module)
        {
            // PositionNo takes the index unchanged. Other modules are not renumbered.
            module.PositionNo = index;
            this.InsertTreeNode(index, module);
        }

        public PnDSystem GetPnDSystem()
        {
            // Returns null when the parent is missing or is not a system.
            if (Parent is PnDSystem pnDSystem)
            {
                return pnDSystem;
            }
            else
            {
                return null;
            }
        }

        public PnDProject GetPnDProject()
        {
            // With no owning system, the null-conditional access yields null, the pattern fails
            // and null is returned.
            if (GetPnDSystem()?.Parent is PnDProject pnDProject)
            {
                return pnDProject;
            }
            else
            {
                return null;
            }
        }

        public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = false)
        {
            var clone =
                (itemViewModel ??
                 new PnDModulesGroup()) as PnDModulesGroup;
            clone = base.Clone(clone, newID) as PnDModulesGroup;
            // Name is copied explicitly after the base clone.
            clone.Name = Name;

            return clone;
        }
    }
}
