/*
 * Presents one bit of an object dictionary element as a toggle with its own labels, help text and
 * property list. The constructor turns a plain element entry into a bit entry and fills its
 * description and labels from the help parser. Toggling sets the entry's Value to 0 or 1. Writing
 * reads the whole element from the device, merges the bit in and writes it back. Reading takes the
 * bit from the stored last read value. Property-grid edits reload help data through the shared
 * parser, push the results back with RefreshProjectProperties, and set ProjectService.HasChanged.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.help;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.techbase.general;
using lanbenia.techbase.numeric;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.parameters.single;

public class UCBitControlViewModel : UCBaseOdViewModel, IWriteValue
{
    /// <summary>
    /// Holds the keys of the last help load in Index, SubIndex and BitIndex. LoadChmData sets these
    /// keys, and the constructor and OnCurrentCellChanged then read the parsed description and
    /// labels from the parser.
    /// </summary>
    private readonly IHelpBitParser _chmBitParser;
    /// <summary>
    /// Backing field for ToggleBitIsChecked. It is set from Value == 1 in
    /// ToggleBitButtonLabelState.
    /// </summary>
    private bool toggleBitIsChecked;

    /// <summary>
    /// An entry that is already a bit entry is kept unchanged; any other element is replaced by a
    /// bit entry copied from it.
    /// </summary>
    public UCBitControlViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) : base(moduleEntry, parentViewModel)
    {
        // Every entry needs the help parser, also one that already is a bit entry: a new bit
        // number in the property list loads its help text.
        _chmBitParser = IocHandler.Instance.ServiceProvider.GetRequiredService<IHelpBitParser>();
        // The element must also be a DataEntryBase: otherwise the "as DataEntryBase" casts give
        // null and the property reads in the initializer throw.
        if (moduleEntry.DataEntry is not ObjectDictionaryBitDataEntry)
            if (moduleEntry.DataEntry is IObjectDictionaryElement dataEntryBase)
            {
                // Help is parsed for bit 0 of the element, and the parser's BitIndex and labels
                // then feed the new entry.
                LoadChmData(dataEntryBase.Index, dataEntryBase.SubIndex, 0);
                // The handler is removed from the entry that is about to be replaced, so changes
                // on the old object no longer reach this view model.
                DataEntry.PropertyChanged -= OnDataEntryPropertyChanged;
                // When the help has no true or false label, the common TRUE/FALSE resource text is
                // used, so both labels are never empty after conversion.
                ObjectDictionaryBitDataEntry objectDictionaryBitDataEntry = new()
                {
                    Index = dataEntryBase.Index,
                    IsSafeValue = dataEntryBase.IsSafeValue,
                    LastReadValue = dataEntryBase.GetLastReadValueAsInt(),
                    ParentDataEntryName = dataEntryBase.ParentDataEntryName,
                    SubIndex = dataEntryBase.SubIndex,
                    TemplateValue = dataEntryBase.GetTemplateValueAsInt(),
                    Value = dataEntryBase.GetValueAsInt(),
                    ValueAsString = dataEntryBase.GetValueAsString(),
                    Access = dataEntryBase.Access,
                    DataEntryType = (dataEntryBase as DataEntryBase).DataEntryType,
                    Name = dataEntryBase.Name,
                    Unit = (dataEntryBase as DataEntryBase).Unit,
                    ValueType = dataEntryBase.ValueType,
                    Accessibility = (dataEntryBase as DataEntryBase).Accessibility,
                    Editability = (dataEntryBase as DataEntryBase).Editability,
                    IsEditable = dataEntryBase.IsEditable,
                    IsVisible = (dataEntryBase as DataEntryBase).IsVisible,
                    OwnerID = (dataEntryBase as DataEntryBase).OwnerID,
                    Parent = (dataEntryBase as DataEntryBase).Parent,
                    BitDescription = _chmBitParser.BitDescription,
                    BitIndex = _chmBitParser.BitIndex,
                    FalseBitLabel = string.IsNullOrEmpty(_chmBitParser.FalseBitLabel) ? lanbenia.pnds.core.Properties.Resources.common_FALSE_ : _chmBitParser.FalseBitLabel,
                    TrueBitLabel = string.IsNullOrEmpty(_chmBitParser.TrueBitLabel) ? lanbenia.pnds.core.Properties.Resources.common_TRUE_ : _chmBitParser.TrueBitLabel
                };
                // SetID copies the old entry's ID, so the replacement keeps the same identity as
                // the element it stands for.
                objectDictionaryBitDataEntry.SetID(dataEntryBase.ID);
                moduleEntry.DataEntry = objectDictionaryBitDataEntry;
                ModuleEntry = moduleEntry;
            }

        // These calls derive the last-read label, the checked state and the property list from the
        // bit entry. For an entry that is neither a bit entry nor an element, the first two calls
        // do nothing.
        ToggleLastReadValueLabel();
        ToggleBitButtonLabelState();
        RefreshProjectProperties();
    }



    /// <summary>
    /// The text follows the checked state: checked shows TrueBitLabel and unchecked shows
    /// FalseBitLabel. A non-bit entry gets a fixed resource text.
    /// </summary>
    public string ToggleButtonLabel
    {
        get
        {
            if (DataEntry is ObjectDictionaryBitDataEntry dataEntryBase)
            {
                if (ToggleBitIsChecked == false)
                    return dataEntryBase.FalseBitLabel;
                return dataEntryBase.TrueBitLabel;
            }

            return lanbenia.pnds.viewmodel.Properties.Resources.UCBitControlViewModel_ToggleButtonLabel_Bit___FALSE;
        }
    }

    public bool ToggleBitIsChecked
    {
        get => toggleBitIsChecked;
        set
        {
            toggleBitIsChecked = value;

            OnPropertyChanged(nameof(ToggleBitIsChecked));
        }
    }


    /// <summary>
    /// For a non-bit entry this stays empty. Otherwise it formats name, hex index, hex subindex and
    /// bit index into one header.
    /// </summary>
    public override string EntryName
    {
        get
        {
            string entryHeader = string.Empty;
            if (DataEntry is ObjectDictionaryBitDataEntry dataEntryBase)
                entryHeader = string.Format(lanbenia.pnds.viewmodel.Properties.Resources.UCBitControlViewModel_EntryName__0____1_____2___Bit_____3_,
                    dataEntryBase.Name, dataEntryBase.IndexAsHex, dataEntryBase.SubindexAsHex, dataEntryBase.BitIndex);
            return entryHeader;
        }
    }

    /// <summary>
    /// A difference is only reported while connected. It compares label texts, not numbers: with
    /// Value 1, TrueBitLabel "On" and a last read bit of 0 shown as "Off", the labels differ and
    /// the result is true.
    /// </summary>
    public override bool HasDifference
    {
        get
        {
            if (IsSystemConnected && _dataEntryBase != null)
            {
                if (_dataEntryBase is ObjectDictionaryBitDataEntry dataEntryBase)
                    if (ToggleButtonLabel != dataEntryBase.LastReadBitValue)
                        return true;
            }
            else
            {
                return false;
            }

            return false;
        }
    }

    /// <summary>
    /// Each read of the property creates a new command instance.
    /// </summary>
    public RelayCommand<object> ToggleBitCommand => new(OnToggleBitCommand);

    public RelayCommand? WriteValueCommand => new(OnWriteValueCommand);

    /// <summary>
    /// ParseHelp runs after all three keys are set. Callers read BitDescription, BitIndex and the
    /// labels from the parser only after this call.
    /// </summary>
    private void LoadChmData(ushort index, byte subIndex, byte bitNumber)
    {
        _chmBitParser.Index = index;
        _chmBitParser.SubIndex = subIndex;
        _chmBitParser.BitIndex = bitNumber;
        _chmBitParser.ParseHelp();
    }

    /// <summary>
    /// The state is unboxed to bool, so a null or non-bool argument throws. Value becomes 1 or 0,
    /// and the label and checked state follow.
    /// </summary>
    private void OnToggleBitCommand(object state)
    {
        if (DataEntry is ObjectDictionaryBitDataEntry dataEntryBase)
        {
            dataEntryBase.Value = (bool)state ? 1 : 0;
            ProjectService.HasChanged = true;
            ToggleBitButtonLabelState();
        }
    }

    /// <summary>
    /// Nothing is written and HasChanged is left alone when the device is not connected; only a
    /// warning is shown.
    /// </summary>
    public void OnWriteValueCommand()
    {
        if (ModuleEntry.GetSystemDeviceConnectionState() == Nlc.DeviceConnectionStateInfo.Connected)
        {
            if (DataEntry is ObjectDictionaryBitDataEntry dataEntryBase)
                if (IsWriteCommandAllowed())
                {
                    // The whole element is read first, so the other bits keep their device values.
                    // Only the bit at BitIndex is changed.
                    var deviceValue = (int)ModuleEntry.GetPnDSystem().SystemDevice.ReadObject(dataEntryBase.Index, dataEntryBase.SubIndex);
                    var valueAsInt = deviceValue;
                    // Example: device value 0x0A with BitIndex 0 and Value 1 gives 0x0B. With
                    // BitIndex 3 and Value 0 it gives 0x02. BitIndex 31 touches the sign bit of
                    // the int.
                    if (dataEntryBase.Value == 1)
                        valueAsInt = valueAsInt | (0x1 << dataEntryBase.BitIndex);
                    else
                        valueAsInt = valueAsInt & ~(1 << dataEntryBase.BitIndex);

                    // The write is skipped when the merged value equals the value just read from the
                    // device, so a bit the device already holds causes no device traffic; the
                    // project is still marked changed.
                    if (deviceValue != valueAsInt)
                        ModuleEntry.GetPnDSystem().SystemDevice.WriteObjectDictionaryElement(dataEntryBase, valueAsInt);
                    ProjectService.HasChanged = true;
                }
        }
        else
        {
            wpfDialog.ShowWarning(lanbenia.pnds.viewmodel.Properties.Resources.UCTextBoxViewModel_OnWriteValueCommand_Device_is_not_connected, lanbenia.pnds.viewmodel.Properties.Resources.UCTextBoxViewModel_OnWriteValueCommand_Write_value);
        }
    }

    /// <summary>
    ///     Diese Methode ließt einen Wert aus.
    /// </summary>
    public void OnReadValueCommand()
    {
        // The device is not queried here. The bit is taken from LastReadValue, which is already
        // stored: for example, LastReadValue 6 with BitIndex 1 gives Value 1.
        if (DataEntry is ObjectDictionaryBitDataEntry dataEntryBase)
            if (IsReadCommandAllowed())
            {
                if (BinaryConvertor.GetBit((uint)dataEntryBase.LastReadValue, (byte)dataEntryBase.BitIndex))
                    dataEntryBase.Value = 1;
                else
                    dataEntryBase.Value = 0;

                ToggleLastReadValueLabel();
                ToggleBitButtonLabelState();
                // Both properties are raised explicitly, so bindings refresh even when the checked
                // state did not change.
                OnPropertyChanged(nameof(ToggleBitIsChecked));
                OnPropertyChanged(nameof(ToggleButtonLabel));
                ProjectService.HasChanged = true;
            }
    }

    /// <summary>
    /// The stored last read bit is turned into label text in LastReadBitValue, which HasDifference
    /// compares against ToggleButtonLabel.
    /// </summary>
    private void ToggleLastReadValueLabel()
    {
        if (DataEntry is ObjectDictionaryBitDataEntry dataEntry)
        {
            bool bit = BinaryConvertor.GetBit((uint)dataEntry.LastReadValue, (byte)dataEntry.BitIndex);
            dataEntry.LastReadBitValue = bit ? dataEntry.TrueBitLabel : dataEntry.FalseBitLabel;
        }
    }

    /// <summary>
    /// Only Value == 1 counts as checked, so any other value, 2 for example, shows as unchecked
    /// with FalseBitLabel.
    /// </summary>
    private void ToggleBitButtonLabelState()
    {
        if (DataEntry is ObjectDictionaryBitDataEntry dataEntry)
        {
            ToggleBitIsChecked = dataEntry.Value == 1;
            OnPropertyChanged(nameof(ToggleButtonLabel));
        }
    }

    /// <summary>
    /// The second argument is a mask, not a bit number: TurnBitOn(4, 1) returns 5.
    /// </summary>
    public static int TurnBitOn(int value, int bitToTurnOn)
    {
        return value | bitToTurnOn;
    }


    /// <summary>
    /// Also takes a mask: TurnBitOff(5, 4) returns 1.
    /// </summary>
    public static int TurnBitOff(int value, int bitToTurnOff)
    {
        return value & ~bitToTurnOff;
    }

    /// <summary>
    /// The base handler runs first. After it, the last-read label and toggle state are kept in step
    /// with the entry's LastReadValue and Value, but only while the entry is a bit entry.
    /// </summary>
    protected override void OnDataEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.OnDataEntryPropertyChanged(sender, e);
        switch (e.PropertyName)
        {
            case nameof(ObjectDictionaryDataEntry<int>.LastReadValue) when DataEntry is ObjectDictionaryBitDataEntry:
                ToggleLastReadValueLabel();

                break;

            case nameof(ObjectDictionaryDataEntry<int>.Value) when DataEntry is ObjectDictionaryBitDataEntry:
                ToggleBitButtonLabelState();
                break;
        }
    }

    /// <summary>
    /// Marks the value as safe and raises IsSafeValue and the button label for the bindings.
    /// OnUnValidationCheckCommand mirrors it with false.
    /// </summary>
    public void OnValidationCheckCommand()
    {
        IsSafeValue = true;
        ToggleLastReadValueLabel();

        OnPropertyChanged(nameof(IsSafeValue));
        OnPropertyChanged(nameof(ToggleButtonLabel));
    }

    public void OnUnValidationCheckCommand()
    {
        IsSafeValue = false;
        ToggleLastReadValueLabel();
        OnPropertyChanged(nameof(IsSafeValue));
        OnPropertyChanged(nameof(ToggleButtonLabel));
    }

    public override void OnCurrentCellChanged(object sender)
    {
        base.OnCurrentCellChanged(sender);

        PnDKeyValuePair? item = sender as PnDKeyValuePair;
        ObjectDictionaryBitDataEntry objectDictionaryBitDataEntryCache = DataEntry as ObjectDictionaryBitDataEntry;
        ObjectDictionaryBitDataEntry objectDictionaryBitDataEntry = DataEntry as ObjectDictionaryBitDataEntry;
        if (objectDictionaryBitDataEntry != objectDictionaryBitDataEntryCache)
        {
            if (objectDictionaryBitDataEntry.Index != _chmBitParser.Index || objectDictionaryBitDataEntry.SubIndex != _chmBitParser.SubIndex)
            {
                LoadChmData(objectDictionaryBitDataEntry.Index, objectDictionaryBitDataEntry.SubIndex, (byte)objectDictionaryBitDataEntry.BitIndex);
                if (!string.IsNullOrEmpty(_chmBitParser.BitDescription))
                    (objectDictionaryBitDataEntry).BitDescription = _chmBitParser.BitDescription;
                if (!string.IsNullOrEmpty(_chmBitParser.TrueBitLabel))
                    (objectDictionaryBitDataEntry).TrueBitLabel = _chmBitParser.TrueBitLabel;
                if (!string.IsNullOrEmpty(_chmBitParser.FalseBitLabel))
                    (objectDictionaryBitDataEntry).FalseBitLabel = _chmBitParser.FalseBitLabel;

                RefreshProjectProperties();
            }
        }
        else if (PropertiesType.BitIndex.GetDescription() == item.Key)
        {
            // The cell text is parsed with the invariant culture. A change is accepted only when
            // it differs from the current bit and lies in 0..31, so "32" is ignored, while "3"
            // with current bit 0 reloads help for bit 3.
            int value = Convert.ToInt32(item.Value, System.Globalization.CultureInfo.InvariantCulture);
            if (objectDictionaryBitDataEntry.BitIndex != value && value >= 0 && value < 32)
            {

                LoadChmData(objectDictionaryBitDataEntry.Index, objectDictionaryBitDataEntry.SubIndex, (byte)value);
                // Parsed texts replace the current labels only when they are non-empty, so labels
                // the user set earlier survive a bit change that has no help text.
                if (!string.IsNullOrEmpty(_chmBitParser.BitDescription))
                    (objectDictionaryBitDataEntry).BitDescription = _chmBitParser.BitDescription;
                if (!string.IsNullOrEmpty(_chmBitParser.TrueBitLabel))
                    (objectDictionaryBitDataEntry).TrueBitLabel = _chmBitParser.TrueBitLabel;
                if (!string.IsNullOrEmpty(_chmBitParser.FalseBitLabel))
                    (objectDictionaryBitDataEntry).FalseBitLabel = _chmBitParser.FalseBitLabel;

                // The bit index is taken back from the parser after parsing, and EntryName is
                // raised because the header contains the bit index.
                objectDictionaryBitDataEntry.BitIndex = (byte)_chmBitParser.BitIndex;
                ProjectService.HasChanged = true;
                OnPropertyChanged(nameof(EntryName));
                RefreshProjectProperties();
            }
        }
        else if (PropertiesType.Description.GetDescription() == item.Key)
        {
            // Each text edit is stored, and the project marked changed, only when the value
            // actually differs, so re-committing the same text leaves HasChanged alone.
            if (objectDictionaryBitDataEntry.BitDescription != item.Value)
            {
                objectDictionaryBitDataEntry.BitDescription = item.Value;

                ProjectService.HasChanged = true;
                OnPropertyChanged(nameof(Description));
            }
        }
        else if (PropertiesType.FalseBitLabel.GetDescription() == item.Key)
        {
            if (objectDictionaryBitDataEntry.FalseBitLabel != item.Value)
            {
                objectDictionaryBitDataEntry.FalseBitLabel = item.Value;

                ProjectService.HasChanged = true;
            }
        }
        else if (PropertiesType.TrueBitLabel.GetDescription() == item.Key)
        {
            if (objectDictionaryBitDataEntry.TrueBitLabel != item.Value)
            {
                objectDictionaryBitDataEntry.TrueBitLabel = item.Value;

                ProjectService.HasChanged = true;
            }
        }

        // These refreshes run after every cell change, including keys none of the branches above
        // handle.
        ToggleLastReadValueLabel();
        ToggleBitButtonLabelState();
        RefreshProjectProperties();
    }

    /// <summary>
    ///     Aktualisiert die Eigenschaftenliste des Moduleintry mit den neuesten Werten.
    /// </summary>
    public override void RefreshProjectProperties()
    {
        // The base rows are filled first and the bit-specific rows overwrite or add to them. This
        // order lets the same keys, such as Description, show bit data instead of element data.
        base.RefreshProjectProperties();
        if (DataEntry is ObjectDictionaryBitDataEntry objectDictionaryBitDataEntry)
        {

            UpdatePropertyValueByKey(PropertiesType.Description.GetDescription(), objectDictionaryBitDataEntry.BitDescription);
            UpdatePropertyValueByKey(PropertiesType.Name.GetDescription(), DataEntry.Name);
            UpdatePropertyValueByKey(PropertiesType.Index.GetDescription(), objectDictionaryBitDataEntry.IndexAsHex);
            UpdatePropertyValueByKey(PropertiesType.Subindex.GetDescription(), objectDictionaryBitDataEntry.SubindexAsHex);
            UpdatePropertyValueByKey(PropertiesType.ValueType.GetDescription(), DataEntry.ValueType.ToString());
            UpdatePropertyValueByKey(PropertiesType.HelpTopicIndex.GetDescription(), ModuleEntry.HelpTopicIndex);
            UpdatePropertyValueByKey(PropertiesType.AutoRefresh.GetDescription(), ModuleEntry.AutoRefresh.ToString());
            UpdatePropertyValueByKey(PropertiesType.Accessibility.GetDescription(), ModuleEntry.Accessibility.GetDescription());
            UpdatePropertyValueByKey(PropertiesType.Editability.GetDescription(), ModuleEntry.Editability.GetDescription());

            // The bit index is written with the invariant culture, matching the invariant parse in
            // OnCurrentCellChanged.
            UpdatePropertyValueByKey(PropertiesType.BitIndex.GetDescription(), objectDictionaryBitDataEntry.BitIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
            UpdatePropertyValueByKey(PropertiesType.TrueBitLabel.GetDescription(), objectDictionaryBitDataEntry.TrueBitLabel);
            UpdatePropertyValueByKey(PropertiesType.FalseBitLabel.GetDescription(), objectDictionaryBitDataEntry.FalseBitLabel);

            // The IsSafeValue row is taken out of the list for bit entries after every refresh,
            // because the base refresh runs again each time.
            ModuleEntry.Properties.Remove(ModuleEntry.Properties.FirstOrDefault(x =>
                x.Key == PropertiesType.IsSafeValue.GetDescription()));
        }
    }
}
