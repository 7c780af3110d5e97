/*
 * Holds an ordered list of key/value pairs that describe a device and keeps it in step with a
 * DeviceDescriptorDataItem for persistence. Reading DataObject first writes the current pairs into
 * the held data item, and assigning it loads the pairs back. Add and the string indexer update an
 * existing key in place instead of appending a second pair, and Add also calls Repair to drop
 * later duplicates of that key. Add, both indexers and the Properties setter raise PropertyChanged
 * for Properties. DeviceDescriptorBusIdKeys maps each bus type to the key that stores its primary
 * or secondary identification value.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.services.nanolib.service.iface;
using lanbenia.techbase.interfaces;
using lanbenia.techbase.general;

#endregion

namespace lanbenia.pnds.service.tree;

[Serializable]
public class DeviceDescriptor : IRepairable, System.ComponentModel.INotifyPropertyChanged, IPersistable
{
    // ReSharper disable once InconsistentNaming
    private List<PnDKeyValuePair> properties;
    // ReSharper disable once FieldCanBeMadeReadOnly.Local
    private DeviceDescriptorDataItem _dataObject = new();

    #region structors

    public DeviceDescriptor()
    {
        properties = [];
    }

    public DeviceDescriptor(DeviceDescriptor source)
    {
        // Each pair is copied as a new PnDKeyValuePair with only Key and Value, and goes through
        // Add. Duplicate source keys therefore collapse: K=1 followed by K=2 leaves one pair, K=2.
        properties = [];
        source.Properties.ForEach(p => Add(new PnDKeyValuePair() { Key = p.Key, Value = p.Value }));
    }

    #endregion

    [XmlIgnore]
    public DataItem DataObject
    {
        get
        {
            // The held data item is refreshed from the current pairs on each read.
            WriteDataItem(_dataObject);
            return _dataObject;
        }
        set
        {
            // This is a direct cast, so a DataItem of another type throws InvalidCastException.
            // The assigned item is then read back into Properties.
            _dataObject = (DeviceDescriptorDataItem)value;
            ReadDataItem(_dataObject);
        }
    }

    public void WriteDataItem(DataItem item)
    {
        // The item argument is not used; the pairs are written into _dataObject.
        _dataObject.Properties = Properties.Select(s => s.DataObject).Cast<KeyValuePairDataItem>().ToList();
    }

    public void ReadDataItem(DataItem item)
    {
        // Reads from _dataObject rather than the argument; a null data object leaves an empty
        // list.
        if (_dataObject != null)
        {
            // The empty list is assigned before it is filled, so the single change notification
            // fires while it is still empty.
            Properties = [];
            foreach (var p in _dataObject.Properties)
            {
                Properties.Add(KeyValuePairConverter.FromDataItem(p));
            }
        }
        else
        {
            Properties = [];
        }
    }

    #region properties

    [XmlArray]
    public List<PnDKeyValuePair> Properties
    {
        get => properties;
        set
        {
            properties = value;
            OnPropertyChanged(nameof(Properties));
        }
    }

    [XmlIgnore]
    public PnDKeyValuePair this[int index]
    {
        get => Properties[index];
        set
        {
            Properties[index] = value;
            OnPropertyChanged(nameof(Properties));
        }
    }

    [XmlIgnore]
    public string this[string key]
    {
        get
        {
            var desc = Properties.Find(p => p.Key == key);
            // Returns the value of the first pair with a matching key, or null when no pair
            // matches.
            return desc?.Value;
        }
        set
        {
            // Updates the first pair with this key or appends a new one. Unlike Add, it does not
            // remove later duplicates.
            var desc = Properties.Find(p => p.Key == key);
            if (desc == null)
            {
                Properties.Add(new PnDKeyValuePair { Key = key, Value = value });
            }
            else
            {
                desc.Value = value;
            }
            OnPropertyChanged(nameof(Properties));
        }
    }

    #endregion

    #region public methods

    public void Add(PnDKeyValuePair descriptor)
    {
        var index = Properties.Find(p => p.Key == descriptor.Key);
        if (index == null)
        {
            Properties.Add(descriptor);
        }
        else
        {
            // ReSharper disable once RedundantAssignment
            index.Value = descriptor.Value;
            // On a match, the existing pair keeps its position and takes the new value, and the
            // passed descriptor object is not stored. Repair then deletes any later pairs with the
            // same key.
            Repair(index);
        }
        OnPropertyChanged(nameof(Properties));
    }

    public int IndexOf(string key)
    {
        // Returns -1 when no pair has the key.
        return Properties.FindIndex(dd => dd.Key == key);
    }

    #endregion

    #region INotifyPropertyChanged

    /// <summary>
    /// The event's backing field is excluded from binary serialization, so subscribers are not
    /// serialized with the descriptor.
    /// </summary>
    [field: NonSerialized]
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region IRepair

    public void Repair(object param)
    {
        // Scans from just after the given pair and removes every pair with the same key; i-- keeps
        // the loop on the element that shifts into the freed slot. Example: keys [A, B, A, A] with
        // the first A passed leave [A, B]. If the pair is not in the list, IndexOf returns -1 and
        // the scan starts at 0.
        for (var i = Properties.IndexOf((PnDKeyValuePair)param) + 1; i < Properties.Count; i++)
        {
            if (Properties[i].Key == ((PnDKeyValuePair)param).Key)
            {
                Properties.RemoveAt(i);
                i--;
            }
        }
    }

    #endregion

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new(propertyName));
    }
}

/// <summary>
/// Well-known keys used in DeviceDescriptor to store bus-specific identification data.
/// </summary>
public static class DeviceDescriptorBusIdKeys
{
    /// <summary>
    /// The DeviceDescriptor key used to store communication-relevant identification data.
    /// </summary>
    public static string GetKey(BusType busType)
    {
        // Every IP-based bus (Modbus TCP, PROFINET, RESTful) uses the IpAddress key; any other bus gets the
        // "INVALID" key rather than an exception.
        return busType switch
        {
            BusType.CAN_BUS => CanOpenNodeId,
            BusType.MODBUS_RTU => ModbusRtuAddress,
            BusType.USB => UsbHubPort,
            BusType.MODBUS_TCP => IpAddress,
            BusType.PROFINET => IpAddress,
            BusType.RESTFUL => IpAddress,
            BusType.ETHERCAT => EtherCATSlave,
            _ => DeviceDescriptorBusIdKeys_GetKey_INVALID
        };
    }

    /// <summary>
    /// Shared fallback key for bus types that have no identification key; Secondary returns it as
    /// well.
    /// </summary>
    private static readonly string DeviceDescriptorBusIdKeys_GetKey_INVALID = "INVALID";

    public const string CanOpenNodeId = "NodeID";
    public const string ModbusRtuAddress = "ModbusRtuAddress";
    public const string UsbHubPort = "UsbHubPort";
    public const string EtherCATSlave = "Slave";

    /// <summary>
    /// The key to store the machine's IP address
    /// </summary>
    public const string IpAddress = "IpAddress";

    /// <summary>
    /// Helper class to collect further secondary parameters.
    /// </summary>
    public static class Secondary
    {
        public const string MacAddress = "MacAddress";
        /// <summary>
        /// Only Modbus TCP, PROFINET and RESTful have a secondary MAC address key. Every other bus
        /// gets the same INVALID key as the primary lookup.
        /// </summary>
        public static string GetKey(BusType busType)
        {
            return busType switch
            {
                BusType.MODBUS_TCP => MacAddress,
                BusType.PROFINET => MacAddress,
                BusType.RESTFUL => MacAddress,
                _ => DeviceDescriptorBusIdKeys.DeviceDescriptorBusIdKeys_GetKey_INVALID
            };
        }
    }
}
