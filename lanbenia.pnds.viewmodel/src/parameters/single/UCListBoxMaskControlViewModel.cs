/*
 * Lets the user edit one masked bit field of an object dictionary entry through a list box. The
 * constructor replaces the module entry's data entry with an ObjectDictionaryMaskedListDataEntry.
 * It also picks the hex width used to show the mask from the item's bit length. A selection goes
 * through SelectedDropDownKey into the entry's SelectedValueItem and ValueToSet. Writing converts
 * the selected key to a number, merges it into the last read value through mask and shift, and
 * sends the result to the device. Reading maps the last read value back onto a list item, and
 * property grid edits of mask and shift flow into the entry and back into the module's property
 * rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.parameters.single;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.techbase.general;
using lanbenia.techbase.numeric;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.wpf.dotDialog.interaction;
using Nlc;

namespace lanbenia.pnds.viewmodel.parameters.single {
public partial class UCListBoxMaskControlViewModel : UCBaseOdListViewModel {
    #region constants

    /// <summary>
    /// Puts "0x" in front of the hex digits that the X2, X4 and X8 formats produce, so
    /// OnReadValueCommand can build every key form it compares against.
    /// </summary>
    private const string PrepaddedHexString = "0x{0}";
    private const string formatInt_X8 = "X8";
    private const string formatInt_X4 = "X4";
    private const string formatInt_X2 = "X2";

    #endregion constants

    #region private members

    /// <summary>
    /// Resolved from the global container when the object is built; only the constructor uses it,
    /// to read the item's bit length.
    /// </summary>
    private readonly IObjectDictionaryService _objectDictionaryService =
        IocHandler.Instance.ServiceProvider.GetRequiredService<IObjectDictionaryService>();

    /// <summary>
    /// Backing field of SelectedDropDownKey. UpdateUserSelection assigns it directly so that the
    /// setter does not write ValueToSet back into the entry.
    /// </summary>
    private string _selectedDropDownKey;

    /// <summary>
    /// The toolkit's source generator turns this field into a SelectedDropDownItem property that
    /// raises change notifications; it is kept in step with SelectedDropDownKey.
    /// </summary>
    [ObservableProperty]
    private PnDKeyValuePair _selectedDropDownItem;

    /// <summary>
    ///     holds the value of the device which was read last time
    /// </summary>
    private string _lastReadValue = string.Empty;

    /// <summary>
    /// Stays HEX_32 when the entry is not an object dictionary element or when LoadItem returns
    /// null.
    /// </summary>
    private ODFormatEnum _bitMaskFormat = ODFormatEnum.HEX_32;

    #endregion private members

    #region UIControl-Operations (integration of views)

    /// <summary>
    ///     C'tor
    /// </summary>
    /// <param name="moduleEntry"></param>
    /// <param name="parentViewModel"></param>
    public UCListBoxMaskControlViewModel(ModuleEntry moduleEntry,
        ModuleEntryTreeViewModel parentViewModel) : base(moduleEntry, parentViewModel) {
        // Only object dictionary elements are wrapped; any other entry keeps the DataEntry set by
        // the base class and just gets its properties refreshed.
        if (moduleEntry.DataEntry is IObjectDictionaryElement odEntry) {
            // Detaches the handler from the entry that is about to be replaced, so its changes no
            // longer reach this view model.
            DataEntry.PropertyChanged -= OnDataEntryPropertyChanged;

            // Builds the masked entry from integer readings of the source. The default mask comes
            // from the value type with shift 0 and an empty description, so a plain entry starts
            // with no masking set up.
            var odListDataEntry = new ObjectDictionaryMaskedListDataEntry {
                ListItems = SimpleControlHelper.GetListItems(odEntry),
                Index = odEntry.Index,
                IsSafeValue = odEntry.IsSafeValue,
                LastReadValue = odEntry.GetLastReadValueAsInt(),
                ParentDataEntryName = odEntry.ParentDataEntryName,
                SubIndex = odEntry.SubIndex,
                TemplateValue = odEntry.GetTemplateValueAsInt(),
                Value = odEntry.GetValueAsInt(),
                ValueAsString = odEntry.GetValueAsInt().ToString(),
                Access = odEntry.Access,
                DataEntryType = (odEntry as DataEntryBase).DataEntryType,
                Name = odEntry.Name,
                Unit = (odEntry as DataEntryBase).Unit,
                ValueType = odEntry.ValueType,
                Accessibility = (odEntry as DataEntryBase).Accessibility,
                Editability = (odEntry as DataEntryBase).Editability,
                IsEditable = (odEntry as DataEntryBase).IsEditable,
                IsVisible = (odEntry as DataEntryBase).IsVisible,
                OwnerID = (odEntry as DataEntryBase).OwnerID,
                Owner = (odEntry as DataEntryBase).Owner,
                Parent = (odEntry as DataEntryBase).Parent,
                BitMask = odEntry.ValueType.BitMask(),
                BitMaskDescription = string.Empty,
                BitShift = 0
            };

            // When the source is already masked, its mask, shift, description, pending value,
            // selection, arrangement and sorting replace the defaults, so these settings carry
            // over to the rebuilt entry.
            if (odEntry is ObjectDictionaryMaskedListDataEntry maskedListDataEntry) {
                odListDataEntry.ValueToSet = maskedListDataEntry.ValueToSet;
                odListDataEntry.BitMask = maskedListDataEntry.BitMask;
                odListDataEntry.BitMaskDescription = maskedListDataEntry.BitMaskDescription;
                odListDataEntry.BitShift = maskedListDataEntry.BitShift;
                odListDataEntry.SelectedValueItem = maskedListDataEntry.SelectedValueItem;
                odListDataEntry.ArrangementMethod = maskedListDataEntry.ArrangementMethod;
                odListDataEntry.SortingMethod = maskedListDataEntry.SortingMethod;
            }


            // From here on, the module entry and this view model refer to the same new masked
            // entry.
            moduleEntry.DataEntry = odListDataEntry;
            DataEntry = moduleEntry.DataEntry;

            // Runs before the selection is restored, because the SelectedDropDownKey setter looks
            // the key up in SortedListItems.
            SyncArrangementAndSorting(odListDataEntry);
            if (odListDataEntry.SelectedValueItem != null) {
                SelectedDropDownKey = odListDataEntry.SelectedValueItem.Key;
            }

            // Bit length 8 gives HEX_8, 16 gives HEX_16, and any other length gives HEX_32.
            // BitMaskHexString and the write path both use this width.
            var odItem = _objectDictionaryService.LoadItem(odListDataEntry.Index, odListDataEntry.SubIndex);
            if (odItem != null) {
                if (odItem.BitLength == 8) {
                    _bitMaskFormat = ODFormatEnum.HEX_8;
                }
                else if (odItem.BitLength == 16) {
                    _bitMaskFormat = ODFormatEnum.HEX_16;
                }
                else {
                    _bitMaskFormat = ODFormatEnum.HEX_32;
                }
            }

            // The rebuilt entry takes over the ID of the entry it replaces.
            odListDataEntry.SetID(odEntry.ID);
            _lastReadValue = GetLastReadValue();
            
        }


        // Runs for every entry type, so the property rows are filled even when no wrapping took
        // place.
        RefreshProjectProperties();
    }

    public string SelectedDropDownKey {
        get => _selectedDropDownKey;
        // Finds the first item in SortedListItems with this key and copies it into the entry's
        // selection, ValueToSet and SelectedDropDownItem. For an unknown or null key only the
        // field changes and the entry keeps its previous selection. The notification is raised in
        // both cases.
        set {
            _selectedDropDownKey = value;
            if (DataEntry is ObjectDictionaryMaskedListDataEntry dataEntry) {
                var pnDKeyValuePair =
                    SortedListItems.FirstOrDefault(pair => pair.Key == _selectedDropDownKey);
                if (pnDKeyValuePair != null) {
                    dataEntry.SelectedValueItem = pnDKeyValuePair;
                    dataEntry.ValueToSet = pnDKeyValuePair.Key;
                    SelectedDropDownItem = pnDKeyValuePair;
                }
            }

            OnPropertyChanged(nameof(SelectedDropDownKey));
        }
    }

    /// <summary>
    /// Formats the entry's mask with the width chosen in the constructor, or formats -1 when there
    /// is no masked entry. The uint mask is cast to int first, so masks above int.MaxValue are
    /// passed on as negative numbers.
    /// </summary>
    public string BitMaskHexString {
        get {
            var result = -1;
            if (ModuleEntry?.DataEntry is ObjectDictionaryMaskedListDataEntry dataEntry)
                result = (int)dataEntry.BitMask;

            return ValueConverter.FormatIntValue(result, _bitMaskFormat);
        }
    }

    /// <summary>
    /// Returns 0 when the module entry holds no masked entry.
    /// </summary>
    public int BitShift {
        get {
            var result = 0;
            if (ModuleEntry?.DataEntry is ObjectDictionaryMaskedListDataEntry dataEntry)
                result = dataEntry.BitShift;
            return result;
        }
    }

    #endregion UIControl-Operations (integration of views)

    #region public functions (requesting-/reading-/writing-service)

    /// <summary>
    /// Reloads the key from the entry's current selection without going through the setter. It then
    /// looks the item up again; for an entry that is not masked, the previously stored key is used.
    /// </summary>
    public override void UpdateUserSelection() {
        base.UpdateUserSelection();
        if (DataEntry is ObjectDictionaryMaskedListDataEntry dataEntry) {
            _selectedDropDownKey = dataEntry.SelectedValueItem?.Key;
            OnPropertyChanged(nameof(SelectedDropDownKey));
        }

        SelectedDropDownItem = SortedListItems.FirstOrDefault(pair => pair.Key == _selectedDropDownKey);
    }

    /// <summary>
    ///     handles items to write
    /// </summary>
    public override void OnWriteValueCommand() {
        // Writing is only attempted while the device is connected; otherwise a warning is shown.
        // HasDifference is notified afterwards unless the key conversion failed.
        if (ModuleEntry.GetSystemDeviceConnectionState() == DeviceConnectionStateInfo.Connected) {
            // When the entry is not masked or writing is not allowed, nothing happens and
            // HasDifference is still notified.
            if (DataEntry is ObjectDictionaryMaskedListDataEntry dataEntry)
                if (IsWriteCommandAllowed())
                    if (!TryWriteMaskedValue(dataEntry)) //Error
                        return;
        }
        else {
            MTBNet.ShowWarning(Resources.UCTextBoxViewModel_OnWriteValueCommand_Device_is_not_connected,
                Resources.UCTextBoxViewModel_OnWriteValueCommand_Write_value);
        }

        OnPropertyChanged(nameof(HasDifference));
    }

    /// <summary>
    ///  Handles DropDownMenu data
    /// </summary>
    /// <param name="dataEntry">DataEntry</param>
    /// <returns></returns>
    private bool TryWriteMaskedValue(
        ObjectDictionaryMaskedListDataEntry dataEntry) {
        // With nothing selected, a warning is shown and nothing is written. It still returns true,
        // so the caller goes on to notify HasDifference.
        if (dataEntry.SelectedValueItem == null) {
            MTBNet.ShowWarning(Resources.UCListBoxMaskControlViewModel_OnWriteValueCommand_Invalid_value,
                Resources.UCTextBoxViewModel_OnWriteValueCommand_Write_value);
            return true;
        }

        string targetValueAsString;
        //if Hex or dec
        try {
            // A key starting with the hex prefix is parsed as an unsigned hex number and turned
            // into a decimal string, so "0x0A" becomes "10". Any other key is used as it stands. A
            // parse failure sets InvalidFormat and aborts the write.
            targetValueAsString =
                dataEntry.SelectedValueItem.Key.StartsWith(HexStringPrefix0X)
                    ? Convert.ToUInt32(dataEntry.SelectedValueItem.Key, 16).ToString()
                    : dataEntry.SelectedValueItem.Key;
        }
        catch {
            dataEntry.SetError(PnDErrorType.InvalidFormat);
            return false;
        }

        // The InvalidFormat error is cleared only after the key has converted.
        var targetValueAsInt = dataEntry.ConvertValueFromString(targetValueAsString);
        dataEntry.ClearError(PnDErrorType.InvalidFormat);

        ApplyMaskedWriteValue(dataEntry, targetValueAsInt);
        return true;
    }

    /// <summary>
    /// Merges the selected value into the last read device value. For I8 and I16 the inputs are
    /// first cut to the type width. For other types the target is derived from the key again, and
    /// the targetValue argument is ignored. The mask is parsed again from BitMaskHexString on each
    /// write.
    /// </summary>
    private void ApplyMaskedWriteValue(ObjectDictionaryMaskedListDataEntry dataEntry, int targetValue) {
        var lastReadValue = dataEntry.GetLastReadValueAsInt();
        switch (dataEntry.ValueType) {
            case lanbenia.pnds.model.enums.ObjectEntryDataType.I8:
                // The mask is taken from its displayed hex text, so it is limited to what that
                // text shows.
                dataEntry.BitMask = Convert.ToByte(BitMaskHexString, 16);
                // Keeps only the low byte, so a last read value of -1 becomes 255 before the
                // merge.
                lastReadValue = unchecked((byte)lastReadValue);
                targetValue = unchecked((byte)targetValue);
                dataEntry.BitMask = unchecked((byte)dataEntry.BitMask);
                dataEntry.BitShift = unchecked((byte)dataEntry.BitShift);
                break;
            case lanbenia.pnds.model.enums.ObjectEntryDataType.I16:
                dataEntry.BitMask = Convert.ToUInt16(BitMaskHexString, 16);
                lastReadValue = unchecked((ushort)lastReadValue);
                targetValue = unchecked((ushort)targetValue);
                dataEntry.BitMask = unchecked((ushort)dataEntry.BitMask);
                dataEntry.BitShift = unchecked((ushort)dataEntry.BitShift);
                break;
            default:
                // Reads the mask as a full 32-bit value; for types not listed above the last read
                // value is not narrowed.
                dataEntry.BitMask = Convert.ToUInt32(BitMaskHexString, 16);
                targetValue = SimpleControlHelper.TryToGetIntFromString(dataEntry,
                    dataEntry.SelectedValueItem.Key);
                break;
        }

        // Combines the last read value, viewed as unsigned, with the target through the mask and
        // shift, and stores the result as an int.
        dataEntry.Value =
            (int)BinaryConvertor.ModifyValueWithBitMask(unchecked((uint)lastReadValue), targetValue, dataEntry.BitMask,
                dataEntry.BitShift);


        // Brings the merged value back into the range of the type. For U8, 0x1FF becomes 255; for
        // I8, 200 becomes -56; for I16, 0xFFFF becomes -1.
        switch (dataEntry.ValueType) {
            case lanbenia.pnds.model.enums.ObjectEntryDataType.U8:
            case lanbenia.pnds.model.enums.ObjectEntryDataType.BOOLEAN:
                dataEntry.Value = unchecked((byte)dataEntry.Value);
                break;
            case lanbenia.pnds.model.enums.ObjectEntryDataType.U16:
                dataEntry.Value = unchecked((ushort)dataEntry.Value);
                break;
            case lanbenia.pnds.model.enums.ObjectEntryDataType.I8:
                dataEntry.Value = unchecked((sbyte)dataEntry.Value);
                break;
            case lanbenia.pnds.model.enums.ObjectEntryDataType.I16:
                dataEntry.Value = unchecked((short)dataEntry.Value);
                break;
        }

        // The project is marked as changed before the value is sent to the device.
        ProjectService.HasChanged = true;
        ModuleEntry.GetPnDSystem().SystemDevice.WriteObjectDictionaryElement(dataEntry, dataEntry.Value);
    }

    #endregion public functions (requesting-/reading-/writing-service)

    #region private functions (spontaneous actions)

    /// <summary>
    ///     handles items to read
    /// </summary>
    public override void OnReadValueCommand() {
        if (DataEntry is ObjectDictionaryMaskedListDataEntry dataEntry)
            if (IsReadCommandAllowed()) {
                // No device access happens here: the entry's cached LastReadValue becomes its
                // Value, and the matching list item is then chosen.
                var lastReadValueAsInt = dataEntry.LastReadValue;
                dataEntry.Value = lastReadValueAsInt;
                // Finds the list entry that matches the last read value, in decimal or as "0x" hex
                // padded to 2, 4 or 8 digits. For 10 these are "10", "0x0A", "0x000A" and
                // "0x0000000A". A key must equal one of these forms exactly, and the first hit
                // wins. When nothing matches, the selection and ValueToSet become null.
                PnDKeyValuePair selectedValueItem = dataEntry.ListItems.FirstOrDefault(x =>
                    x.Key == lastReadValueAsInt.ToString()
                    || x.Key == string.Format(PrepaddedHexString, lastReadValueAsInt.ToString(formatInt_X2))
                    || x.Key == string.Format(PrepaddedHexString, lastReadValueAsInt.ToString(formatInt_X4))
                    || x.Key == string.Format(PrepaddedHexString, lastReadValueAsInt.ToString(formatInt_X8)));
                dataEntry.SelectedValueItem = selectedValueItem;
                dataEntry.ValueToSet = selectedValueItem?.Key;
                // The project is marked as changed even when no list item matched.
                ProjectService.HasChanged = true;
            }
    }


    /// <summary>
    /// A new SelectedValueItem on the entry goes through the SelectedDropDownKey setter, which also
    /// writes ValueToSet. A ValueToSet change only refreshes LastReadValue.
    /// </summary>
    protected override void OnListDataEntryPropertyChanged(object sender, PropertyChangedEventArgs e) {
        if (e.PropertyName == nameof(ObjectDictionaryMaskedListDataEntry.SelectedValueItem)) {
            SelectedDropDownKey = (sender as ObjectDictionaryMaskedListDataEntry)?.SelectedValueItem?.Key;
        }
        else if (e.PropertyName == nameof(ObjectDictionaryMaskedListDataEntry.ValueToSet)) {
            OnPropertyChanged(nameof(LastReadValue));
        }
    }

    /// <summary>
    /// The current selected row was changed.
    /// </summary>
    public override void OnCurrentCellChanged(object sender) {
        // TrimStart removes any leading run of '0' and 'x' characters, so "0x00FF" becomes "FF"
        // before it is parsed as hex.
        var hexSymbols = new[] { '0', 'x' };
        base.OnCurrentCellChanged(sender);
        if (sender is PnDKeyValuePair pnpKeyValuePair
            && DataEntry is ObjectDictionaryMaskedListDataEntry dataEntry) {
            // A BitMask row edit is parsed as hex into the entry. If parsing fails, the row is
            // reset to the current mask text and an InvalidCastException is passed to the caller.
            if (EnumHelper.GetDescription(
                    PropertiesType.BitMask) ==
                pnpKeyValuePair.Key) {
                try {
                    if (uint.TryParse(pnpKeyValuePair.Value.TrimStart(hexSymbols), NumberStyles.HexNumber,
                        null, out var result)) {
                        dataEntry.BitMask = result;
                    }
                    else {
                        UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.BitMask),
                            BitMaskHexString);
                        throw new InvalidCastException(
                            Resources
                                .Led8ActualValuesControlViewModel_OnCurrentCellChanged_Invalid_format__Please_use_HEX_formating_);
                    }
                }
                catch (OverflowException ex) {
                    MTBNet.ShowError(ex.Message, "Unexpected error");
                }

                OnPropertyChanged(nameof(LastReadValue));
            }

            if (EnumHelper.GetDescription(
                    PropertiesType.BitShift) ==
                pnpKeyValuePair.Key) {
                // A BitShift row edit must be a decimal integer. If it is not, the row is reset to
                // the current shift and an InvalidCastException is passed to the caller.
                if (int.TryParse(pnpKeyValuePair.Value, out var bitShift)) {
                    dataEntry.BitShift = bitShift;
                    OnPropertyChanged(nameof(BitShift));
                    OnPropertyChanged(nameof(LastReadValue));
                }
                else {
                    UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.BitShift),
                        dataEntry.BitShift.ToString());
                    throw new InvalidCastException(
                        Resources
                            .Led8ActualValuesControlViewModel_OnCurrentCellChanged_Invalid_format__Please_use_DEC_formating_);
                }
            }

            // A Value row edit changes nothing here; it only refreshes LastReadValue.
            if (EnumHelper.GetDescription(
                    PropertiesType.Value) ==
                pnpKeyValuePair.Key)
            {
                OnPropertyChanged(nameof(LastReadValue));
            }

            // Rewrites the BitMask and BitShift rows from the entry, so an accepted edit such as
            // "ff" is shown again in the formatted hex width.
            RefreshProjectProperties();
        }
    }


    #endregion private functions (spontaneous actions)

    #region Context

    /// <summary>
    /// For a masked entry, fills the BitMask, BitShift and BitMaskDescription rows from the entry
    /// and removes the EntryRange row. The base class fills the remaining rows first.
    /// </summary>
    public override void RefreshProjectProperties()
    {
        base.RefreshProjectProperties();
        if (DataEntry is ObjectDictionaryMaskedListDataEntry dataEntry) {
            UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.BitMask),
                BitMaskHexString);
            UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.BitShift),
                BitShift.ToString());
            UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.BitMaskDescription),
                dataEntry.BitMaskDescription.ToString());

            // gesetzte Werte EntryRange entfernen / kill set values EntryRange 
            ModuleEntry.Properties.Remove(
                ModuleEntry.Properties.FirstOrDefault(x => x.Key ==
                                                           EnumHelper.GetDescription(
                                                               PropertiesType
                                                                   .EntryRange)));
        }

        // These notifications are raised whether or not the entry is masked.
        OnPropertyChanged(nameof(BitMaskHexString));
        OnPropertyChanged(nameof(BitShift));
        OnPropertyChanged(nameof(Description));

    }

    #endregion Contex
}
}
