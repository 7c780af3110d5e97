/*
 * Jog-mode module entry holding a fast and a slow target velocity as two unsigned data entries,
 * plus five plain settings. Reading DataObject copies all of these into the cached
 * JogModeModuleEntryDataItem, and assigning it copies them back, so the item is the persisted
 * form. The DataEntries override keeps only DataEntry<uint> items and accepts exactly zero or two
 * of them, falling back to the defaults otherwise. The velocity properties then use positions 0
 * and 1.
 */
namespace lanbenia.pnds.service.tree.moduleentries;

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using model.persistance;
using model.persistance.tree.complex;
using dataentries;

/// <summary>
/// Konkrete Modul-UC für den Jog-Modus
/// </summary>
[Serializable]
public class JogModeModuleEntry : ComplexModuleEntry, IPersistable
{
  private JogModeModuleEntryDataItem _dataObject = new JogModeModuleEntryDataItem();

  /// <summary>
  /// Konstruktor
  /// </summary>
  public JogModeModuleEntry()
  {
    Type = model.enums.ModuleEntryType.Jogmode;
  }

  /// <summary>
  /// DataObject
  /// </summary>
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
      // The cast throws for any other DataItem type; otherwise the item's values are copied into
      // the properties.
      _dataObject = (JogModeModuleEntryDataItem)value;
      ReadDataItem(_dataObject);
    }
  }

  /// <summary>
  /// WriteDataItem
  /// </summary>
  /// <param name="item"></param>
  public void WriteDataItem(DataItem item)
  {
    (item as JogModeModuleEntryDataItem).TargetVelocity = TargetVelocity.ToDataItem() as model.persistance.tree.data.DataEntryItem<uint>;
    (item as JogModeModuleEntryDataItem).TargetVelocitySlow = TargetVelocitySlow.ToDataItem() as model.persistance.tree.data.DataEntryItem<uint>;
    // Scalar settings are copied only for a jog item, and the base class writes the shared part
    // last.
    if (item is JogModeModuleEntryDataItem jogItem)
    {
      jogItem.AdditionalSettingsExpanded = AdditionalSettingsExpanded;
      jogItem.Acceleration = Acceleration;
      jogItem.Deceleration = Deceleration;
      jogItem.StartMode = StartMode;
      jogItem.StopMode = StopMode;
    }
    base.WriteDataItem(item);
  }

  /// <summary>
  /// ReadDataItem
  /// </summary>
  /// <param name="item"></param>
  public void ReadDataItem(DataItem item)
  {
    // The velocity setters store nothing while the list is shorter than needed, so those values
    // are dropped in that case.
    TargetVelocity = DataEntryConverter.FromDataItem((item as JogModeModuleEntryDataItem).TargetVelocity) as dataentries.DataEntry<uint>;
    TargetVelocitySlow = DataEntryConverter.FromDataItem((item as JogModeModuleEntryDataItem).TargetVelocitySlow) as dataentries.DataEntry<uint>;
    if (item is JogModeModuleEntryDataItem jogItem)
    {
      AdditionalSettingsExpanded = jogItem.AdditionalSettingsExpanded;
      Acceleration = jogItem.Acceleration;
      Deceleration = jogItem.Deceleration;
      StartMode = jogItem.StartMode;
      StopMode = jogItem.StopMode;
    }
    base.ReadDataItem(item);
  }

  /// <summary>
  /// DataEntries
  /// </summary>
  public override List<dataentries.DataEntryBase> DataEntries
  {
    get
    {
      // Filtering changes the base list on every read, dropping any non-uint entry added through
      // the base.
      base.DataEntries?.RemoveAll(dataEntry => dataEntry is not dataentries.DataEntry<uint>);
      return base.DataEntries;
    }
    set
    {
      value?.RemoveAll(dataEntry => dataEntry is not dataentries.DataEntry<uint>);
      // A null list fails both checks, so null or any count other than 0 and 2 resets to the two
      // defaults; for example, a list of three uint entries becomes 100 and 50.
      if (value?.Count == 0 || value?.Count == 2)
      {
        base.DataEntries = value;
      }
      else
      {
        this.CreateDefaultDataEntries();
      }
    }
  }

  /// <summary>
  /// TargetVelocity
  /// </summary>
  public dataentries.DataEntry<uint> TargetVelocity
  {
    get => DataEntries.Count > 0 ? DataEntries[0] as dataentries.DataEntry<uint> : null;
    set
    {
      if (DataEntries.Count > 0)
      {
        DataEntries[0] = value;
      }
    }
  }

  /// <summary>
  /// TargetVelocitySlow
  /// </summary>
  public dataentries.DataEntry<uint> TargetVelocitySlow
  {
    get => DataEntries.Count > 1 ? DataEntries[1] as dataentries.DataEntry<uint> : null;
    set
    {
      if (DataEntries.Count > 1)
      {
        DataEntries[1] = value;
      }
    }
  }

  ///// <summary>
  ///// AdditionalSettingsExanded
  ///// </summary>
  public bool AdditionalSettingsExpanded { get; set; }

  ///// <summary>
  ///// Acceleration
  ///// </summary>
  public uint Acceleration { get; set; }

  public uint Deceleration { get; set; }

  public model.enums.JogStartMode StartMode { get; set; }

  public model.enums.JogStopMode StopMode { get; set; }

  /// <summary>
  /// CreateDefaultDataEntries
  /// </summary>
  public override void CreateDefaultDataEntries()
  {
    // Remove all DataEntries
    ClearDataEntries();

    // First entry, at index 0, is TargetVelocity at 100 Qc; the index-based properties rely on
    // this order.
    AddDataEntry(
      new dataentries.DataEntry<uint>
      {
        Name = lanbenia.pnds.service.Properties.Resources.JogModeModuleEntry_CreateDefaultDataEntries_Velocity_Default_Data_Entry,
        Value = 100,
        Unit = model.enums.Unit.Qc
      },
      null);

    // Index 1 is TargetVelocitySlow at 50 Qc; it reuses the first entry's name resource.
    AddDataEntry(
      new dataentries.DataEntry<uint>
      {
        Name = lanbenia.pnds.service.Properties.Resources.JogModeModuleEntry_CreateDefaultDataEntries_Velocity_Default_Data_Entry,
        Value = 50,
        Unit = model.enums.Unit.Qc
      },
      null);
  }

  /// <summary>
  /// Clone
  /// </summary>
  /// <returns></returns>
  public override ComplexModuleEntry CloneComplexUC(ComplexModuleEntry complexModuleEntry = null)
  {
    var dataItem = new JogModeModuleEntry();
    // Starts from the defaults, which are returned unchanged when the argument is null or not a
    // jog entry.
    dataItem.CreateDefaultDataEntries();

    if (complexModuleEntry is JogModeModuleEntry newComplexModuleEntry)
    {
      // An empty list passes the setter's count check, so this clears the entries instead of
      // restoring the defaults; the source clones are then appended in order.
      dataItem.DataEntries = [];
      for (var i = 0; i < newComplexModuleEntry.DataEntries.Count; ++i)
      {
        dataItem.AddDataEntry((dataentries.DataEntryBase)newComplexModuleEntry.DataEntries[i].Clone(null, true), null);
      }
    }

    return dataItem;
  }
}
