/*
 * Holds Ethernet settings (static IP flag, address, subnet mask, gateway) as a tree data entry
 * that can be cloned and persisted but has no single numeric value. The addresses stay as strings.
 * The static helpers convert dotted IPv4 text to a uint with the first octet in the high byte, and
 * back again, and the validity checks run each string through that conversion.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.communication;
using lanbenia.pnds.model.persistance.tree.data;
using System;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.dataentries;

[Serializable]
public class EthernetSettingsDataEntry : DataEntryBase
{
  private bool _staticIp = false;
  private string _ip;
  private string _subnetMask;
  private string _gateway;

  public static bool ConvertIpv4ToUint(out uint ipv4, string ipString)
  {
    if (!IPAddress.TryParse(ipString, out IPAddress ip)
    || ip.AddressFamily != AddressFamily.InterNetwork)
    {
      ipv4 = 0;
      return false;
    }
    byte[] ipBytes = ip.GetAddressBytes();
    ipv4 = (uint)ipBytes[0] << 24
    | (uint)ipBytes[1] << 16
    | (uint)ipBytes[2] << 8
    | ipBytes[3];

    return true;
  }

  public static string CastUintToIpIpv4(uint ipv4) =>
  $"{(ipv4 >> 24) & 0xFF}.{(ipv4 >> 16) & 0xFF}.{(ipv4 >> 8) & 0xFF}.{ipv4 & 0xFF}";

  public EthernetSettingsDataEntry()
  {
  }

  [XmlElement]
  public bool StaticIP
  {
    get { return _staticIp; }
    set { this.SetProperty(ref _staticIp, value, SetPropertyFlag.OnPropertyChanged, nameof(StaticIP)); }
  }

  [XmlElement]
  public string IP
  {
    get { return _ip; }
    set { this.SetProperty(ref _ip, value, SetPropertyFlag.OnPropertyChanged, nameof(IP)); }
  }

  [XmlElement]
  public string SubnetMask
  {
    get { return _subnetMask; }
    set { this.SetProperty(ref _subnetMask, value, SetPropertyFlag.OnPropertyChanged, nameof(SubnetMask)); }
  }

  [XmlElement]
  public string Gateway
  {
    get { return _gateway; }
    set { this.SetProperty(ref _gateway, value, SetPropertyFlag.OnPropertyChanged, nameof(Gateway)); }
  }

  public bool IsValidIP()
  {
    return ConvertIpv4ToUint(out _, _ip);
  }

  public bool IsValidSubnetMask()
  {
    return ConvertIpv4ToUint(out _, _subnetMask);
  }

  public bool IsValidGateway()
  {
    return ConvertIpv4ToUint(out _, _gateway);
  }

  /// <summary>
  /// Checks the IP, subnet mask and gateway in that order and stops at the first one that is not
  /// IPv4 text; no relation between the three is checked.
  /// </summary>
  public bool IsValid()
  {
    if (!IsValidIP()) return false;
    if (!IsValidSubnetMask()) return false;
    if (!IsValidGateway()) return false;
    return true;
  }

  /// <summary>
  /// A passed itemViewModel must be an EthernetSettingsDataEntry or the cast throws, while null
  /// gets a new instance. Here newID defaults to false, unlike in the moving test entries.
  /// </summary>
  public override ItemViewModel Clone(ItemViewModel? itemViewModel = null, bool newID = false)
  {
    var target = (EthernetSettingsDataEntry)itemViewModel ?? new EthernetSettingsDataEntry();
    target = (EthernetSettingsDataEntry)base.Clone(target, newID);
    target.StaticIP = this.StaticIP;
    target.IP = this.IP;
    target.SubnetMask = this.SubnetMask;
    target.Gateway = this.Gateway;

    return target;
  }

  public override DataEntryBaseItem ToDataItem()
  {
    return new EthernetSettingsDataItem(base.ToDataItem())
    {
      StaticIp = this.StaticIP,
      Ip = this.IP,
      SubnetMask = this.SubnetMask,
      Gateway = this.Gateway
    };
  }

  /// <summary>
  /// The entry has no single value, so all three value accessors throw NotSupportedException.
  /// </summary>
  public override int GetValueAsInt()
  {
    throw new NotSupportedException();
  }

  public override void SetValueFromInt(int value)
  {
    throw new NotSupportedException();
  }

  public override void SetValueFromString(string valueStr, ODFormatEnum dataFormat)
  {
    throw new NotSupportedException();
  }
}
