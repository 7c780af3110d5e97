/*
 * Holds a configurable motion test as a tree module entry: a cycle count, a loop type, a mode type
 * and three typed lists of moves for velocity, positioning and torque mode. Every move also goes
 * through AddDataEntry, so the base DataEntries list mirrors the typed lists. The DataObject
 * property is the round trip to persistence: reading it copies the current state into a cached
 * data item through WriteDataItem, and assigning it restores state through ReadDataItem. An
 * emergency stop is forwarded to an optional callback.
 */
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.complex;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using System;
using lanbenia.pnds.service.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using lanbenia.pnds.model.enums;

namespace lanbenia.pnds.service.tree.moduleentries;

[Serializable]
public class MovingTestModuleEntry : ComplexModuleEntry, IEmergencyStoppable
{
    #region Public Constructors

    public MovingTestModuleEntry()
    {
        // ClassVersion 2 is recorded together with the entry type so that stored data can be
        // matched to this layout.
        Type = ModuleEntryType.MovingTest;
        ClassVersion = 2;
    }

    #endregion Public Constructors

    #region Public Methods

    /// <summary>
    /// Cached persistence item that DataObject refills on each read and replaces on each write; it
    /// is set to null once the entry is disposed.
    /// </summary>
    private MovingTestModuleEntryDataItem _dataObject = new MovingTestModuleEntryDataItem();
    
    public override bool Dispose(bool disposing)
    {
        // A second Dispose call returns false and leaves the base untouched.
        if (Disposed)
            return false;

        if (disposing)
            _dataObject = null;
        return base.Dispose(disposing);
    }

    [XmlIgnore]
    public override DataItem DataObject
    {
        get
        {
            // Refreshing the cached item before returning it means callers always see the current
            // settings and moves, not a stale snapshot.
            WriteDataItem(_dataObject);
            return _dataObject;
        }
        set
        {
            // The cast throws InvalidCastException for any other DataItem type, so only items
            // produced by this class can be assigned.
            _dataObject = (MovingTestModuleEntryDataItem)value;
            ReadDataItem(_dataObject);
        }
    }

    /// <summary>
    /// Declared with new rather than override, so a call through a base-typed reference runs the
    /// base method; DataObject calls it from inside this class, so this version runs there.
    /// </summary>
    public new void WriteDataItem(DataItem item)
    {
        ((MovingTestModuleEntryDataItem)item).NumOfCycles = NumOfCycles;
        ((MovingTestModuleEntryDataItem)item).LoopType = LoopType;
        ((MovingTestModuleEntryDataItem)item).ModeType = ModeType;
        ((MovingTestModuleEntryDataItem)item).PositioningModeDataEntries = PositioningModeDataEntries.Select((p) => p.ToDataItem() as MovingTestPositioningModeDataItem).ToList();
        ((MovingTestModuleEntryDataItem)item).VelocityModeDataEntries = VelocityModeDataEntries.Select((p) => p.ToDataItem() as MovingTestVelocityModeDataItem).ToList();
        ((MovingTestModuleEntryDataItem)item).TorqueModeDataEntries = TorqueModeDataEntries.Select((p) => p.ToDataItem() as MovingTestTorqueModeDataItem).ToList();
        // The base part is written after the moving-test fields, so base.WriteDataItem receives
        // the item with these fields already set.
        base.WriteDataItem(item);
    }

    /// <summary>
    /// Reads a dataitem and sets the member variables of this object.
    /// </summary>
    /// <param name="item">The item.</param>
    public new void ReadDataItem(DataItem item)
    {
        NumOfCycles = ((MovingTestModuleEntryDataItem)item).NumOfCycles;
        LoopType = ((MovingTestModuleEntryDataItem)item).LoopType;
        ModeType = ((MovingTestModuleEntryDataItem)item).ModeType;
        // Each stored move is turned back into a live entry by DataEntryConverter.FromDataItem,
        // and the runtime type of the result decides which typed list AddDataEntry puts it in.
        List<DataEntryBase> positionlist = ((MovingTestModuleEntryDataItem)item).PositioningModeDataEntries.Select(DataEntryConverter.FromDataItem).ToList();
        List<DataEntryBase> velocitylist = ((MovingTestModuleEntryDataItem)item).VelocityModeDataEntries.Select(DataEntryConverter.FromDataItem).ToList();
        List<DataEntryBase> torquelist = ((MovingTestModuleEntryDataItem)item).TorqueModeDataEntries.Select(DataEntryConverter.FromDataItem).ToList();
        // Moves are appended to whatever the lists already hold, in the order positioning,
        // velocity, torque.
        foreach (DataEntryBase d in positionlist)
            AddDataEntry(d, null);
        foreach (DataEntryBase d in velocitylist)
            AddDataEntry(d, null);
        foreach (DataEntryBase d in torquelist)
            AddDataEntry(d, null);
        // The base is restored last, after the moves have been added.
        base.ReadDataItem(item);
    }

    [XmlIgnore]
    public EmergencyStopActivated OnEmergencyStopActivated { get; set; }

    [XmlElement]
    public int NumOfCycles { get; set; }

    [XmlElement]
    public MovingTestLoopType LoopType { get; set; }

    [XmlElement]
    public MovingTestType ModeType { get; set; }

    [XmlIgnore]
    public List<MovingTestVelocityModeDataEntry> VelocityModeDataEntries { get; set; } = new List<MovingTestVelocityModeDataEntry>();

    [XmlIgnore]
    public List<MovingTestPositioningModeDataEntry> PositioningModeDataEntries { get; set; } = new List<MovingTestPositioningModeDataEntry>();

    [XmlIgnore]
    public List<MovingTestTorqueModeDataEntry> TorqueModeDataEntries { get; set; } = new List<MovingTestTorqueModeDataEntry>();

    /// <summary>
    /// Entries of the three move types go into their typed list; every entry, of any type, is also
    /// passed to the base with a null dictionary.
    /// </summary>
    public override void AddDataEntry(DataEntryBase entry, od.ObjectDictionary DeviceDictionary = null)
    {
        if (entry is MovingTestPositioningModeDataEntry positioningModeDataEntry)
            PositioningModeDataEntries.Add(positioningModeDataEntry);
        else if (entry is MovingTestVelocityModeDataEntry velocityModeDataEntry)
            VelocityModeDataEntries.Add(velocityModeDataEntry);
        else if (entry is MovingTestTorqueModeDataEntry torqueModeDataEntry)
            TorqueModeDataEntries.Add(torqueModeDataEntry);
        base.AddDataEntry(entry, null);
    }

    public void EmergencyStopActivated()
    {
        // Does nothing when no callback is set.
        OnEmergencyStopActivated?.Invoke();
    }

    public override void CreateDefaultDataEntries()
    {
        // All four lists are replaced before adding, so calling this again yields exactly six
        // moves and no duplicates.
        VelocityModeDataEntries = [];
        PositioningModeDataEntries = [];
        TorqueModeDataEntries = [];
        DataEntries = [];

        AddDataEntry(new MovingTestVelocityModeDataEntry { Name = Resources.MovingTestModuleEntry_CreateDefaultDataEntries_Move_1, IsChecked = true, Velocity = 50, Acceleration = 200, Deceleration = 200, Pause = 1000 });
        AddDataEntry(new MovingTestVelocityModeDataEntry { Name = Resources.MovingTestModuleEntry_CreateDefaultDataEntries_Move_2, IsChecked = true, Velocity = 50, Acceleration = 200, Deceleration = 500, Pause = 1000 });
        AddDataEntry(new MovingTestPositioningModeDataEntry { Name = Resources.MovingTestModuleEntry_CreateDefaultDataEntries_Move_1, IsChecked = true, Position = 500, Velocity = 50, Acceleration = 200, Deceleration = 200, Pause = 1000 });
        AddDataEntry(new MovingTestPositioningModeDataEntry { Name = Resources.MovingTestModuleEntry_CreateDefaultDataEntries_Move_2, IsChecked = true, Position = 1500, Velocity = 50, Acceleration = 200, Deceleration = 500, Pause = 1000 });
        // Only the name is set on this torque move; its other values stay at their defaults,
        // unlike the second torque move.
        AddDataEntry(new MovingTestTorqueModeDataEntry { Name = Resources.MovingTestModuleEntry_CreateDefaultDataEntries_Move_1 });
        AddDataEntry(new MovingTestTorqueModeDataEntry { Name = Resources.MovingTestModuleEntry_CreateDefaultDataEntries_Move_2, IsChecked = true, TargetTorque = 500, MaxTorque = 1000, TorqueSlope = 200, Pause = 1000 });
    }

    public override ComplexModuleEntry CloneComplexUC(ComplexModuleEntry complexModuleEntry = null)
    {
        MovingTestModuleEntry ret = new MovingTestModuleEntry();
        // Starting from the defaults means a null source, or one of another type, yields a fresh
        // entry with the six default moves.
        ret.CreateDefaultDataEntries();
        if (complexModuleEntry is MovingTestModuleEntry uc)
        {
            ret.ModeType = uc.ModeType;
            ret.LoopType = uc.LoopType;
            ret.NumOfCycles = uc.NumOfCycles;

            // Each move is rebuilt field by field, so the clone shares no move objects with the
            // source. These are added through AddDataEntry, so DataEntries holds the same moves
            // as the typed lists.
            ret.VelocityModeDataEntries = [];
            // DataEntries is emptied once here, before any move is added, so the later typed-list
            // resets need not clear it again.
            ret.DataEntries = [];
            foreach (MovingTestVelocityModeDataEntry item in uc.VelocityModeDataEntries)
                ret.AddDataEntry(new MovingTestVelocityModeDataEntry
                {
                    Name = item.Name,
                    IsChecked = item.IsChecked,
                    Velocity = item.Velocity,
                    Acceleration = item.Acceleration,
                    Deceleration = item.Deceleration,
                    Pause = item.Pause
                });

            // The positioning defaults had already left DataEntries when it was emptied above, so
            // clearing only the typed list keeps both in step.
            ret.PositioningModeDataEntries = [];
            foreach (MovingTestPositioningModeDataEntry item in uc.PositioningModeDataEntries)
                ret.AddDataEntry(new MovingTestPositioningModeDataEntry
                {
                    Name = item.Name,
                    IsChecked = item.IsChecked,
                    Position = item.Position,
                    Velocity = item.Velocity,
                    Acceleration = item.Acceleration,
                    Deceleration = item.Deceleration,
                    Pause = item.Pause
                });

            // Torque moves carry torque values and a pause but no velocity or ramp values, so only
            // those fields are copied.
            ret.TorqueModeDataEntries = [];
            foreach (MovingTestTorqueModeDataEntry item in uc.TorqueModeDataEntries)
                ret.AddDataEntry(new MovingTestTorqueModeDataEntry
                {
                    Name = item.Name,
                    IsChecked = item.IsChecked,
                    TargetTorque = item.TargetTorque,
                    MaxTorque = item.MaxTorque,
                    TorqueSlope = item.TorqueSlope,
                    Pause = item.Pause
                });
        }
        // For a moving-test source, the clone holds that source's settings and its moves;
        // otherwise it holds the defaults from CreateDefaultDataEntries.
        return ret;
    }

    #endregion Public Methods
}
