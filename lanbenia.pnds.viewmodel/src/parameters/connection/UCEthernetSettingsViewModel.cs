using System.ComponentModel;
using System.Globalization;

using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.DependencyInjection;

using Nlc;

using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.parameters.connection
{
  /// <summary>
  /// Connection settings for Ethernet.
  /// </summary>
  public partial class UCEthernetSettingsViewModel : UCBaseViewModel
  {
    #region @@ Constants.

    /// <summary>
    /// IP configuration bit mask for static IP.
    /// </summary>
    private const int IP_CONFIGURATION_BIT_STATIC_IP = 0x01;

    /// <summary>
    /// IP configuration bit mask for DHCP.
    /// </summary>
    private const int IP_CONFIGURATION_BIT_DHCP = 0x04;

    /// <summary>
    /// IP configuration bit mask for auto IP (last known IP address).
    /// </summary>
    private const int IP_CONFIGURATION_BIT_AUTO = 0x08;

    /// <summary>
    /// IP configuration bit mask for NetBIOS.
    /// </summary>
    private const int IP_CONFIGURATION_BIT_NBIOS = 0x20;

    /// <summary>
    /// IP configuration bit mask for LLMNR.
    /// </summary>
    private const int IP_CONFIGURATION_BIT_LLMNR = 0x40;

    /// <summary>
    /// Firmware version (v16.50) up to which the legacy physical address OD index is used.
    /// </summary>
    private const int PHYSICAL_ADDRESS_ODINDEX_V1650 = 1650;

    /// <summary>
    /// OD index for the IP configuration value.
    /// </summary>
    private static readonly OdIndex IPConfigurationODIndex = new OdIndex(
      model.od.OdAddress.IPConfiguration_x2010_x00.Index,
      model.od.OdAddress.IPConfiguration_x2010_x00.SubIndex);

    /// <summary>
    /// OD index for the static address value.
    /// </summary>
    private static readonly OdIndex StaticIPODIndex = new OdIndex(
      model.od.OdAddress.StaticIPv4Address_x2011_x00.Index,
      model.od.OdAddress.StaticIPv4Address_x2011_x00.SubIndex);

    /// <summary>
    /// OD index for the static subnet mask value.
    /// </summary>
    private static readonly OdIndex StaticSubnetMaskODIndex = new OdIndex(
      model.od.OdAddress.StaticIPv4SubnetMask_x2012_x00.Index,
      model.od.OdAddress.StaticIPv4SubnetMask_x2012_x00.SubIndex);

    /// <summary>
    /// OD index for the static gateway value.
    /// </summary>
    private static readonly OdIndex StaticGatewayODIndex = new OdIndex(
      model.od.OdAddress.StaticIPv4GatewayAddress_x2013_x00.Index,
      model.od.OdAddress.StaticIPv4GatewayAddress_x2013_x00.SubIndex);

    /// <summary>
    /// Physical address OD index for devices with firmware v16.51 and higher.
    /// </summary>
    private static readonly OdIndex PhysicalAddressODIndex = new OdIndex(
      model.od.OdAddress.IEEE802MACAddress_x200F_x00.Index,
      model.od.OdAddress.IEEE802MACAddress_x200F_x00.SubIndex);

    /// <summary>
    /// Physical address OD index for devices with firmware v16.50 and lower.
    /// </summary>
    private static readonly OdIndex PhysicalAddressODIndex_v1650 = new OdIndex(
      model.od.OdAddress.DriveCatalogueNumber_x6503_x00.Index,
      model.od.OdAddress.DriveCatalogueNumber_x6503_x00.SubIndex);

    /// <summary>
    /// OD index for the save settings value.
    /// </summary>
    private static readonly OdIndex SaveEthernetSettingsODIndex = new OdIndex(
      model.od.OdAddress.StoreParameters_Ethernet_x1010_x0C.Index,
      model.od.OdAddress.StoreParameters_Ethernet_x1010_x0C.SubIndex);

    /// <summary>
    /// String representation for the STATIC IP value in an IPConfiguration combined value.
    /// </summary>
    private static readonly string UCEthernetSettingsViewModel_IPConfigurationToString_STATIC_IP = "STATIC IP";

    /// <summary>
    /// String representation for the AUTO value in an IPConfiguration combined value.
    /// </summary>
    private static readonly string UCEthernetSettingsViewModel_IPConfigurationToString_AUTO = "AUTO";

    /// <summary>
    /// String representation for the LLMNR value in an IPConfiguration combined value.
    /// </summary>
    private static readonly string UCEthernetSettingsViewModel_IPConfigurationToString_LLMNR = "LLMNR";

    /// <summary>
    /// String representation for the NBIOS value in an IPConfiguration combined value.
    /// </summary>
    private static readonly string UCEthernetSettingsViewModel_IPConfigurationToString_NBIOS = "NBIOS";

    /// <summary>
    /// String representation for the DHCP value in an IPConfiguration combined value.
    /// </summary>
    private static readonly string UCEthernetSettingsViewModel_IPConfigurationToString_DHCP = "DHCP";
    #endregion
    #region @@ Members.

    /// <summary>
    /// The message display service to present warning or question prompts.
    /// </summary>
    private readonly IDialogMessage _dialogMessageService;

    /// <summary>
    /// The generic unavailable data string.
    /// </summary>
    private readonly string cszUnavailable = lanbenia.pnds.viewmodel.Properties.Resources.UCEthernetSettingsViewModel_cszUnavailable_unavailable;

    /// <summary>
    /// The generic unable to read data string.
    /// </summary>
    private readonly string cszUnableToRead = lanbenia.pnds.viewmodel.Properties.Resources.UCEthernetSettingsViewModel_cszUnableToRead_Unable_to_read_the_target_OD_entry_;

    /// <summary>
    /// The default string for the IP configuration API value.
    /// </summary>
    private readonly string cszDefaultDeviceIPConfigDesc = lanbenia.pnds.viewmodel.Properties.Resources.UCEthernetSettingsViewModel_cszDefaultDeviceIPConfigDesc_IP_configuration;

    /// <summary>
    /// The default string for the IP static IP API value.
    /// </summary>
    private readonly string cszDefaultDeviceIPDesc = lanbenia.pnds.viewmodel.Properties.Resources.UCEthernetSettingsViewModel_cszDefaultDeviceIPDesc_Static_IP_address;

    /// <summary>
    /// The default string for the device subnet mask API value.
    /// </summary>
    private readonly string cszDefaultDeviceSubnetMaskDesc = lanbenia.pnds.viewmodel.Properties.Resources.UCEthernetSettingsViewModel_cszDefaultDeviceSubnetMaskDesc_Static_IP_subnet_mask;

    /// <summary>
    /// The default string for the device static gateway IP.
    /// </summary>
    private readonly string cszDefaultDeviceGatewayDesc = lanbenia.pnds.viewmodel.Properties.Resources.UCEthernetSettingsViewModel_cszDefaultDeviceGatewayDesc_Static_IP_gateway_address;

    /// <summary>
    /// The default string for the device MAC address.
    /// </summary>
    private readonly string cszDefaultMACAddressDesc = lanbenia.pnds.viewmodel.Properties.Resources.UCEthernetSettingsViewModel_cszDefaultMACAddressDesc_MAC_address;

    /// <summary>
    /// The default tooltip string for the IP address field.
    /// </summary>
    private readonly string cszIPToolTipDesc = lanbenia.pnds.viewmodel.Properties.Resources.UCEthernetSettingsViewModel_cszIPToolTipDesc_Please_enter_a_valid_IP_address_;

    /// <summary>
    /// The default tooltip string for the subnet mask field.
    /// </summary>
    private readonly string cszSubnetMaskToolTipDesc = lanbenia.pnds.viewmodel.Properties.Resources.UCEthernetSettingsViewModel_cszSubnetMaskToolTipDesc_Please_enter_a_valid_Subnet_mask_;

    /// <summary>
    /// The default tooltip string for the gateway field.
    /// </summary>
    private readonly string cszGatewayToolTipDesc = lanbenia.pnds.viewmodel.Properties.Resources.UCEthernetSettingsViewModel_cszGatewayToolTipDesc_Please_enter_a_valid_Gateway_;

    /// <summary>
    /// The IP configuration value read from the device.
    /// </summary>
    private string _deviceIPConfiguration;

    /// <summary>
    /// The IP value read from the device.
    /// </summary>
    private string _deviceIP;

    /// <summary>
    /// The subnet mask value read from the device.
    /// </summary>
    private string _deviceSubnetMask;

    /// <summary>
    /// The gateway value read from the device.
    /// </summary>
    private string _deviceGateway;

    /// <summary>
    /// The physical address value read from the device.
    /// </summary>
    private string _devicePhysicalAddress;

    /// <summary>
    /// Tooltip descrption for IP configuration read from the device.
    /// </summary>
    private string _deviceIPConfigurationToolTip;

    /// <summary>
    /// The tooltip description for the device IP.
    /// </summary>
    private string _deviceIPTooltip;

    /// <summary>
    /// The tooltip description for the device subnet mask.
    /// </summary>
    private string _deviceSubnetMaskTooltip;

    /// <summary>
    /// The tooltip description for the device gateway.
    /// </summary>
    private string _deviceGatewayTooltip;

    /// <summary>
    /// The tooltip description for the device physical address.
    /// </summary>
    private string _devicePhysicalAddressTooltip;

    /// <summary>
    /// The flag indicating if this device model/firmware returns valid data.
    /// </summary>
    private bool _compatibleDevice = true;

    /// <summary>
    /// Flag indicating that the values to store are valid and may be written to the device.
    /// </summary>
    private bool _storeParameterEnabled;

    /// <summary>
    /// The command to store device parameters if they are valid.
    /// </summary>
    private readonly RelayCommand _storeParametersCommand;
    #endregion
    #region @@ Constructors.

    /// <summary>
    /// Initializes a new instance of the <see cref="UCEthernetSettingsViewModel" /> class.
    /// </summary>
    /// <param name="controlEntry">The control entry model including the settings.</param>
    /// <param name="parentViewModel">The parent view model for this one.</param>
    public UCEthernetSettingsViewModel(
      EthernetSettingsControlEntry controlEntry,
      ModuleEntryTreeViewModel parentViewModel)
      : base(
        controlEntry,
        parentViewModel)
    {
      // The dialog service is resolved from the shared container rather than passed in, so the
      // container must have an IDialogMessage registered before this view model is built.
      // GetRequiredService throws if it is missing.
      _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();

      // The command's can-execute check reads the cached flag, not the live validity. The flag
      // only changes in UpdateStoreParametersEnabled.
      _storeParametersCommand = new RelayCommand(StoreParameters, () => StoreParametersEnabled);

      // For disabling incompatible drives.
      controlEntry.PropertyChanged += OnControlEntryPropertyChanged;

      // Read the device settings.
      if (controlEntry.IsHardwareConnectivity())
      {
        // Reading happens before the flag update so that _compatibleDevice reflects this read when
        // the store flag is first worked out. Any read error other than a missing OD entry
        // propagates out of the constructor.
        ReadDeviceSettings();

        UpdateStoreParametersEnabled();
      }
    }
    #endregion
    #region @@ public Functions.

    /// <summary>
    /// View model cleanup.
    /// </summary>
    public override void Detach()
    {
      // Unsubscribes the handler that the constructor added to the same entry. Otherwise the
      // entry's event would keep this view model reachable and keep driving device reads after the
      // view is gone.
      ModuleEntry.PropertyChanged -= OnControlEntryPropertyChanged;

      base.Detach();
    }

    /// <summary>
    /// Gets or sets a value indicating whether the context menu should be visible and editable.
    /// </summary>
    public bool IsContextMenuEditable { get; set; }

    /// <summary>
    /// Gets the IP configuration value read from the device.
    /// </summary>
    public string DeviceIPConfiguration => _deviceIPConfiguration;

    /// <summary>
    /// Gets the IP configuration tooltip description value as read from the device.
    /// </summary>
    public string DeviceIPConfigurationToolTip => _deviceIPConfigurationToolTip;

    /// <summary>
    /// Gets the IP value as read from the device.
    /// </summary>
    public string DeviceIP => _deviceIP;

    /// <summary>
    /// Gets the IP tootip description value as read from the device.
    /// </summary>
    public string DeviceIPToolTip => _deviceIPTooltip;

    /// <summary>
    /// Gets the subnet mask value read from the device.
    /// </summary>
    public string DeviceSubnetMask => _deviceSubnetMask;

    /// <summary>
    /// Gets the subnet mask tooltip description value as read from the device.
    /// </summary>
    public string DeviceSubnetMaskToolTip => _deviceSubnetMaskTooltip;

    /// <summary>
    /// Gets the gateway value as read from the device.
    /// </summary>
    public string DeviceGateway => _deviceGateway;

    /// <summary>
    /// Gets the gateway tooltip description value as read from the device.
    /// </summary>
    public string DeviceGatewayToolTip => _deviceGatewayTooltip;

    /// <summary>
    /// Gets the physical (MAC) address value as read from the device.
    /// </summary>
    public string DevicePhysicalAddress => _devicePhysicalAddress;

    /// <summary>
    /// Gets the physical address tooltip description value as read from the device.
    /// </summary>
    public string DevicePhysicalAddressToolTip => _devicePhysicalAddressTooltip;

    /// <summary>
    /// Gets a tootip to be displayed when the IP address value is invalid.
    /// </summary>
    public string IPToolTip => ((ControlEntry.DataEntry as EthernetSettingsDataEntry).IsValidIP() == true) ? string.Empty : cszIPToolTipDesc;

    /// <summary>
    /// Gets a tootip to be displayed when the Subnet mask value is invalid.
    /// </summary>
    public string SubnetMaskToolTip => ((ControlEntry.DataEntry as EthernetSettingsDataEntry).IsValidSubnetMask() == true) ? string.Empty : cszSubnetMaskToolTipDesc;

    /// <summary>
    /// Gets a tootip to be displayed when the gateway value is invalid.
    /// </summary>
    public string GatewayToolTip => ((ControlEntry.DataEntry as EthernetSettingsDataEntry).IsValidGateway() == true) ? string.Empty : cszGatewayToolTipDesc;

    /// <summary>
    /// Gets or sets a value indicating whether the static IP read from the device is active.
    /// </summary>
    public bool IsStaticChecked
    {
      get
      {
        return ControlEntry.StaticIP;
      }

      set
      {
        ControlEntry.StaticIP = value;
        // Both radio-button properties read the same StaticIP flag, so a change to either must
        // notify both.
        OnPropertyChanged(nameof(IsStaticChecked));
        OnPropertyChanged(nameof(IsAutoDHCPChecked));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the automatic (DHCP) IP read from the device is active.
    /// </summary>
    public bool IsAutoDHCPChecked
    {
      get
      {
        return !ControlEntry.StaticIP;
      }

      set
      {
        // Checking automatic clears StaticIP. Unchecking it sets StaticIP, so the two properties
        // always stay opposite.
        ControlEntry.StaticIP = !value;
        OnPropertyChanged(nameof(IsStaticChecked));
        OnPropertyChanged(nameof(IsAutoDHCPChecked));
      }
    }

    /// <summary>
    /// Gets or sets the IP address that should be written to the device.
    /// </summary>
    public string IP
    {
      get
      {
        return ControlEntry.IP;
      }
      
      set
      {
        ControlEntry.IP = value;
      }
    }


    /// <summary>
    /// Gets or sets the Subnet mask that should be written to the device.
    /// </summary>
    public string SubnetMask
    {
      get
      {
        return ControlEntry.SubnetMask;
      }

      set
      {
        ControlEntry.SubnetMask = value;
      }
    }

    /// <summary>
    /// Gets or sets the gateway IP address that should be written to the device.
    /// </summary>
    public string Gateway
    {
      get
      {
        return ControlEntry.Gateway;
      }

      set
      {
        ControlEntry.Gateway = value;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the store parameters command should be enabled.
    /// </summary>
    public bool StoreParametersEnabled => _storeParameterEnabled;

    /// <summary>
    /// Gets the relay command for storing parameters.
    /// </summary>
    public RelayCommand StoreParametersCommand => _storeParametersCommand;

    /// <summary>
    /// Gets a value indicating whether the IP address value is valid.
    /// </summary>
    public bool IsValidIP => (ControlEntry.DataEntry as EthernetSettingsDataEntry).IsValidIP();

    /// <summary>
    /// Gets a value indicating whether the Subnet mask value is valid.
    /// </summary>
    public bool IsValidSubnetMask => (ControlEntry.DataEntry as EthernetSettingsDataEntry).IsValidSubnetMask();

    /// <summary>
    /// Gets a value indicating whether the gateway IP address value is valid.
    /// </summary>
    public bool IsValidGateway => (ControlEntry.DataEntry as EthernetSettingsDataEntry).IsValidGateway();
    #endregion
    #region @@ protected Functions.

    /// <summary>
    /// Gets the module entry as the EthernetSettingsControlEntry with a type cast.
    /// </summary>
    protected EthernetSettingsControlEntry ControlEntry => ModuleEntry as EthernetSettingsControlEntry;

    /// <summary>
    /// Validates that the MAC address is valid.
    /// </summary>
    /// <param name="physicalAddress">The physical MAC address.</param>
    /// <returns>True if the address is valid, false otherwise.</returns>
    protected static bool IsValidPhysicalAddress(string physicalAddress)
    {
      // Null, empty or whitespace-only input is never a valid address.
      if (string.IsNullOrEmpty(physicalAddress) == true)
      {
        return false;
      }

      physicalAddress = physicalAddress.Trim();
      if ((physicalAddress.Length < 7) || (physicalAddress[6] != '\u0011'))
      {
        return false;
      }

      string[] components = physicalAddress.Split('-');
      int componentCount = components.Length;
      if (componentCount == 6)
      {
        try
        {
          int component;
          for (int componentIndex = 0; componentIndex < componentCount; componentIndex++)
          {
            component = int.Parse(components[componentIndex], NumberStyles.HexNumber);
            if ((component <= 0x00) && (component >= 0xFF))
            {
              return false;
            }
          }
        }
        catch
        {
          return false;
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Extract the 4 digit firmware version number from the build ID string.
    /// </summary>
    /// <param name="firmwareVersion">The build ID string.</param>
    /// <returns>The 4 digit firmware version extracted from the string or 0 if the string does not contain one.</returns>
    protected static uint ExtractFirmwareVersion(string firmwareVersion)
    {
      if (string.IsNullOrEmpty(firmwareVersion) == true)
      {
        return 0;
      }

      firmwareVersion = firmwareVersion.Trim();
      // Requires at least 10 characters, the resource prefix, and '-' at position 9. Anything else
      // yields 0.
      if ((firmwareVersion.Length < 10)
          || (firmwareVersion.StartsWith(lanbenia.pnds.viewmodel.Properties.Resources.UCEthernetSettingsViewModel_ExtractFirmwareVersion_FIR_v) == false)
          || (firmwareVersion[9] != '-'))
      {
        return 0;
      }

      uint retValue;
      // The four characters at positions 5 to 8 are taken as the version. For example, "1651" at
      // those positions gives 1651, which selects the newer MAC address index.
      string versionString = firmwareVersion.Substring(5, 4);
      try
      {
        // uint.Parse rejects a sign or non-digits, for example "16a0". Such input returns 0
        // instead of throwing.
        retValue = uint.Parse(versionString);
      }
      catch
      {
        return 0;
      }

      return retValue;
    }

    /// <summary>
    /// Reads an integer setting from the device.
    /// </summary>
    /// <param name="value">(out) The value from the device.</param>
    /// <param name="device">The device system instance.</param>
    /// <param name="entry">The target OD index.</param>
    /// <returns>True if the value was read from the device, false otherwise.</returns>
    protected bool ReadRequiredNumber(ref int value, ISystemDevice device, OdIndex entry)
    {
      try
      {
        // The device returns a boxed value that is unboxed straight to int. A value of another
        // boxed type throws here and lands in the general catch below.
        value = (int)device.ReadObject(entry.Index, entry.SubIndex);
      }
      catch (lanbenia.services.nanolib.service.iface.PnDCommException commE)
      {
        // Any failure, including a missing entry, marks the device as incompatible. This keeps the
        // store command disabled until the next ResetKnownDeviceSettings.
        _compatibleDevice = false;
        if (commE.ErrorCode != NlcErrorCode.ODDoesNotExist)
        {
          throw;
        }

        // If the target OD entry does not exist, inform the user that the data is invalid.
        value = 0;
        // Only a missing OD entry is turned into a false result with value 0. Every other
        // communication error is rethrown to the caller.
        return false;
      }
      catch
      {
        _compatibleDevice = false;
        throw;
      }

      return true;
    }

    /// <summary>
    /// Reads an integer setting from the device.
    /// </summary>
    /// <param name="value">(out) The value from the device.</param>
    /// <param name="description">(out) The description of the setting.</param>
    /// <param name="device">The device system instance.</param>
    /// <param name="entry">The target OD index.</param>
    /// <param name="defaultDescription">The default description to display if no OD entry exists.</param>
    /// <returns>True if the value was read from the device, false otherwise.</returns>
    protected bool ReadNumberSetting(ref int value, ref string description, ISystemDevice device, OdIndex entry, string defaultDescription)
    {
      // On failure, the description becomes the unable-to-read text instead of the OD name.
      if (ReadRequiredNumber(ref value, device, entry) == false)
      {
        description = cszUnableToRead;
        return false;
      }

      description = GetODDescription(entry, defaultDescription);
      return true;
    }

    /// <summary>
    /// Reads an combined IP configuration setting.
    /// </summary>
    /// <param name="value">(out) The value from the device.</param>
    /// <param name="description">(out) The description of the setting.</param>
    /// <param name="device">The device system instance.</param>
    /// <param name="entry">The target OD index.</param>
    /// <param name="defaultDescription">The default description to display if no OD entry exists.</param>
    /// <returns>True if the value was read from the device, false otherwise.</returns>
    protected bool ReadIPConfigurationSetting(ref string value, ref string description, ISystemDevice device, OdIndex entry, string defaultDescription)
    {
      int configuration = 0;
      // On a failed read, the text shows the unavailable string, and the description has already
      // been set to the unable-to-read text.
      if (ReadNumberSetting(ref configuration, ref description, device, entry, defaultDescription) == false)
      {
        value = cszUnavailable;
        return false;
      }

      value = IPConfigurationToString(configuration);
      return true;
    }

    /// <summary>
    /// Reads an IP setting.
    /// </summary>
    /// <param name="value">(out) The value from the device.</param>
    /// <param name="description">(out) The description of the setting.</param>
    /// <param name="device">The device system instance.</param>
    /// <param name="entry">The target OD index.</param>
    /// <param name="defaultDescription">The default description to display if no OD entry exists.</param>
    /// <returns>True if the value was read from the device, false otherwise.</returns>
    protected bool ReadIPValueSetting(ref string value, ref string description, ISystemDevice device, OdIndex entry, string defaultDescription)
    {
      int ipAddress = 0;
      if (ReadNumberSetting(ref ipAddress, ref description, device, entry, defaultDescription) == false)
      {
        value = cszUnavailable;
        return false;
      }

      // The cast keeps the bit pattern, so an address whose top bit is set, read back as a
      // negative int, still converts to its unsigned value.
      value = EthernetSettingsDataEntry.CastUintToIpIpv4((uint)ipAddress);
      return true;
    }

    /// <summary>
    /// Reads the physical (MAC) address of the device.
    /// </summary>
    /// <param name="value">(out) The value from the device.</param>
    /// <param name="description">(out) The description of the setting.</param>
    /// <param name="device">The device system instance.</param>
    /// <param name="entry">The target OD index.</param>
    /// <param name="defaultDescription">The default description to display if no OD entry exists.</param>
    /// <returns>True if the value was read from the device, false otherwise.</returns>
    protected bool ReadPhysicalAddress(ref string value, ref string description, ISystemDevice device, OdIndex entry, string defaultDescription)
    {
      try
      {
        value = device.ReadString(entry.Index, entry.SubIndex);
      }
      catch (lanbenia.services.nanolib.service.iface.PnDCommException commE)
      {
        // Unlike ReadRequiredNumber, a missing MAC address entry leaves _compatibleDevice
        // unchanged. The store command can still be enabled when only this value is unavailable.
        if (commE.ErrorCode != NlcErrorCode.ODDoesNotExist)
        {
          _compatibleDevice = false;
          throw;
        }

        value = cszUnavailable;
        description = cszUnableToRead;
        return false;
      }
      catch
      {
        _compatibleDevice = false;
        throw;
      }

      description = GetODDescription(entry, defaultDescription);
      IsValidPhysicalAddress(_devicePhysicalAddress);

      return true;
    }

    /// <summary>
    /// Update the flag to indicate store parameter validity.
    /// </summary>
    protected void UpdateStoreParametersEnabled()
    {
      bool oldStoreParameterEnabled = _storeParameterEnabled;

      EthernetSettingsControlEntry ethernetControlEntry = ControlEntry;
      // Storing requires all three: no failed read since the last reset, a hardware connection,
      // and valid entry data. The validity check is skipped when either of the first two fails.
      _storeParameterEnabled = (_compatibleDevice == false) || (ethernetControlEntry.IsHardwareConnectivity() == false) ?
        false :
        (ethernetControlEntry.DataEntry as EthernetSettingsDataEntry).IsValid();

      // The change event is raised only on a real transition, so repeated edits that keep validity
      // unchanged do not notify the bindings.
      if (oldStoreParameterEnabled != _storeParameterEnabled)
      {
        OnPropertyChanged(nameof(StoreParametersEnabled));
      }
    }

    /// <summary>
    /// Raise the read device current settings have changed event.
    /// </summary>
    protected void RaiseCurrentSettingsChanged()
    {
      OnPropertyChanged(nameof(DeviceIPConfiguration));
      OnPropertyChanged(nameof(DeviceIP));
      OnPropertyChanged(nameof(DeviceSubnetMask));
      OnPropertyChanged(nameof(DeviceGateway));
      OnPropertyChanged(nameof(DevicePhysicalAddress));

      OnPropertyChanged(nameof(DeviceIPConfigurationToolTip));
      OnPropertyChanged(nameof(DeviceIPToolTip));
      OnPropertyChanged(nameof(DeviceSubnetMaskToolTip));
      OnPropertyChanged(nameof(DeviceGatewayToolTip));
      OnPropertyChanged(nameof(DevicePhysicalAddressToolTip));
    }

    /// <summary>
    /// Clears all known data from the last device read operation and disables the store button.
    /// </summary>
    protected void ResetKnownDeviceSettings()
    {
      // Clearing the fields and resetting the flag before a reconnect read means values from a
      // previously connected device are never shown for a new one.
      _compatibleDevice = true;
      _deviceIPConfiguration = string.Empty;
      _deviceIP = string.Empty;
      _deviceSubnetMask = string.Empty;
      _deviceGateway = string.Empty;
      _devicePhysicalAddress = string.Empty;

      _deviceIPConfigurationToolTip = string.Empty;
      _deviceIPTooltip = string.Empty;
      _deviceSubnetMaskTooltip = string.Empty;
      _deviceGatewayTooltip = string.Empty;
      _devicePhysicalAddressTooltip = string.Empty;

      RaiseCurrentSettingsChanged();
    }

    /// <summary>
    /// Reads the ethernet settings from the device and stores them as attributes in this view model.
    /// </summary>
    protected void ReadDeviceSettings()
    {
      // Without a real connected system device, the read is skipped and the existing field values
      // remain as they were.
      PnDSystem pndSystem = ControlEntry.GetRealHardwareConnectivity() as PnDSystem;
      if (pndSystem == null)
      {
        return;
      }

      ISystemDevice device = pndSystem.SystemDevice;
      if ((device == null) || (device.ConnectionState != DeviceConnectionStateInfo.Connected))
      {
        return;
      }

      // Read values only if device supports them.
      _compatibleDevice = true;
      int ethernetStored = 0;
      // The store-parameters entry acts as the support check for the whole page. If it is missing,
      // nothing else is read, no change is raised, and _compatibleDevice stays false, which keeps
      // storing disabled.
      if (ReadRequiredNumber(ref ethernetStored, device, SaveEthernetSettingsODIndex) == false)
      {
        return;
      }

      // The return values of these reads are ignored. A missing entry still fills the field with
      // the unavailable text and the tooltip with the unable-to-read text, so the other fields are
      // still shown.
      ReadIPConfigurationSetting(ref _deviceIPConfiguration, ref _deviceIPConfigurationToolTip, device, IPConfigurationODIndex, cszDefaultDeviceIPConfigDesc);
      ReadIPValueSetting(ref _deviceIP, ref _deviceIPTooltip, device, StaticIPODIndex, cszDefaultDeviceIPDesc);
      ReadIPValueSetting(ref _deviceSubnetMask, ref _deviceSubnetMaskTooltip, device, StaticSubnetMaskODIndex, cszDefaultDeviceSubnetMaskDesc);
      ReadIPValueSetting(ref _deviceGateway, ref _deviceGatewayTooltip, device, StaticGatewayODIndex, cszDefaultDeviceGatewayDesc);

      // ExtractFirmwareVersion returns 0 for a build ID it cannot parse. A 0 is at or below 1650,
      // so such devices use the legacy physical address index.
      OdIndex physicalAddressOdIndex = (ExtractFirmwareVersion(device.FirmwareBuildId) <= 1650) ? PhysicalAddressODIndex_v1650 : PhysicalAddressODIndex;
      ReadPhysicalAddress(ref _devicePhysicalAddress, ref _devicePhysicalAddressTooltip, device, physicalAddressOdIndex, cszDefaultMACAddressDesc);

      // The fields were written directly through ref, bypassing property notifications, so the
      // bindings only refresh here.
      RaiseCurrentSettingsChanged();
    }

    /// <summary>
    /// Stores the current values (in the fields) as the new settings in the device.
    /// </summary>
    protected void StoreParameters()
    {
      // Checked again here, because the command may be executed directly without going through
      // CanExecute.
      if (_storeParameterEnabled == false)
      {
        return;
      }

      WriteDeviceSettings();
    }

    /// <summary>
    /// Writes the entered settings to the device (static IP or DHCP in the IP configuration, and the
    /// static address, subnet mask and gateway), stores them there and reads them back.
    /// </summary>
    protected void WriteDeviceSettings()
    {
      ISystemDevice device = (ControlEntry.GetRealHardwareConnectivity() as PnDSystem)?.SystemDevice;
      if (device == null)
      {
        return;
      }

      EthernetSettingsDataEntry dataEntry = (EthernetSettingsDataEntry)ControlEntry.DataEntry;
      int configuration = 0;
      ReadRequiredNumber(ref configuration, device, IPConfigurationODIndex);
      configuration &= ~(IP_CONFIGURATION_BIT_STATIC_IP | IP_CONFIGURATION_BIT_DHCP);
      configuration |= dataEntry.StaticIP ? IP_CONFIGURATION_BIT_STATIC_IP : IP_CONFIGURATION_BIT_DHCP;
      EthernetSettingsDataEntry.ConvertIpv4ToUint(out uint ip, dataEntry.IP);
      EthernetSettingsDataEntry.ConvertIpv4ToUint(out uint subnetMask, dataEntry.SubnetMask);
      EthernetSettingsDataEntry.ConvertIpv4ToUint(out uint gateway, dataEntry.Gateway);

      device.WriteObject(IPConfigurationODIndex.Index, IPConfigurationODIndex.SubIndex, configuration);
      device.WriteObject(StaticIPODIndex.Index, StaticIPODIndex.SubIndex, ip);
      device.WriteObject(StaticSubnetMaskODIndex.Index, StaticSubnetMaskODIndex.SubIndex, subnetMask);
      device.WriteObject(StaticGatewayODIndex.Index, StaticGatewayODIndex.SubIndex, gateway);
      device.WriteObject(SaveEthernetSettingsODIndex.Index, SaveEthernetSettingsODIndex.SubIndex, model.od.OdAddress.MagicNumber_SAVE_x65766173);

      ReadDeviceSettings();
    }

    /// <summary>
    /// Retrieves the OD entry description if it exists or a default description if not.
    /// </summary>
    /// <param name="entry">The OD entry index (16-bit index / 8-bit sub-index pair).</param>
    /// <param name="defaultDescription">The default description if the OD entry name does not exist.</param>
    /// <returns>The OD entry description</returns>
    protected string GetODDescription(OdIndex entry, string defaultDescription)
    {
      string odEntryDescription = null;
      ushort odEntryIndex = entry.Index;
      byte odEntrySubIndex = entry.SubIndex;
      PnDSystem pndSystem = ControlEntry.GetRealHardwareConnectivity() as PnDSystem;
      if (pndSystem != null)
      {
        ISystemDevice device = pndSystem.SystemDevice;
        if (device != null)
        {
          service.od.ObjectDictionary dictionary = device.DeviceDictionary;
          // The device dictionary name is preferred. The default text is used when there is no
          // system, device, dictionary or entry, or when the name is empty.
          if ((dictionary != null) && dictionary.IsObjectExist(odEntryIndex, odEntrySubIndex) == true)
          {
            odEntryDescription = dictionary.GetObject(odEntryIndex, odEntrySubIndex).Name;
          }
        }
      }

      if (string.IsNullOrEmpty(odEntryDescription) == true)
      {
        odEntryDescription = defaultDescription;
      }

      // The index is formatted as four hex digits and the sub-index as two. For example, index
      // 0x2011 with sub-index 0 gives "2011" and "00", followed by the OD name or the default
      // text.
      return string.Format(lanbenia.pnds.viewmodel.Properties.Resources.UCEthernetSettingsViewModel_GetODDescription__0_X4___1_X2___2_, odEntryIndex, odEntrySubIndex, odEntryDescription);
    }

    /// <summary>
    /// Event handling of control entry property changed events.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    protected void OnControlEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        // Read new device data or enable IP data obtained from default device data if it does not exist.
        case "IsHardwareConnectivity":
          // On any change of connectivity, the old device data is cleared first. Data is read
          // again only if still connected, and the store flag is then recomputed, which disables
          // it when disconnected.
          ResetKnownDeviceSettings();
          if (ControlEntry.IsHardwareConnectivity() == true)
          {
            ReadDeviceSettings();
          }

          UpdateStoreParametersEnabled();
          break;

        // Update validity flag and hence enabled flag of store command.
        case "IP":
          OnPropertyChanged(nameof(IsValidIP));
          OnPropertyChanged(nameof(IPToolTip));
          // Validity and tooltips update even offline, but the store flag is recomputed only when
          // connected. A disconnect has already forced it off through the connectivity case.
          if (ControlEntry.IsHardwareConnectivity() == true)
          {
            UpdateStoreParametersEnabled();
          }

          break;

        // Update validity flag and hence enabled flag of store command.
        case "SubnetMask":
          OnPropertyChanged(nameof(IsValidSubnetMask));
          OnPropertyChanged(nameof(SubnetMaskToolTip));
          if (ControlEntry.IsHardwareConnectivity() == true)
          {
            UpdateStoreParametersEnabled();
          }

          break;

        // Update validity flag and hence enabled flag of store command.
        case "Gateway":
          OnPropertyChanged(nameof(IsValidGateway));
          OnPropertyChanged(nameof(GatewayToolTip));
          if (ControlEntry.IsHardwareConnectivity() == true)
          {
            UpdateStoreParametersEnabled();
          }

          break;

        // Update the store enabled flag, to prevent that values are written while not being connected.
        case "StaticIP":
          // Switching between static and automatic changes no address text, so only the store flag
          // is recomputed.
          if (ControlEntry.IsHardwareConnectivity() == true)
          {
            UpdateStoreParametersEnabled();
          }

          break;

        default:
          break;
      }
    }

    /// <summary>
    /// Displays the combined IP configuration flags as a string.
    /// <para>The returned string combines enabled implementations separated by a vertical bar.</para>
    /// </summary>
    /// <param name="configuration">The combined bit settings of all flags to display.</param>
    /// <returns>The string representation of enabled implementations.</returns>
    protected static string IPConfigurationToString(int configuration)
    {
      // Flags are listed in the fixed order LLMNR, NBIOS, AUTO, DHCP, STATIC IP and joined with
      // '|'. For example, 0x45 gives "LLMNR|DHCP|STATIC IP", and 0 gives an empty string. Bits not
      // defined here are ignored.
      string retValue = string.Empty;

      if ((configuration & IP_CONFIGURATION_BIT_LLMNR) == IP_CONFIGURATION_BIT_LLMNR)
      {
        retValue = UCEthernetSettingsViewModel_IPConfigurationToString_LLMNR;
      }

      if ((configuration & IP_CONFIGURATION_BIT_NBIOS) == IP_CONFIGURATION_BIT_NBIOS)
      {
        if (string.IsNullOrEmpty(retValue) == false)
        {
          retValue += "|";
        }

        retValue += UCEthernetSettingsViewModel_IPConfigurationToString_NBIOS;
      }

      if ((configuration & IP_CONFIGURATION_BIT_AUTO) == IP_CONFIGURATION_BIT_AUTO)
      {
        if (string.IsNullOrEmpty(retValue) == false)
        {
          retValue += "|";
        }

        retValue += UCEthernetSettingsViewModel_IPConfigurationToString_AUTO;
      }

      if ((configuration & IP_CONFIGURATION_BIT_DHCP) == IP_CONFIGURATION_BIT_DHCP)
      {
        if (string.IsNullOrEmpty(retValue) == false)
        {
          retValue += "|";
        }

        retValue += UCEthernetSettingsViewModel_IPConfigurationToString_DHCP;
      }

      if ((configuration & IP_CONFIGURATION_BIT_STATIC_IP) == IP_CONFIGURATION_BIT_STATIC_IP)
      {
        if (string.IsNullOrEmpty(retValue) == false)
        {
          retValue += "|";
        }

        retValue += UCEthernetSettingsViewModel_IPConfigurationToString_STATIC_IP;
      }

      return retValue;
    }
    #endregion
  }
}
