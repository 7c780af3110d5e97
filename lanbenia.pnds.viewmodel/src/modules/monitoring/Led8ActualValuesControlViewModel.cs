/*
 * Edits a monitoring module entry as a bit-masked object dictionary value. When the entry holds an
 * object dictionary element, the constructor replaces it with a masked copy that keeps the
 * element's fields and ID, plus any mask, shift and description already set. The constructor also
 * chooses the hex width for displaying the mask from the item's bit length. Edits made in the
 * property grid are parsed, written to the masked entry, and synced back through
 * RefreshProjectProperties, which shows the mask and shift and removes the index/subindex and
 * write-value rows. FinishCommand raises CloseRequested with a true result.
 */
using System;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.wpfbase.wpf.dotDialog.interaction;
using lanbenia.wpfbase.commands;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages;
using lanbenia.wpfbase.messages.galasoft;
using lanbenia.techbase.general;
using lanbenia.techbase.interfaces;

namespace lanbenia.pnds.viewmodel.modules.monitoring
{
    public class Led8ActualValuesControlViewModel : ActualBaseControlsViewModel, IDialogRequestClose
    {
        /// <summary>
        /// Resolved from the IoC container when the object is created; it is used only to look up
        /// the item's bit length.
        /// </summary>
        private readonly IObjectDictionaryService _objectDictionaryService = IocHandler.Instance.ServiceProvider.GetRequiredService<IObjectDictionaryService>();

        /// <summary>
        /// HEX_32 remains in effect when the item cannot be loaded.
        /// </summary>
        private ODFormatEnum _bitMaskFormat = ODFormatEnum.HEX_32;

        #region Constructors

        public Led8ActualValuesControlViewModel(ModuleEntry moduleEntry) : base(moduleEntry)
        {
            // Only object dictionary elements are converted; any other entry keeps its data entry
            // and only gets the finish command and a property refresh.
            if (moduleEntry.DataEntry is IObjectDictionaryElement odeIn)
            {
                // The handler is detached from the current data entry before that entry is
                // replaced below by the masked copy.
                DataEntry.PropertyChanged -= OnDataEntryPropertyChanged;
                // A BitMask of -1 has every bit set, so a newly converted entry starts with a full
                // mask and no shift.
                ObjectDictionaryMaskedDataEntry odeNew = new()
                {
                    Index = odeIn.Index,
                    IsSafeValue = odeIn.IsSafeValue,
                    LastReadValue = odeIn.GetLastReadValueAsInt(),
                    ParentDataEntryName = odeIn.ParentDataEntryName,
                    SubIndex = odeIn.SubIndex,
                    TemplateValue = odeIn.GetTemplateValueAsInt(),
                    Value = odeIn.GetValueAsInt(),
                    ValueAsString = odeIn.GetValueAsString(),
                    Access = odeIn.Access,
                    DataEntryType = ((DataEntryBase)odeIn).DataEntryType,
                    Name = ((INamedUniqueData)odeIn).Name,
                    Unit = ((DataEntryBase)odeIn).Unit,
                    ValueType = odeIn.ValueType,
                    Accessibility = ((DataEntryBase)odeIn).Accessibility,
                    Editability = ((DataEntryBase)odeIn).Editability,
                    IsEditable = odeIn.IsEditable,
                    IsVisible = ((DataEntryBase)odeIn).IsVisible,
                    OwnerID = ((DataEntryBase)odeIn).OwnerID,
                    Parent = ((DataEntryBase)odeIn).Parent,
                    BitMask = -1,
                    BitShift = 0,
                    BitMaskDescription = string.Empty
                };

                //Add the exsiting bitmask to edit it.
                if (moduleEntry.DataEntry is ObjectDictionaryMaskedDataEntry previousMasked)
                {
                    // Copying the earlier mask settings means that reopening an entry that is
                    // already masked keeps what was set before instead of resetting it.
                    odeNew.BitMask = previousMasked.BitMask;
                    odeNew.BitShift = previousMasked.BitShift;
                    odeNew.BitMaskDescription = previousMasked.BitMaskDescription;
                    
                }

                ObjectDictionaryItem? tempOdItem = _objectDictionaryService.LoadItem(odeNew.Index, odeNew.SubIndex);
                if (tempOdItem != null)
                {
                    // A bit length of 8 gives HEX_8 and 16 gives HEX_16; any other length, such as
                    // 32, falls back to HEX_32.
                    if (tempOdItem.BitLength == 8) this._bitMaskFormat = ODFormatEnum.HEX_8;
                    else if (tempOdItem.BitLength == 16) this._bitMaskFormat = ODFormatEnum.HEX_16;
                    else this._bitMaskFormat = ODFormatEnum.HEX_32;
                }

                // The replacement takes the original ID so the module still treats it as the same
                // entry.
                odeNew.SetID(((IUniqueData)odeIn).ID);
                moduleEntry.DataEntry = odeNew;

                // ModuleEntry is assigned again after its DataEntry has been swapped.
                ModuleEntry = moduleEntry;
            }

            // Closing through this command always reports a true dialog result.
            FinishCommand = new ActionDlgCommand(p =>
            {
                CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(true));
            }
            );

            RefreshProjectProperties();
        }

        #endregion Constructors

        public event EventHandler<DialogCloseRequestEventArgs>? CloseRequested;

        #region Properties
        //Property for command binding in the View
        public ICommand FinishCommand { get; }

        /// <summary>
        /// Falls back to -1 when the entry is not masked, and is formatted with the width chosen in
        /// the constructor.
        /// </summary>
        public string BitMaskHexString
        {
            get
            {
                int bitMask = -1;
                if (ModuleEntry?.DataEntry is ObjectDictionaryMaskedDataEntry masked)
                {
                    bitMask = masked.BitMask;
                }

                return ValueConverter.FormatIntValue(bitMask, _bitMaskFormat);
            }
        }

        public int BitShift
        {
            get
            {
                if (ModuleEntry?.DataEntry is ObjectDictionaryMaskedDataEntry masked)
                {
                    return masked.BitShift;
                }
                return 0;
            }
        }

        public string BitMaskDescription
        {
            get
            {
                if (ModuleEntry?.DataEntry is ObjectDictionaryMaskedDataEntry masked)
                {
                    return masked.BitMaskDescription;
                }
                // Without a masked entry, the data entry's name is shown instead.
                return DataEntry.Name;
            }
        }
        #endregion Properties

        #region Methods

        public override void OnCurrentCellChanged(object sender)
        {
            // TrimStart removes any leading run of '0' and 'x' characters, so "0x00FF" becomes
            // "FF" before it is parsed as hex.
            char[] trimChars = new char[] { '0', 'x' };
            base.OnCurrentCellChanged(sender);

            PnDKeyValuePair? pnDKeyValuePair = sender as PnDKeyValuePair;
            if (pnDKeyValuePair != null)
            {
                if (DataEntry is ObjectDictionaryMaskedDataEntry maskedEntry)
                {
                    if (pnDKeyValuePair.Key == EnumHelper.GetDescription(PropertiesType.BitMask))
                    {
                        try
                        {
                            // A HexNumber parse accepts a full 32-bit pattern, so "FFFFFFFF"
                            // becomes -1, which is the same as the full mask.
                            if (int.TryParse(pnDKeyValuePair.Value.TrimStart(trimChars), System.Globalization.NumberStyles.HexNumber, null, out int newValue))
                            {
                                maskedEntry.BitMask = newValue;
                                OnPropertyChanged(nameof(BitMaskHexString));
                            }
                            else
                            {
                                // The grid cell is reset to the current mask before the exception
                                // is thrown. The catch below handles only OverflowException, so
                                // this exception reaches the caller.
                                UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.BitMask), BitMaskHexString);
                                throw new InvalidCastException(Resources.Led8ActualValuesControlViewModel_OnCurrentCellChanged_Invalid_format__Please_use_HEX_formating_);
                            }
                        }
                        catch (OverflowException oExc)
                        {
                            // If an overflow occurs, the error is shown and the cell is reset to
                            // the stored mask written in decimal.
                            MTBNet.ShowError(oExc.Message, "Unexpected error");

                            UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.BitMask), maskedEntry.BitMask.ToString());
                        }
                    }

                    if (pnDKeyValuePair.Key == EnumHelper.GetDescription(PropertiesType.Name))
                    {
                        OnPropertyChanged(nameof(BitMaskDescription));
                    }

                    if (pnDKeyValuePair.Key == EnumHelper.GetDescription(PropertiesType.BitShift))
                    {
                        // The shift is parsed as decimal, unlike the mask. Invalid text restores
                        // the stored value in the cell and then throws to the caller.
                        if (int.TryParse(pnDKeyValuePair.Value, out int newValue))
                        {
                            maskedEntry.BitShift = newValue;
                            OnPropertyChanged(nameof(BitShift));
                        }
                        else
                        {
                            UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.BitShift), maskedEntry.BitShift.ToString());
                            throw new InvalidCastException(Resources.Led8ActualValuesControlViewModel_OnCurrentCellChanged_Invalid_format__Please_use_DEC_formating_);
                        }
                    }

                    // Whichever key was edited, once the entry is masked the description is
                    // re-announced and the property rows are resynced.
                    OnPropertyChanged(nameof(BitMaskDescription));
                    RefreshProjectProperties();
                }
            }
        }

        /// <summary>
        /// Runs the base refresh first, then overwrites the mask and shift rows, so the rows show
        /// the masked entry's values instead of the base ones.
        /// </summary>
        public override void RefreshProjectProperties()
        {
            base.RefreshProjectProperties();

            if (DataEntry is ObjectDictionaryMaskedDataEntry maskedEntry)
            {
                // Show the bit mask as hex string and the bit shift
                UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.BitMask), BitMaskHexString);
                UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.BitShift), BitShift.ToString());
            }

            if (_moduleEntry != null)
            {
                // These rows are taken out of the property list after every refresh, so the
                // index/subindex and write-value rows never remain visible for this control.
                _moduleEntry.Properties.Remove(_moduleEntry.Properties.FirstOrDefault(x => x.Key == EnumHelper.GetDescription(PropertiesType.IndexSubindex)));
                _moduleEntry.Properties.Remove(_moduleEntry.Properties.FirstOrDefault(x => x.Key == EnumHelper.GetDescription(PropertiesType.WriteValue)));
            }
            OnPropertyChanged(nameof(BitMaskHexString));
            OnPropertyChanged(nameof(BitShift));
            OnPropertyChanged(nameof(BitMaskDescription));
        }

        #endregion Methods
    }
}
