/*
 * Models a module variant whose children are actual value groups arranged in up to four display
 * columns, persisted as a MonitoringDataItem with one MonitoringGroupDataItem per group. Getting
 * DataObject rebuilds that list from the children and then runs PnDModule's WriteDataItem. Setting
 * DataObject runs PnDModule's ReadDataItem and then adds a PnDActualValuesGroup for each stored
 * item. The converting constructor builds the monitoring view of a plain module by turning each of
 * its properties groups into an actual value group. Adding, inserting or removing groups raises
 * change notices for the four column properties.
 */
using lanbenia.pnds.service.tree.interfaces;
using System;
using System.Linq;
using System.Xml.Serialization;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace lanbenia.pnds.service.tree
{
    [Serializable]
    public class PnDMonitoringModule : PnDModule, IPersistable
    {
        /// <summary>
        /// This field is separate from PnDModule's private data item, and DataObject on a
        /// monitoring module returns and loads this one. AutoImportActualValues still reads and
        /// writes PnDModule's own item.
        /// </summary>
        private lanbenia.pnds.model.persistance.tree.MonitoringDataItem _dataObject =
            new lanbenia.pnds.model.persistance.tree.MonitoringDataItem();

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
                _dataObject = (lanbenia.pnds.model.persistance.tree.MonitoringDataItem)value;
                ReadDataItem(_dataObject);
            }
        }

        public void WriteDataItem(DataItem item)
        {
            // The list is rebuilt on every write, and every child must be an actual value group.
            // Each group's DataObject getter saves that group's entries.
            _dataObject.MonitoringGroupItems = new List<MonitoringGroupDataItem>();
            foreach (ITreeNode<ItemViewModel> node in Siblings)
            {
                if (node is PnDActualValuesGroup)
                {
                    _dataObject.MonitoringGroupItems.Add((node as PnDActualValuesGroup).DataObject as MonitoringGroupDataItem);
                }
                else throw new ArgumentException("Illegal format");
            }

            // PnDModule's write walks the same children. It skips each one because they are actual
            // value groups, so these groups are stored only in this data item.
            base.WriteDataItem(item);
        }

        public void ReadDataItem(DataItem item)
        {
            // PnDModule's read runs first. Each stored group item then becomes a new
            // PnDActualValuesGroup, loaded through its DataObject setter, and is added as a child.
            base.ReadDataItem(item);
            foreach (lanbenia.pnds.model.persistance.tree.MonitoringGroupDataItem dataItem in _dataObject.MonitoringGroupItems)
            {
                PnDActualValuesGroup newGroup = new PnDActualValuesGroup()
                {
                    DataObject = dataItem
                };
                AddNode(newGroup);
            }
        }
        public PnDMonitoringModule()
        {
        }

        /// <summary>
        /// Copies the display and access settings of source and takes over its parent reference.
        /// </summary>
        public PnDMonitoringModule(PnDModule source)
        {
            Name = source.Name;
            IsVisible = source.IsVisible;
            IsEditable = source.IsEditable;
            Accessibility = source.Accessibility;
            Editability = source.Editability;
            Version = source.Version;
            Parent = source.Parent;

            source.Groups.ToList().ForEach(g =>
            {
                // Each converted group gets this module as parent and starts in column 0. It is
                // added through AddActualValuesGroup, so it receives the next PositionNo and the
                // columns are refreshed after every group.
                var newG = new PnDActualValuesGroup(g, this);
                AddActualValuesGroup(newG);
            });
        }

        [XmlIgnore]
        public ObservableCollection<PnDActualValuesGroup> ActualValuesGroups
        {
            get
            {
                return new ObservableCollection<PnDActualValuesGroup>(GetAllItems().OfType<PnDActualValuesGroup>().ToList());
            }
        }

        [XmlIgnore]
        public ObservableCollection<PnDActualValuesGroup> ActualValuesGroup0
        {
            get
            {
                // Only columns 0 to 3 have lists, so a group with any other ColumnIndex is in
                // ActualValuesGroups but in none of the four. For example, groups in columns 0, 0
                // and 2 give Group0 two items, Group2 one, and Group1 and Group3 none.
                return new ObservableCollection<PnDActualValuesGroup>(ActualValuesGroups.Where(x => x.ColumnIndex == 0)
                    .ToList());
            }
        }

        [XmlIgnore]
        public ObservableCollection<PnDActualValuesGroup> ActualValuesGroup1
        {
            get
            {
                return new ObservableCollection<PnDActualValuesGroup>(ActualValuesGroups.Where(x => x.ColumnIndex == 1)
                    .ToList());
            }
        }

        [XmlIgnore]
        public ObservableCollection<PnDActualValuesGroup> ActualValuesGroup2
        {
            get
            {
                return new ObservableCollection<PnDActualValuesGroup>(ActualValuesGroups.Where(x => x.ColumnIndex == 2)
                    .ToList());
            }
        }

        [XmlIgnore]
        public ObservableCollection<PnDActualValuesGroup> ActualValuesGroup3
        {
            get
            {
                return new ObservableCollection<PnDActualValuesGroup>(ActualValuesGroups.Where(x => x.ColumnIndex == 3)
                    .ToList());
            }
        }

        public void AddActualValuesGroup(PnDActualValuesGroup actualValuesGroup)
        {
            // Every PnDActualValuesGroup is a PnDPropertiesGroup, so only a null argument reaches
            // the throw.
            if (actualValuesGroup is PnDPropertiesGroup group)
            {
                // AddGroup numbers the group by the group count before the add.
                AddGroup(group);
                RefreshColumns();
            }
            else throw new ArgumentException(lanbenia.pnds.service.Properties.Resources.PnDMonitoringModule_AddActualValuesGroup_Only_Properties_groups_could_be_added_to_the_project_);
        }

        public void InsertActualValuesGroup(int index, PnDActualValuesGroup actualValuesGroup)
        {
            if (actualValuesGroup is PnDPropertiesGroup group)
            {
                InsertGroup(index, group);
                RefreshColumns();
            }
            else throw new ArgumentException(lanbenia.pnds.service.Properties.Resources.PnDMonitoringModule_InsertActualValuesGroup_Only_Properties_groups_could_be_included_to_the_project_);
        }

        public void RemoveActualValuesGroup(PnDActualValuesGroup actualValuesGroup)
        {
            if (actualValuesGroup is PnDPropertiesGroup group)
            {
                RemoveNode(group);
                RefreshColumns();
            }
            else throw new ArgumentException(lanbenia.pnds.service.Properties.Resources.PnDMonitoringModule_RemoveActualValuesGroup_Only_Properties_groups_could_be_handled_in_the_project_);
        }

        /// <summary>
        /// The column lists are computed on every read, so these four notices are what make bound
        /// views fetch them again. Changing a group's ColumnIndex raises a notice only on that
        /// group, not these.
        /// </summary>
        public void RefreshColumns()
        {
            OnPropertyChanged("ActualValuesGroup0");
            OnPropertyChanged("ActualValuesGroup1");
            OnPropertyChanged("ActualValuesGroup2");
            OnPropertyChanged("ActualValuesGroup3");
        }

        public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = false)
        {
            // A PnDMonitoringModule is created when no target is given. That lets PnDModule's
            // clone, which copies Name and the auto-import flag, fill a monitoring instance.
            var clone =
                (itemViewModel ??
                 new PnDMonitoringModule()) as PnDMonitoringModule;
            clone = base.Clone(clone, newID) as PnDMonitoringModule;

            return clone;
        }
    }
}
