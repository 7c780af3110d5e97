/*
 * Holds the module entries of one properties group and converts them to and from a
 * PropertiesGroupDataItem for persistence. Reading DataObject first fills that data item from the
 * current entries, sorting them by type into communication, complex and parameter lists; setting
 * it reads the lists back and creates a fresh entry of the matching type for each item. Entry
 * order is kept in PositionNo values: adding appends after the highest number, inserting shifts
 * later entries up, and moving renumbers the entries around the target. ModuleEntries and
 * DataEntries are rebuilt from GetAllItems on every read.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree;
using model.persistance;
using model.persistance.tree;
using moduleentries;
using service.modules.nanoj.legacy;
using comModuleEntryDataItem = model.persistance.tree.communication.CanSettingsModuleEntryDataItem;
using communication = model.persistance.tree.communication;
using complex = model.persistance.tree.complex;

[Serializable]
public class PnDPropertiesGroup : PnDProjectDataStructure, IPersistable
{
    /// <summary>
    /// Saved through the data item; a new group starts expanded.
    /// </summary>
    public bool IsExpanded { get; set; } = true;
    /// <summary>
    /// Backing data item that WriteDataItem refills and ReadDataItem reads; the DataObject setter
    /// replaces it.
    /// </summary>
    private PropertiesGroupDataItem _dataObject = new PropertiesGroupDataItem();

    public PnDPropertiesGroup()
    {
    }

    public PnDPropertiesGroup(string name)
    {
        Name = name;
    }

    public PnDPropertiesGroup(string name, List<ModuleEntry> moduleEntries)
    {
        Name = name;
        // Entries are attached with AddTreeNode in list order, without the PositionNo numbering
        // that AddModuleEntry applies.
        moduleEntries.ForEach(x => AddTreeNode(x));
    }

    public PnDPropertiesGroup(PnDPropertiesGroup initObject)
    {
        Name = initObject.Name;
        // Attaches the source's own module entry objects in PositionNo order; IsExpanded is not
        // copied and stays at its default of true.
        initObject.ModuleEntries.ToList().ForEach(x => AddTreeNode(x));
    }

    [XmlIgnore]
    public override DataItem DataObject
    {
        get
        {
            // The data item is refreshed from the current entries on every read, so callers always
            // get the latest state.
            WriteDataItem(_dataObject);
            return _dataObject;
        }
        set
        {
            // Any value that is not a PropertiesGroupDataItem makes this cast throw
            // InvalidCastException.
            _dataObject = (PropertiesGroupDataItem)value;
            ReadDataItem(_dataObject);
        }
    }

    public void WriteDataItem(DataItem item)
    {
        _dataObject.IsExpanded = IsExpanded;

        // The three lists are recreated on each write, so repeated writes do not duplicate
        // entries.
        _dataObject.CommunicationControls = new List<ModuleEntryDataItem>();
        _dataObject.ComplexControls = new List<ModuleEntryDataItem>();
        _dataObject.ParameterControls = new List<ModuleEntryDataItem>();

        // Each entry is sorted by type. Known communication and complex types go to their own
        // lists, with their data objects cast by as, so a data object of another type is stored as
        // null.
        foreach (var entry in Siblings)
        {
            // Store Communication
            if (entry is moduleentries.CanSettingsModuleEntry)
            {
                _dataObject.CommunicationControls.Add(
                    ((moduleentries.CanSettingsModuleEntry)entry).DataObject as
                    comModuleEntryDataItem);
            }
            else if (entry is moduleentries.EthernetSettingsControlEntry)
            {
                _dataObject.CommunicationControls.Add(
                    ((moduleentries.EthernetSettingsControlEntry)entry).DataObject as
                    communication.
                        EthernetSettingsControlEntryDataItem);
            }
            else if (entry is moduleentries.ModbusRtuSettingsModuleEntry)
            {
                _dataObject.CommunicationControls.Add(
                    ((moduleentries.ModbusRtuSettingsModuleEntry)entry).DataObject as
                    communication.
                        ModbusRtuSettingsModuleEntryDataItem);
            }
            else if (entry is moduleentries.PdoMappingModuleEntry)
            {
                _dataObject.CommunicationControls.Add(
                    ((moduleentries.PdoMappingModuleEntry)entry).DataObject as
                    communication.
                        PdoMappingModuleEntryDataItem);
            }
            // Store Complex
            else if (entry is moduleentries.AutosetupModuleEntry)
            {
                _dataObject.ComplexControls.Add(
                    ((moduleentries.AutosetupModuleEntry)entry).DataObject as
                    complex.AutosetupModuleEntryDataItem);
            }
            else if (entry is moduleentries.FirmwareUpdateModuleEntry)
            {
                _dataObject.ComplexControls.Add(
                    ((moduleentries.FirmwareUpdateModuleEntry)entry).DataObject as
                    complex.FirmwareUpdateModuleEntryDataItem);
            }
            else if (entry is moduleentries.JogModeModuleEntry)
            {
                _dataObject.ComplexControls.Add(
                    ((entry as moduleentries.JogModeModuleEntry).DataObject as
                    complex.JogModeModuleEntryDataItem));
            }
            else if (entry is moduleentries.MemoTextModuleEntry)
            {
                _dataObject.ComplexControls.Add(
                    ((moduleentries.MemoTextModuleEntry)entry).DataObject as
                    complex.MemoTextModuleEntryDataItem);
            }
            else if (entry is moduleentries.MovingTestModuleEntry)
            {
                _dataObject.ComplexControls.Add(
                    ((moduleentries.MovingTestModuleEntry)entry).DataObject as
                    complex.MovingTestModuleEntryDataItem);
            }
            else if (entry is moduleentries.NanoJComplexParameterModuleEntry)
            {
                _dataObject.ComplexControls.Add(
                    ((moduleentries.NanoJComplexParameterModuleEntry)entry).DataObject as
                    complex.NanoJComplexParameterDataItem);
            }
            else if (entry is moduleentries.ScriptingModuleEntry)
            {
                _dataObject.ComplexControls.Add(
                    (entry as moduleentries.ScriptingModuleEntry)!.DataObject as
                    complex.ScriptingDataItem);
            }
            else if (entry is moduleentries.TuningModuleEntry)
            {
                _dataObject.ComplexControls.Add(
                    (entry as moduleentries.TuningModuleEntry)!.DataObject as
                    complex.TuningModuleEntryDataItem);
            }
            // Store Parameter  
            else if (entry is ModuleEntry)
            {
                // An entry that matches none of the specific types but is a ModuleEntry is stored
                // as a plain parameter control.
                var parameter = (ModuleEntry)entry;
                _dataObject.ParameterControls.Add(parameter.DataObject as ModuleEntryDataItem);
            }
            else
            {
                // Anything that is not a ModuleEntry stops the whole write with an exception.
                throw new ArgumentException("Illegal format");
            }
        }

        // The group's own fields go into _dataObject first; the base class then writes its part
        // into the given item.
        base.WriteDataItem(item);
    }

    public void ReadDataItem(DataItem item)
    {
        // The base part is read before this group's lists, so the base values are in place before
        // any entries are added.
        base.ReadDataItem(item);

        IsExpanded = _dataObject.IsExpanded;

        // Entries are added as communication, then complex, then plain parameter entries, so their
        // original interleaving across the three lists is not restored.
        ReadParameterDataItem();
        ReadComplexDataItem();

        // Each plain parameter item becomes a generic ModuleEntry that takes the item as its data
        // object.
        foreach (var paramItem in _dataObject.ParameterControls)
        {
            var entry = new ModuleEntry()
            {
                DataObject = paramItem
            };
            AddNode(entry);
        }
    }

    private void ReadParameterDataItem()
    {
        // Only the four known communication data item types are rebuilt; any other item in this
        // list is skipped without error.
        foreach (var paramItem in _dataObject.CommunicationControls)
        {
            if (paramItem is communication.CanSettingsModuleEntryDataItem)
            {
                AddNode(new moduleentries.CanSettingsModuleEntry()
                {
                    DataObject = paramItem
                });
            }
            else if (paramItem is communication.EthernetSettingsControlEntryDataItem)
            {
                AddNode(new moduleentries.EthernetSettingsControlEntry()
                {
                    DataObject = paramItem
                });
            }
            else if (paramItem is communication.ModbusRtuSettingsModuleEntryDataItem)
            {
                AddNode(new moduleentries.ModbusRtuSettingsModuleEntry()
                {
                    DataObject = paramItem
                });
            }
            else if (paramItem is communication.PdoMappingModuleEntryDataItem)
            {
                AddNode(new moduleentries.PdoMappingModuleEntry()
                {
                    DataObject = paramItem
                });
            }
        }
    }

    private void ReadComplexDataItem()
    {
        // Unknown complex data item types are skipped without error, as with the communication
        // list.
        foreach (var paramItem in _dataObject.ComplexControls)
        {
            if (paramItem is complex.AutosetupModuleEntryDataItem)
            {
                AddNode(new moduleentries.AutosetupModuleEntry()
                {
                    DataObject = paramItem
                });
            }
            else if (paramItem is complex.FirmwareUpdateModuleEntryDataItem)
            {
                AddNode(new moduleentries.FirmwareUpdateModuleEntry()
                {
                    DataObject = paramItem
                });
            }
            else if (paramItem is complex.JogModeModuleEntryDataItem)
            {
                AddNode(new moduleentries.JogModeModuleEntry()
                {
                    DataObject = paramItem
                });
            }
            else if (paramItem is complex.MemoTextModuleEntryDataItem)
            {
                AddNode(new moduleentries.MemoTextModuleEntry()
                {
                    DataObject = paramItem
                });
            }
            else if (paramItem is complex.MovingTestModuleEntryDataItem)
            {
                AddNode(new moduleentries.MovingTestModuleEntry()
                {
                    DataObject = paramItem
                });
            }
            else if (paramItem is complex.LegacyNanoJModuleEntryDataItem legacy)
            {
                // Convert legacy NanoJ module entry to new NanoJComplexParameterDataItem
                var convertedData = RecoveryHelperNanoJLegacy.ParseLegacyNanoJData(legacy);
                AddNode(new moduleentries.NanoJComplexParameterModuleEntry(convertedData));
            }
            else if (paramItem is complex.NanoJComplexParameterDataItem)
            {
                // NanoJ entries take their data item through the constructor rather than the
                // DataObject setter, for both current and converted legacy data.
                AddNode(new moduleentries.NanoJComplexParameterModuleEntry(paramItem));
            }
            else if (paramItem is complex.ScriptingDataItem)
            {
                AddNode(new moduleentries.ScriptingModuleEntry()
                {
                    DataObject = paramItem
                });
            }
            else if (paramItem is complex.TuningModuleEntryDataItem)
            {
                AddNode(new moduleentries.TuningModuleEntry()
                {
                    DataObject = paramItem
                });
            }
        }
    }

    [XmlIgnore]
    public override ObservableCollection<ModuleEntry> ModuleEntries
    {
        get
        {
            var innerModuleEntries = new ObservableCollection<ModuleEntry>();
            // Sorting by PositionNo gives the order that index-based callers such as
            // InsertModuleEntry and MoveModuleEntry rely on; a new collection is built on every
            // read.
            foreach (var item in GetAllItems().OfType<ModuleEntry>()
                         .OrderBy<ModuleEntry, int>(me => me.PositionNo).ToList())
            {
                if (item is ModuleEntry)
                {
                    var moduleEntry = item;
                    innerModuleEntries.Add(moduleEntry as ModuleEntry);
                }
            }

            return innerModuleEntries;
        }
    }

    [XmlIgnore]
    public override ObservableCollection<dataentries.DataEntryBase> DataEntries
    {
        get
        {
            var resultCollection = new ObservableCollection<dataentries.DataEntryBase>();
            // Since GetAllItems appends data entries held by modules, the result also contains
            // entries nested under this group's modules.
            foreach (var item in GetAllItems())
            {
                if (item is dataentries.DataEntryBase)
                {
                    var dataEntry = item;
                    resultCollection.Add(dataEntry as dataentries.DataEntryBase);
                }
            }

            return resultCollection;
        }
    }

    public void AddModuleEntry(ModuleEntry moduleEntry)
    {
        // Appends after the highest PositionNo, not after the count: with positions 0, 1 and 4 the
        // new entry gets 5, and in an empty group it gets 0.
        moduleEntry.PositionNo = ModuleEntries.Count > 0 ? ModuleEntries[ModuleEntries.Count - 1].PositionNo + 1 : 0;
        AddTreeNode(moduleEntry);

        // Every data entry in the group is reassigned to the group's OwnerID and to the project
        // found through the parent chain. With a data entry present, the group needs a parent,
        // because GetPnDSystem returns null without one and the call then throws.
        foreach (var dataEntry in DataEntries)
        {
            dataEntry.OwnerID = OwnerID;
            dataEntry.Owner = this.GetPnDSystem().GetPnDProject();
        }
    }

    public void InsertModuleEntry(ModuleEntry moduleEntry, int position)
    {
        moduleEntry.PositionNo = position;
        var innerDataEntries = ModuleEntries;
        // Takes the position of the entry it displaces, or one past the last when appended;
        // position 0 on an empty group starts at 0.
        moduleEntry.PositionNo = position <
                                 innerDataEntries.Count
            ? innerDataEntries[position].PositionNo
            : position > 0 ? innerDataEntries[position - 1].PositionNo + 1 : 0;
        // With positions 0, 1 and 2, inserting at index 1 gives the new entry 1 and moves the old
        // entries at indices 1 and 2 to 2 and 3. A position above the count fails when index
        // position - 1 is read.
        for (var i = position; i < innerDataEntries.Count; i++)
        {
            innerDataEntries[i].PositionNo++;
        }

        // Only after the numbering is settled is the node inserted into the tree, at the same
        // index.
        InsertTreeNode(position, moduleEntry);
    }

    public void MoveModuleEntry(int oldPositon, int newPosition)
    {
        // Indices are checked against the highest PositionNo, which matches the valid index range
        // only when positions run 0 to n-1. An empty group throws here, and out-of-range indices
        // leave everything unchanged without error.
        if (oldPositon >= 0 &&
            oldPositon <= ModuleEntries[ModuleEntries.Count - 1].PositionNo && newPosition >= 0 &&
            newPosition <= ModuleEntries[ModuleEntries.Count - 1].PositionNo)
        {
            var moveEntry = ModuleEntries[oldPositon];
            var modulEntry = ModuleEntries[newPosition];
            var list = ModuleEntries.Where(me =>
                    (oldPositon > newPosition ? me.PositionNo >= modulEntry.PositionNo : me.PositionNo > modulEntry.PositionNo))
                .ToList();
            // Example with A0, B1, C2 and D3. Moving index 3 to 1 raises B, C and D to 2, 3 and 4,
            // then sets D to 2 - 1 = 1, giving A, D, B, C. Moving index 0 to 2 raises only D to 4
            // and sets A to 2 + 1 = 3, giving B, C, A, D. Only PositionNo values change, never the
            // tree order.
            list.ForEach(me => me.PositionNo++);
            // When moving up the moved entry takes the slot just below the target's new
            // position, otherwise it goes after the target.
            moveEntry.PositionNo = oldPositon > newPosition ? modulEntry.PositionNo - 1 : modulEntry.PositionNo + 1;
        }
    }

    public PnDSystem GetPnDSystem()
    {
        if (Parent == null)
        {
            return null;
        }

        // Expects the parent to be a PnDModule; a parent of any other type makes the as cast yield
        // null, and the call then throws.
        return (Parent as PnDModule).GetPnDSystem();
    }

    public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = false)
    {
        // A supplied target must be a PnDPropertiesGroup or the cast throws; without one, a new
        // group is created and the base class copies state into it.
        var pnDPropertiesGroup = (PnDPropertiesGroup)itemViewModel ?? new PnDPropertiesGroup();
        pnDPropertiesGroup = (PnDPropertiesGroup)base.Clone(pnDPropertiesGroup, newID);

        return pnDPropertiesGroup;
    }
}
