/*
 * Module entry for Modbus RTU settings: device ID, baud rate and parity live in a
 * ModbusRtuSettingsModuleEntryDataItem and are mirrored into three data entries at fixed positions
 * 0, 1 and 2. Each property setter raises PropertyChanged. The handler subscribed in the
 * constructor then copies the new value into the matching entry, but only while exactly three
 * entries exist. CreateDefaultDataEntries builds those entries in that order, Init copies the
 * device ID back from entry 0, and cloning starts from defaults and then assigns the properties.
 * Baudrates and Parities are static key-label lists built once from the enums for selection.
 */
using lanbenia.pnds.service.Properties;

namespace lanbenia.pnds.service.tree.moduleentries;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using services.nanolib.service.impl;
using services.nanolib.enums;
using techbase.interfaces;
using model.persistance;
using model.persistance.tree.communication;
using dataentries;

/// <summary>
/// Konkrete Modul-UC für die Modbus-RTU-Einstellungen
/// </summary>
[Serializable]
public class ModbusRtuSettingsModuleEntry : ComplexModuleEntry, IInitiiable, IPersistable
{
  private ModbusRtuSettingsModuleEntryDataItem _dataObject = new ModbusRtuSettingsModuleEntryDataItem();

  /// <summary>
  /// Konstruktor
  /// </summary>
  public ModbusRtuSettingsModuleEntry()
  {
    Type = model.enums.ModuleEntryType.ModbusRtuSettings;

    // Removing before adding keeps the handler from being attached twice.
    PropertyChanged -= OnPropertyChanged;
    PropertyChanged += OnPropertyChanged;
  }

  /// <summary>
  /// Dispose
  /// </summary>
  /// <param name="disposing"></param>
  /// <returns></returns>
  public override bool Dispose(bool disposing)
  {
    if (Disposed)
    {
      // A second Dispose does nothing and returns false.
      return false;
    }

    if (disposing)
    {
      _dataObject = null;
    }

    return base.Dispose(disposing);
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
      // From here on, DeviceID, ModbusRtuBaudrate and Parity read and write the assigned item; the
      // cast throws for any other DataItem type.
      _dataObject = (ModbusRtuSettingsModuleEntryDataItem)value;
      ReadDataItem(_dataObject);
    }
  }

  /// <summary>
  /// WriteDataItem
  /// </summary>
  /// <param name="item"></param>
  public void WriteDataItem(DataItem item)
  {
    base.WriteDataItem(item);
  }

  /// <summary>
  /// ReadDataItem
  /// </summary>
  /// <param name="item"></param>
  public void ReadDataItem(DataItem item)
  {
    base.ReadDataItem(item);
  }

  public static IEnumerable<KeyValuePair<object, string>> Baudrates
  {
    get
    {
      // Built on first read and cached in a static field, so all instances share one list.
      if (baudrates == null)
      {
        baudrates = [];
        foreach(ModbusRtuBaudrate baudrateEnumEntry in Enum.GetValues(typeof(ModbusRtuBaudrate)))
        {
          // The key is the enum value and the label is its underlying number as text, not the
          // member name.
          var value = Convert.ToUInt32(baudrateEnumEntry);
          baudrates.Add(new KeyValuePair<object, string>(baudrateEnumEntry, value.ToString()));
        }
      }
      return ModbusRtuSettingsModuleEntry.baudrates;
    }
  }
  public static IEnumerable<KeyValuePair<object, string>> Parities
  {
    get
    {
      if (parities == null)
      {
        parities = [];
        foreach(ModbusRtuParity parityEnumEntry in Enum.GetValues(typeof(ModbusRtuParity)))
        {
          // Parity labels are the enum member names.
          string value = parityEnumEntry.ToString();
          parities.Add(new KeyValuePair<object, string>(parityEnumEntry, value));
        }
      }
      return ModbusRtuSettingsModuleEntry.parities;
    }
  }



  /// <summary>
  /// DeviceID property.
  /// </summary>
  [XmlIgnore]
  public uint DeviceID
  {
    get
    {
      return this._dataObject.DeviceId;
    }
    set
    {
      // Unlike the baud rate and parity setters, this raises PropertyChanged even when the value
      // is unchanged.
      this._dataObject.DeviceId = value;
      this.OnPropertyChanged(nameof(DeviceID));
    }
  }

  /// <summary>
  /// ModbusRtuBaudrate property.
  /// </summary>
  [XmlElement]
  public services.nanolib.enums.ModbusRtuBaudrate ModbusRtuBaudrate
  {
    get
    {
      return this._dataObject.ModbusRtuBaudrate;
    }
    set
    {
      if (this._dataObject.ModbusRtuBaudrate != value)
      {
        this._dataObject.ModbusRtuBaudrate = value;
        this.OnPropertyChanged(nameof(ModbusRtuBaudrate));
      }
    }
  }

  /// <summary>
  /// ModbusRtuParity property.
  /// </summary>
  [XmlElement]
  public services.nanolib.enums.ModbusRtuParity Parity
  {
    get
    {
      return this._dataObject.Parity;
    }
    set
    {
      if (this._dataObject.Parity != value)
      {
        this._dataObject.Parity = value;
        this.OnPropertyChanged(nameof(Parity));
      }
    }
  }

  /// <summary>
  /// Init, references to the concrete identical DataEntries.
  /// (!!!This function contains a hard coded index expectation, that the DataEntries are identical with the order in CreateDefaultDataEntries.)
  /// </summary>
  public void Init()
  {
    // Only the device ID is restored from the entries; baud rate and parity stay as held in the
    // data object. Setting DeviceID also raises PropertyChanged, which writes the same value back
    // to entry 0.
    if (this.DataEntries.Count == 3)
    {
      this.DeviceID = (this.DataEntries[0] as DataEntry<uint>).Value;
    }
  }

  /// <summary>
  /// OnPropertyChanged
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    // Set with the other dataentries updated DataItem and Binded Settings
    // This is complicated, but this60DataEntry can't hard referenced, because of (de)serialisation.
    if (this.DataEntries.Count == 3)
    {
      // Entry 0 is DataEntry<uint>, while entries 1 and 2 are DataEntry<int>, so the enum values
      // are cast to int.
      switch (e.PropertyName)
      {
        case nameof(DeviceID):
          {
            (this.DataEntries[0] as DataEntry<uint>).Value = this.DeviceID;
          }
          break;
        case nameof(ModbusRtuBaudrate):
          {
            (this.DataEntries[1] as DataEntry<int>).Value = (int)this.ModbusRtuBaudrate;
          }
          break;
        case nameof(Parity):
          {
            (this.DataEntries[2] as DataEntry<int>).Value = (int)this.Parity;
          } 
          break;
      }
    }
  }

  /// <summary>
  /// CreateDefaultDataEntries
  /// </summary>
  public override void CreateDefaultDataEntries()
  {
    // A new list discards previous entries, so the three below take positions 0 to 2.
    this.DataEntries = new List<DataEntryBase>();

    this.AddDataEntry(
      new DataEntry<uint>
      {
        Name = Resources.CanSettingsModuleEntry_CreateDefaultDataEntries_Device_ID,
        Value = 127,
        Unit = model.enums.Unit.NoUnit
      },
      null);

    this.AddDataEntry(
      new DataEntry<int>
      {
        Name = "Baudrate",
        Value = (int)BusAdapterModbusRtu.defaultBaudrate,
        Unit = model.enums.Unit.NoUnit
      },
      null);

    this.AddDataEntry(
      new DataEntry<int>
      {
        Name = "Parity",
        Value = (int)BusAdapterModbusRtu.defaultParity,
        Unit = model.enums.Unit.NoUnit
      },
      null);

    // Writes 127 into the data object; the handler then writes it to entry 0, which already holds
    // it.
    this.DeviceID = 127;
  }

  /// <summary>
  /// CloneComplexUC
  /// </summary>
  /// <param name="complexModuleEntry"></param>
  /// <returns></returns>
  public override ComplexModuleEntry CloneComplexUC(ComplexModuleEntry complexModuleEntry = null)
  {
    var dataObject = new ModbusRtuSettingsModuleEntry();
    // Defaults come first so that three entries exist and the handler mirrors the copied values;
    // with a null or foreign argument, the defaults are returned.
    dataObject.CreateDefaultDataEntries();
    if (complexModuleEntry is ModbusRtuSettingsModuleEntry newComplexModuleEntry)
    {
      dataObject.DeviceID = newComplexModuleEntry.DeviceID;
      dataObject.ModbusRtuBaudrate = newComplexModuleEntry.ModbusRtuBaudrate;
      dataObject.Parity = newComplexModuleEntry.Parity;
    }

    return dataObject;
  }


  /// <summary>
  /// Backend data container
  /// </summary>
  private static List<KeyValuePair<object, string>> baudrates = null;
  /// <summary>
  /// Null until the first read of Parities.
  /// </summary>
  private static List<KeyValuePair<object, string>> parities = null;
}
