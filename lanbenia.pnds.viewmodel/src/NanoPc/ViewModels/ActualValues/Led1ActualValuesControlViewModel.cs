/*
 * Provides a view model for a monitoring control that shows a single bit of an object dictionary
 * entry. The constructor swaps the module entry's data entry for a masked-bit copy, loads help
 * text through a shared bit parser, and sets up a finish command that raises CloseRequested. Edits
 * in the property grid arrive through OnCurrentCellChanged. A bit number edit is checked against
 * the entry's bit length, then the bit description is reloaded from help and written back into the
 * property rows. RefreshProjectProperties keeps the bit number and description rows in step with
 * the data entry.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.help;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.viewmodel.modules.monitoring;
using lanbenia.techbase.general;
using lanbenia.techbase.interfaces;
using lanbenia.wpfbase.commands;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using ActualBaseControlsViewModel = lanbenia.pnds.viewmodel.modules.monitoring.ActualBaseControlsViewModel;
using DataEntryBase = lanbenia.pnds.service.tree.dataentries.DataEntryBase;
using ModuleEntry = lanbenia.pnds.service.tree.ModuleEntry;

namespace NanoPc.ViewModels.ActualValues;

public class Led1ActualValuesControlViewModel : ActualBaseControlsViewModel, IDialogRequestClose
{
    #region Constructors

    public Led1ActualValuesControlViewModel(ModuleEntry moduleEntry)
        : base(moduleEntry)
    {
        // The masked copy and the help lookup happen only for object dictionary elements. Any
        // other data entry is left as it is.
        if (moduleEntry.DataEntry is IObjectDictionaryElement element)
        {
            _chmBitParser = IocHandler.Instance.ServiceProvider.GetRequiredService<IHelpBitParser>();
            // This first parse uses the default bit 0, because the real bit number is not known
            // until the copy below is built.
            LoadChmData(element.Index, element.SubIndex);

            // Detaches the change handler from DataEntry before the module entry is given its new
            // masked copy.
            DataEntry.PropertyChanged -= OnDataEntryPropertyChanged;

            // Copies the element's fields into a fresh masked entry. BitNumber starts at 0 and is
            // overwritten below when the source already carries one.
            var maskedDataEntry = new ObjectDictionaryMaskedBitDataEntry
            {
                Index = element.Index,
                IsSafeValue = element.IsSafeValue,
                LastReadValue = element.GetLastReadValueAsInt(),
                ParentDataEntryName = element.ParentDataEntryName,
                SubIndex = element.SubIndex,
                TemplateValue = element.GetTemplateValueAsInt(),
                Value = element.GetValueAsInt(),
                ValueAsString = element.GetValueAsString(),
                Access = element.Access,
                DataEntryType = ((DataEntryBase)element).DataEntryType,
                Name = element.Name,
                Unit = ((DataEntryBase)element).Unit,
                ValueType = element.ValueType,
                Accessibility = ((DataEntryBase)element).Accessibility,
                Editability = ((DataEntryBase)element).Editability,
                IsEditable = element.IsEditable,
                IsVisible = ((DataEntryBase)element).IsVisible,
                OwnerID = ((DataEntryBase)element).OwnerID,
                Parent = ((DataEntryBase)element).Parent,
                BitNumber = 0
            };

            // An entry that is already masked keeps its bit. For example, bit 5 stays bit 5
            // instead of falling back to 0.
            if (moduleEntry.DataEntry is ObjectDictionaryMaskedBitDataEntry moduleElement)
            {
                maskedDataEntry.BitNumber = moduleElement.BitNumber;
            }

            // The ID is set through SetID rather than in the initializer.
            maskedDataEntry.SetID(element.ID);
            moduleEntry.DataEntry = maskedDataEntry;

            // Assigns the module entry again so the base class works on the entry that now holds
            // the masked copy.
            ModuleEntry = moduleEntry;
        }

        // The command ignores its parameter and always asks the dialog to close with a result of
        // true.
        FinishCommand = new ActionDlgCommand(_ =>
        {
            CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(true));
        });

        RefreshProjectProperties();
    }

    #endregion

    #region Events

    public event EventHandler<DialogCloseRequestEventArgs>? CloseRequested;
    public ICommand FinishCommand { get; }

    #endregion

    /// <summary>
    /// Joins the base tooltip and the current bit number through a resource format string.
    /// </summary>
    public override string ToolTipText => string.Format(
        global::lanbenia.pnds.viewmodel.Properties.Resources.Led1ActualValuesControlViewModel_ToolTipText__0__Bit_____1_,
        base.ToolTipText,
        BitNumber);

    private readonly IHelpBitParser _chmBitParser;

    public int BitNumber
    {
        // Returns 0 when there is no masked entry, which looks the same as bit 0.
        get => ModuleEntry?.DataEntry is ObjectDictionaryMaskedBitDataEntry odDataEntry
            ? odDataEntry.BitNumber
            : 0;
    }

    public string BitMaskDescription
    {
        get
        {
            // Tries three sources in order: a non-empty Description property row, then the module
            // description, then the data entry name.
            var bitDescription = ModuleEntry.Properties.FirstOrDefault(i =>
                i.Key == PropertiesType.Description.GetDescription());

            if (string.IsNullOrEmpty(bitDescription?.Value))
            {
                return string.IsNullOrEmpty(ModuleEntry.Description)
                    ? DataEntry.Name
                    : ModuleEntry.Description;
            }

            return bitDescription.Value;
        }
    }

    /// <summary>
    /// Parses help for the exact bit, then stores the result in the data entry, the module and the
    /// Description row. BitMaskDescription reads that row first, so it must be updated too.
    /// </summary>
    private void ChangeBitDescriptionfromChm(ObjectDictionaryMaskedBitDataEntry odDataEntry)
    {
        LoadChmData(odDataEntry.Index, odDataEntry.SubIndex, (byte)odDataEntry.BitNumber);
        odDataEntry.BitMaskDescription = _chmBitParser.BitDescription;
        ModuleEntry.Description = _chmBitParser.BitDescription;
        UpdatePropertyValueByKey(PropertiesType.Description.GetDescription(), odDataEntry.BitMaskDescription);
    }

    /// <summary>
    /// Returns 0 when no data type row exists. Enum.Parse throws if the stored value is not an
    /// ObjectEntryDataType name.
    /// </summary>
    private byte GetSelectedOdLen()
    {
        var odLenKeyValuePair = ModuleEntry.Properties.FirstOrDefault(i =>
            i.Key == PropertiesType.SelectedObjectEntryDataType.GetDescription());

        return odLenKeyValuePair is null
            ? (byte)0
            : ((ObjectEntryDataType)Enum.Parse(typeof(ObjectEntryDataType), odLenKeyValuePair.Value!)).BitLength();
    }

    /// <summary>
    /// The parser holds shared state. Index, sub index and bit must all be set before ParseHelp,
    /// and the results are read afterwards through BitDescription.
    /// </summary>
    private void LoadChmData(ushort index, byte subIndex, byte bitNumber = 0)
    {
        _chmBitParser.Index = index;
        _chmBitParser.SubIndex = subIndex;
        _chmBitParser.BitIndex = bitNumber;
        _chmBitParser.ParseHelp();
    }

    public override void OnCurrentCellChanged(object sender)
    {
        base.OnCurrentCellChanged(sender);

        if (sender is PnDKeyValuePair keyValueSender)
        {
            if (DataEntry is ObjectDictionaryMaskedBitDataEntry odDataEntry)
            {
                // Editing either language's bit description row discards the edit's text and
                // reloads the description from help.
                if (PropertiesType.BitDescriptionEn.GetDescription() == keyValueSender.Key ||
                    PropertiesType.BitDescriptionGe.GetDescription() == keyValueSender.Key)
                {
                    ChangeBitDescriptionfromChm(odDataEntry);
                }

                if (PropertiesType.Description.GetDescription() == keyValueSender.Key)
                {
                    ModuleEntry.Description = keyValueSender.Value!;
                }

                if (PropertiesType.BitNumber.GetDescription() == keyValueSender.Key)
                {
                    // validate that bit number is within range for current OD sub index
                    byte odLen = 0;
                    // The bit length is taken from the device dictionary when the system and the
                    // object can be found. Otherwise it comes from the selected data type.
                    var system = _moduleEntry.GetPnDSystem();
                    if (system != null)
                    {
                        var sub = system.SystemDevice.DeviceDictionary
                            .GetObject(odDataEntry.Index, odDataEntry.SubIndex);
                        if (sub != null)
                        {
                            odLen = sub.BitLength;
                        }
                    }

                    if (odLen <= 0)
                    {
                        odLen = GetSelectedOdLen();
                    }

                    // With an 8-bit length, values 0 to 7 pass. Entering "8", "-1" or text resets
                    // the row to the stored bit number and then throws. A length of 0 rejects
                    // every value.
                    if (odLen <= 0 || !int.TryParse(keyValueSender.Value, out var bitNr) ||
                        bitNr < 0 || bitNr >= odLen)
                    {
                        UpdatePropertyValueByKey(PropertiesType.BitNumber.GetDescription(),
                            odDataEntry.BitNumber.ToString());

                        throw new InvalidCastException(global::lanbenia.pnds.viewmodel.Properties.Resources.Led1ActualValuesControlViewModel_OnCurrentCellChanged_Invalid__Bit_number__value_);
                    }

                    // Conversion is done only after validation, so this parse cannot fail here.
                    odDataEntry.BitNumber = Convert.ToInt32(keyValueSender.Value);
                    ChangeBitDescriptionfromChm(odDataEntry);
                    OnPropertyChanged(nameof(BitNumber));
                    OnPropertyChanged(nameof(ToolTipText));
                }

                // Runs for every edit on a masked entry, so the description and rows are refreshed
                // even when the key matched none of the cases above.
                OnPropertyChanged(nameof(BitMaskDescription));
                RefreshProjectProperties();
            }
        }
    }

    public override void RefreshProjectProperties()
    {
        base.RefreshProjectProperties();

        if (DataEntry is ObjectDictionaryMaskedBitDataEntry odDataEntry)
        {
            UpdatePropertyValueByKey(PropertiesType.BitNumber.GetDescription(),
                odDataEntry.BitNumber.ToString());
            UpdatePropertyValueByKey(PropertiesType.Description.GetDescription(),
                BitMaskDescription);
        }

        // Removes only the first row keyed as value or last read value.
        _moduleEntry?.Properties.Remove(_moduleEntry.Properties.FirstOrDefault(x =>
            x.Key == PropertiesType.Value.GetDescription() || x.Key == PropertiesType.LastReadValue.GetDescription()));

        OnPropertyChanged(nameof(BitMaskDescription));
    }
}
