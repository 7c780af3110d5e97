/*
 * Edits the CAN node ID and baud rate stored on a CanSettingsModuleEntry and writes them to the
 * linked device. The constructor seeds the backing fields from the entry. Each setter writes its
 * change straight back to the entry, so the entry always holds the current choice.
 * IsDeviceAccessable is recomputed from the system device's connection state at construction and
 * whenever SetEnableDisableControlsState runs. The SetParameters command works only on a connected
 * device: it maps the chosen baud rate to a device code, then writes node ID, baud code and the
 * store request in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.od;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.services.nanolib.enums;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.parameters.connection
{
     public class UCCanSettingsViewModel : UCBaseViewModel
     {
          private readonly lanbenia.wpfbase.dialogs.IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<lanbenia.wpfbase.dialogs.IDialogMessage>();
          private bool isDeviceAccessable;
          private int selectedBaudrate;
          private uint deviceID;

          /// <summary>
          /// Values are assigned through the property setters, so they are copied back into the
          /// same entry and PropertyChanged is raised once each during construction.
          /// </summary>
          public UCCanSettingsViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel)
               : base(moduleEntry, parentViewModel)
          {
               DeviceID = (ModuleEntry as CanSettingsModuleEntry).DeviceID;
               SelectedBaudrate = (int) (ModuleEntry as CanSettingsModuleEntry).CanBusBaudrate;
               // Only the Connected state counts as accessible; every other connection state
               // disables the controls.
               IsDeviceAccessable = ModuleEntry.GetSystemDeviceConnectionState() == Nlc.DeviceConnectionStateInfo.Connected;
          }

          #region IsDeviceAccessable
          public bool IsDeviceAccessable
          {
               get
               {
                    return isDeviceAccessable;
               }
               set
               {
                    isDeviceAccessable = value;
                    OnPropertyChanged(nameof(IsDeviceAccessable));
               }
          }

          public uint DeviceID
          {
               get
               {
                    return deviceID;
               }
               set
               {
                    // The field is updated before the entry, so the getter and the entry agree by
                    // the time listeners get the notification.
                    deviceID = value;
                    (base.ModuleEntry as CanSettingsModuleEntry).DeviceID = deviceID;
                    OnPropertyChanged(nameof(DeviceID));
               }
          }

          public int SelectedBaudrate
          {
               get
               {
                    return selectedBaudrate;
               }
               set
               {
                    // The int from the view is cast back to the enum, so the binding must supply
                    // the numeric value of a CanBusBaudrate member.
                    selectedBaudrate = value;
                    (base.ModuleEntry as CanSettingsModuleEntry).CanBusBaudrate = (CanBusBaudrate) selectedBaudrate;
                    OnPropertyChanged(nameof (SelectedBaudrate));
               }
          }

          public IEnumerable<CanBusBaudrate> CanBusBaudrates
          {
               get
               {
                    // Lists every CanBusBaudrate member, sorted by underlying value, to fill the
                    // baud rate selection.
                    return Enum.GetValues(typeof(CanBusBaudrate)).Cast<CanBusBaudrate>();
               }
          }
          #endregion

          #region Commands
          public ICommand SetParameters
          {
               get
               {
                    // Each get builds a new RelayCommand with no CanExecute, so SetParams checks
                    // the connection itself.
                    return new RelayCommand(SetParams);
               }
          }
          #endregion

          #region UI-Controller
          public override void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e)
          {
               if (ModuleEntry != null)
               {
                    // Keeps the enable state in step with the device before the base class updates
                    // its own controls.
                    IsDeviceAccessable = ModuleEntry.GetSystemDeviceConnectionState() == Nlc.DeviceConnectionStateInfo.Connected;
               }

               base.SetEnableDisableControlsState(sender, e);
          }
          #endregion

          #region Protected override methods
          protected override void SetModuleEntry(ModuleEntry newModuleEntry)
          {
               // The explicit cast throws InvalidCastException for any other entry type, so this
               // view model only accepts CAN settings entries.
               base.SetModuleEntry((CanSettingsModuleEntry)newModuleEntry);
          }
          #endregion

          #region Private methods
          private void SetParams()
          {
               // When the device is not connected nothing is written and no dialog is shown.
               if (ModuleEntry.GetSystemDeviceConnectionState() == Nlc.DeviceConnectionStateInfo.Connected)
               {
                    // The switch starts from 136, so an enum value without a case falls back to
                    // the same code as Baudrate_1M.
                    int baudrateCode = 136;
                    switch ((ModuleEntry as CanSettingsModuleEntry).CanBusBaudrate)
                    {
                         case CanBusBaudrate.Baudrate_20K:
                              baudrateCode = 129;
                              break;
                         case CanBusBaudrate.Baudrate_50K:
                              baudrateCode = 130;
                              break;
                         case CanBusBaudrate.Baudrate_125K:
                              baudrateCode = 131;
                              break;
                         case CanBusBaudrate.Baudrate_250K:
                              baudrateCode = 132;
                              break;
                         case CanBusBaudrate.Baudrate_500K:
                              baudrateCode = 133;
                              break;
                         case CanBusBaudrate.Baudrate_1M:
                              baudrateCode = 136;
                              break;
                    }

                    // Device ID
                    ModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.CANopenNodeID_x2009_x00.Index,
                         OdAddress.CANopenNodeID_x2009_x00.SubIndex, Convert.ToInt32((ModuleEntry as CanSettingsModuleEntry).DeviceID));
                    // Baudrate
                    ModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.CANopenBaudrate_x2005_x00.Index,
                         OdAddress.CANopenBaudrate_x2005_x00.SubIndex, baudrateCode);
                    // Save settings
                    ModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.StoreParameters_CAN_x1010_x0A.Index,
                              OdAddress.StoreParameters_CAN_x1010_x0A.SubIndex, OdAddress.MagicNumber_SAVE_x65766173);
                    // The dialog shows the numeric code rather than the enum name; for example,
                    // Baudrate_250K is reported as 132.
                    _dialogMessageService.ShowInfo($"The device new parameters are: \r\nID: {(ModuleEntry as CanSettingsModuleEntry).DeviceID}\r\nBaudrate: {baudrateCode}", "Set parameters");
               }
          }
          #endregion
     }
}
