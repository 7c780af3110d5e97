/*
 * Drives an editable text-box parameter. Writing sends the element's current value to the
 * connected device, reading calls LastReadToValue on the element, and two commands toggle
 * IsSafeValue. A permitted read marks the project as changed, as does a write that passes the
 * connection and permission checks. A write attempted while the device is not connected only shows
 * a warning.
 */
using CommunityToolkit.Mvvm.Input;
using Nlc;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.Properties;

namespace lanbenia.pnds.viewmodel.parameters.single
{
    public class UCTextBoxViewModel : UCBaseOdViewModel, IWriteValue
    {
        public UCTextBoxViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) : base(moduleEntry,
            parentViewModel)
        {
        }

        /// <summary>
        /// The expression body creates a new RelayCommand on each read of the property, each bound
        /// to OnWriteValueCommand.
        /// </summary>
        public RelayCommand WriteValueCommand => new(OnWriteValueCommand);

        public void OnWriteValueCommand()
        {
            // Connection is checked first, so a disconnected device gets the warning even when the
            // entry could not be written anyway.
            if (ModuleEntry.GetSystemDeviceConnectionState() == DeviceConnectionStateInfo.Connected)
            {
                if (DataEntry is IObjectDictionaryElement objectDictionaryElement && IsWriteCommandAllowed())
                {
                    // The project is flagged as changed before the device write is issued.
                    ProjectService.HasChanged = true;
                    // Byte-array entries are written as raw bytes; all other elements go through
                    // GetValueAsInt and are widened to long for the write call.
                    if (objectDictionaryElement is ObjectDictionaryDataEntry<byte[]>)
                    {
                        var value = (objectDictionaryElement as ObjectDictionaryDataEntry<byte[]>).Value;
                        ModuleEntry.GetPnDSystem().SystemDevice.WriteObjectDictionaryElement(objectDictionaryElement,
                            value);
                    }
                    else
                    {
                        var value = objectDictionaryElement.GetValueAsInt();
                        ModuleEntry.GetPnDSystem().SystemDevice.WriteObjectDictionaryElement(objectDictionaryElement,
                            (long)value);
                    }
                }
            }
            else
            {
                wpfDialog.ShowWarning(Resources.UCTextBoxViewModel_OnWriteValueCommand_Device_is_not_connected,
                    Resources.UCTextBoxViewModel_OnWriteValueCommand_Write_value);
            }
        }

        public void OnReadValueCommand()
        {
            // The read is silently skipped when the entry is not an object dictionary element or
            // reading is not allowed.
            if (DataEntry is IObjectDictionaryElement objectDictionaryElement && IsReadCommandAllowed())
            {
                objectDictionaryElement.LastReadToValue();
                ProjectService.HasChanged = true;
            }
        }

        public void OnValidationCheckCommand()
        {
            IsSafeValue = true;
        }

        public void OnUnValidationCheckCommand()
        {
            IsSafeValue = false;
        }
    }
}
