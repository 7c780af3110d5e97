using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.DependencyInjection;

using lanbenia.pnds.model.od;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.services.nanolib.enums;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.parameters.connection
{
  /// <summary>
  /// The ModBus RTU connection settings.
  /// </summary>
  public class UCModbusRtuSettingsViewModel : UCBaseViewModel
  {
    #region @@ Members

    /// <summary>
    /// The message display service to present warning or question prompts.
    /// </summary>
    private readonly IDialogMessage _dialogMessageService;
    #endregion
    #region @@ Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="UCModbusRtuSettingsViewModel" /> class.
    /// </summary>
    /// <param name="moduleEntry">The module entry from the device tree.</param>
    /// <param name="parentViewModel">The parent view model for this one.</param>
    public UCModbusRtuSettingsViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) :
      base(moduleEntry, parentViewModel)
    {
      _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
    }

    /// <summary>
    /// Gets a boolean to say if the device is conneted to the PC, so the parameters could be read or set.
    /// </summary>
    public bool IsDeviceAccessable => (ModuleEntry.GetSystemDeviceConnectionState() == Nlc.DeviceConnectionStateInfo.Connected);
    #endregion
    #region @@ public Functions

    /// <summary>
    /// Gets the module entry as the ModbusRtuSettingsModuleEntry with a type cast.
    /// </summary>
    public ModbusRtuSettingsModuleEntry ModbusRtuSettingsModuleEntry => ModuleEntry as ModbusRtuSettingsModuleEntry;

    /// <summary>
    /// Gets or sets the device ID.
    /// </summary>
    public uint DeviceID
    {
      get
      {
        return ModbusRtuSettingsModuleEntry.DeviceID;
      }

      set
      {
        // Unlike baud rate and parity, the device ID always notifies, even when the value is
        // unchanged.
        ModbusRtuSettingsModuleEntry.DeviceID = value;
        OnPropertyChanged(nameof(DeviceID));
      }
    }

    /// <summary>
    /// Gets the baudrate setting.
    /// </summary>
    public ModbusRtuBaudrate SelectedBaudrate
    {
      get
      {
        return ModbusRtuSettingsModuleEntry.ModbusRtuBaudrate;
      }

      set
      {
        // Notification happens only on an actual change, so rebinding to the same combo box value
        // does not raise events.
        if (ModbusRtuSettingsModuleEntry.ModbusRtuBaudrate != value)
        {
          ModbusRtuSettingsModuleEntry.ModbusRtuBaudrate = value;
          OnPropertyChanged(nameof(SelectedBaudrate));
        }
      }
    }

    /// <summary>
    /// Gets the parity setting.
    /// </summary>
    public ModbusRtuParity SelectedParity
    {
      get
      {
        return ModbusRtuSettingsModuleEntry.Parity;
      }

      set
      {
        if (ModbusRtuSettingsModuleEntry.Parity != value)
        {
          ModbusRtuSettingsModuleEntry.Parity = value;
          OnPropertyChanged(nameof(SelectedParity));
        }
      }
    }

    /// <summary>
    /// Gets a list to fill a combobox with the available baudrate and corresponding key values.
    /// </summary>
    public IEnumerable<KeyValuePair<object, string>> Baudrates => ModbusRtuSettingsModuleEntry.Baudrates;

    /// <summary>
    /// Gets a list to fill a combobox with the available parities and corresponding key values.
    /// </summary>
    public IEnumerable<KeyValuePair<object, string>> Parities => ModbusRtuSettingsModuleEntry.Parities;

    /// <summary>
    /// Gets the set parameters command.
    /// </summary>
    public ICommand SetParameters => new RelayCommand(SetParams);
    #endregion
    #region @@ protected functions

    /// <summary>
    /// Sets the given module entry.
    /// </summary>
    /// <param name="newModuleEntry">The target module entry.</param>
    protected override void SetModuleEntry(ModuleEntry newModuleEntry)
    {
      // A module entry of any other type throws InvalidCastException here instead of being stored.
      base.SetModuleEntry((ModbusRtuSettingsModuleEntry)newModuleEntry);
    }

    /// <summary>
    /// Sets the enable/disable controls state by the view via the view model back to the model classes.
    /// </summary>
    /// <param name="sender">Object that sent the event.</param>
    /// <param name="e">The event data.</param>
    public override void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e)
    {
      // IsDeviceAccessable is computed and not stored, so it is re-raised here whenever the enable
      // state is refreshed.
      OnPropertyChanged(nameof(IsDeviceAccessable));
      base.SetEnableDisableControlsState(sender, e);
    }
    #endregion
    #region private functions

    /// <summary>
    /// Sets the math settings for device ID, baudrate and parity.
    /// </summary>
    private void SetParams()
    {
      // When the device is not connected, nothing is written and no message is shown. The command
      // stays clickable regardless.
      if (ModuleEntry.GetSystemDeviceConnectionState() == Nlc.DeviceConnectionStateInfo.Connected)
      {
        // The device ID, baud rate and parity are written as long values. The enum values are sent
        // as their numeric codes.
        _moduleEntry.GetPnDSystem().SystemDevice.WriteObject(lanbenia.pnds.model.od.OdAddress.MODBUSSlaveAddress_x2028_x00.Index, lanbenia.pnds.model.od.OdAddress.MODBUSSlaveAddress_x2028_x00.SubIndex, (long)ModbusRtuSettingsModuleEntry.DeviceID); // in device ID direct mode
        _moduleEntry.GetPnDSystem().SystemDevice.WriteObject(lanbenia.pnds.model.od.OdAddress.MODBUSRTUBaudrate_x202A_x00.Index, lanbenia.pnds.model.od.OdAddress.MODBUSRTUBaudrate_x202A_x00.SubIndex, (long)ModbusRtuSettingsModuleEntry.ModbusRtuBaudrate);
        _moduleEntry.GetPnDSystem().SystemDevice.WriteObject(lanbenia.pnds.model.od.OdAddress.MODBUSRTUParity_x202D_x00.Index, lanbenia.pnds.model.od.OdAddress.MODBUSRTUParity_x202D_x00.SubIndex, (long)ModbusRtuSettingsModuleEntry.Parity);
        // The store entry is written last with the save magic value, so the device persists the
        // three values written just before it.
        _moduleEntry.GetPnDSystem().SystemDevice.WriteObject(lanbenia.pnds.model.od.OdAddress.StoreParameters_Modbus_x1010_x0B.Index, lanbenia.pnds.model.od.OdAddress.StoreParameters_Modbus_x1010_x0B.SubIndex, (long)OdAddress.MagicNumber_SAVE_x65766173);

        // The baud rate is shown as its numeric enum value, and parity is shown by its enum name.
        _dialogMessageService.ShowInfo(string.Format(Resources.UCModbusRtuSettingsViewModel_SetParams_, ModbusRtuSettingsModuleEntry.DeviceID, (int)ModbusRtuSettingsModuleEntry.ModbusRtuBaudrate, ModbusRtuSettingsModuleEntry.Parity), "Set parameters");
      }
    }
    #endregion
  }
}
