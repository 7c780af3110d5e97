/*
 * Base view model for controls bound to one module entry of the project tree. The constructor
 * resolves the comm, project and user-level services and assigns the module entry. Assigning
 * ModuleEntry also assigns its DataEntry, and each setter moves its PropertyChanged subscription
 * to the new object. Change events from either entry are re-raised as notifications for derived
 * values such as HasDifference and CustomBorderBrush. Helpers copy object-dictionary elements into
 * list or color-range entries, turn an OD format name into a decimal/hex flag plus a length, and
 * map a list entry's value to an item label or a tooltip.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Serilog;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.techbase.interfaces;
using lanbenia.services.nanolib.service.iface;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.usermanagement;
using lanbenia.pnds.viewmodel.application.visibility;
using lanbenia.pnds.viewmodel.application.visibility.strategies.visibility;
using lanbenia.wpfbase.interfaces;
using lanbenia.wpfbase.ioc;
#endregion

namespace lanbenia.pnds.viewmodel;

/// <summary>
/// Base class for control view models. This class is used to create the base for all control view models.
/// </summary>
public abstract class BaseControlViewModel : BasePropertiesParameter, IBaseControlViewModel
{
    #region ModuleEntry
    /// <summary>
    /// Backing field for ModuleEntry; assign it only through SetModuleEntry so the PropertyChanged
    /// subscription stays paired with the stored instance.
    /// </summary>
    protected ModuleEntry _moduleEntry;
    #endregion



    #region DataEntry
    /// <summary>
    /// Backing field for DataEntry; SetDataEntry keeps the OnDataEntryPropertyChanged subscription
    /// matched to whatever this holds.
    /// </summary>
    protected DataEntryBase _dataEntryBase;
    #endregion

    #region globale Variablen
    /// <summary>
    /// Built once in the constructor from the initial module entry and the user-level service.
    /// </summary>
    protected readonly VisibilityContext _visibilityContext;
    private bool _isPropertyEnabled;
    /// <summary>
    /// Set together with _formatLength by ParseODFormat; FormatIsHexDecimal is derived as its
    /// negation.
    /// </summary>
    private bool _formatIsDecimal;
    private int _formatLength;


    #endregion
    #region Construction
    protected BaseControlViewModel(ModuleEntry moduleEntry)
    {
        this.CommService = IocHandler.Instance.ServiceProvider.GetRequiredService<ICommService>();
        this.ProjectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
        this.UserLevelService = IocHandler.Instance.ServiceProvider.GetRequiredService<IUserLevelService>();

        ModuleEntry = moduleEntry;
        _visibilityContext = new VisibilityContext(itemViewModel: ModuleEntry, userLevelService: UserLevelService);
        _visibilityContext.SetVisibilityStrategy(strategy: new SimpleVisibilityStrategy());

    }

    /// <summary>
    /// List items are filled from the element first, then AssignObjectDictionaryValues copies the
    /// shared fields.
    /// </summary>
    protected static ObjectDictionaryListDataEntry CreateObjectDictionaryListDataEntry(
        IObjectDictionaryElement odDataEntry)
    {
        ObjectDictionaryListDataEntry odde = new ObjectDictionaryListDataEntry()
        {
            ListItems = SimpleControlHelper.GetListItems(dataEntry: odDataEntry)
        };

        AssignObjectDictionaryValues(od: odde, odDataEntry: odDataEntry);

        return odde;
    }

    /// <summary>
    /// DefaultText is the same illegal-value text that GetTooltipForListDataEntry compares against,
    /// so an unmatched value shows the help tooltip.
    /// </summary>
    protected static ObjectDictionaryColorRangeDataEntry CreateObjectDictionaryColorRangeDataEntry(
        IObjectDictionaryElement odDataEntry)
    {
        ObjectDictionaryColorRangeDataEntry odde = new ObjectDictionaryColorRangeDataEntry()
        {
            DefaultText = lanbenia.pnds.viewmodel.Properties.Resources.ucDropDown_IllegalValue,
            DefaultColor = System.Drawing.Color.Black
        };

        AssignObjectDictionaryValues(od: odde, odDataEntry: odDataEntry);

        return odde;
    }

    /// <summary>
    /// Copies the element field by field, with values converted to int through the Get...AsInt
    /// calls. odDataEntry must also be a DataEntryBase; otherwise each 'as' cast yields null and
    /// reading a property from it throws NullReferenceException.
    /// </summary>
    public static void AssignObjectDictionaryValues(ObjectDictionaryDataEntry<int> od,
        IObjectDictionaryElement odDataEntry)
    {
        od.Index = odDataEntry.Index;
        od.IsSafeValue = odDataEntry.IsSafeValue;
        od.LastReadValue = odDataEntry.GetLastReadValueAsInt();
        od.ParentDataEntryName = odDataEntry.ParentDataEntryName;
        od.SubIndex = odDataEntry.SubIndex;
        od.TemplateValue = odDataEntry.GetTemplateValueAsInt();
        od.Value = odDataEntry.GetValueAsInt();
        od.ValueAsString = odDataEntry.GetValueAsString();
        od.Access = odDataEntry.Access;
        od.DataEntryType = (odDataEntry as DataEntryBase).DataEntryType;
        od.Name = odDataEntry.Name;
        od.Unit = (odDataEntry as DataEntryBase).Unit;
        od.ValueType = odDataEntry.ValueType;
        od.Accessibility = (odDataEntry as DataEntryBase).Accessibility;
        od.Editability = (odDataEntry as DataEntryBase).Editability;
        od.IsEditable = (odDataEntry as DataEntryBase).IsEditable;
        od.IsVisible = (odDataEntry as DataEntryBase).IsVisible;
        od.OwnerID = (odDataEntry as DataEntryBase).OwnerID;
        od.Owner = (odDataEntry as DataEntryBase).Owner;
        od.Parent = (odDataEntry as DataEntryBase).Parent;
    }

    #endregion

    /// <summary>
    /// The explicit unsubscribe is repeated by SetModuleEntry when ModuleEntry is set to null, and
    /// removing a handler twice is harmless. Setting null also sets DataEntry to null, which
    /// unhooks the data entry handler and raises the notifications before base.Detach runs.
    /// </summary>
    public override void Detach()
    {
        if (ModuleEntry != null)
        {
            ModuleEntry.PropertyChanged -= OnModuleEntryPropertyChanged;
        }

        ModuleEntry = null;
        base.Detach();
    }

    #region Properties

    /// <summary>
    /// Property for the current selected module entry
    /// </summary>
    public override ModuleEntry ModuleEntry
    {
        get { return _moduleEntry; }
        set { SetModuleEntry(newModuleEntry: value); }
    }

    /// <summary>
    /// Property for the current selected data entry
    /// </summary>
    public override DataEntryBase DataEntry
    {
        get { return _dataEntryBase; }
        set { SetDataEntry(newDataEntry: value); }
    }

    /// <summary>
    /// Get value for custom border brush 
    /// </summary>
    /// <returns>
    /// 0 = None
    /// 1 = Difference
    /// 2 = Error
    /// </returns>
    public byte CustomBorderBrush
    {
        // Errors take precedence: with HasErrors and HasDifference both true the result is 2, not
        // 1.
        get
        {
            byte customBorderBrush = 0;

            if (HasErrors)
            {
                customBorderBrush = 2;
            }
            else if (HasWarnings || HasDifference)
            {
                customBorderBrush = 1;
            }

            return customBorderBrush;
        }
    }

    /// <summary>
    /// Returns false when no module entry is set; the same holds for HasWarnings.
    /// </summary>
    public override bool HasErrors => ModuleEntry?.HasErrors ?? false;

    public override bool HasWarnings => ModuleEntry?.HasWarnings ?? false;

    /// <summary>
    /// Dereferences ModuleEntry without a null check, so it must not be called after Detach.
    /// </summary>
    protected override IEnumerable<PnDErrorType> GetProjectTreeErrors()
    {
        return ModuleEntry.CollectTreeErrors();
    }

    protected override IEnumerable<PnDWarningType> GetProjectTreeWarnings()
    {
        return ModuleEntry.CollectTreeWarnings();
    }
    #endregion

    #region Service accessors
    protected ICommService CommService { get; }

    protected IUserLevelService UserLevelService { get; }

    protected IProjectService ProjectService { get; }

    #endregion

    /// <summary>
    /// <para>Sets the module entry in case that this control was created with an empty constructor call.</para>
    /// <para>Use this method with caution because it tries to rebind the complete underlying dataentry to the UI again.</para>
    /// <param name="newModuleEntry">The new module entry.</param>
    /// </summary>
    protected virtual void SetModuleEntry(ModuleEntry newModuleEntry)
    {
        // The old entry is unhooked first so it cannot keep raising into this view model. There is
        // no equality check, so assigning the same entry unsubscribes and resubscribes it and
        // raises the notifications again.
        if (_moduleEntry != null)
        {
            _moduleEntry.PropertyChanged -= OnModuleEntryPropertyChanged;
        }

        _moduleEntry = newModuleEntry;

        if (_moduleEntry != null)
        {
            _moduleEntry.PropertyChanged += OnModuleEntryPropertyChanged;
            // Goes through SetDataEntry, which moves the data entry subscription as well.
            DataEntry = _moduleEntry.DataEntry;
        }
        else
        {
            DataEntry = null;
        }

        // Raised on every call, including when the assigned entry is null.
        OnPropertyChanged(propertyName: nameof(ModuleEntry));
        OnPropertyChanged(propertyName: nameof(HasDifference));
        OnPropertyChanged(propertyName: nameof(CustomBorderBrush));
    }

    /// <summary>
    /// <para>Sets the data entry in case that this control was created with an empty constructor call.</para>
    /// <para>Use this method with caution because it tries to rebind the complete underlying dataentry to the UI again.</para>
    /// </summary>
    /// <param name="newDataEntry">The new data entry.</param>
    protected virtual void SetDataEntry(DataEntryBase newDataEntry)
    {
        // Comparison is by reference; assigning the same instance does nothing and raises no
        // notifications.
        if (_dataEntryBase != newDataEntry)
        {
            if (_dataEntryBase != null)
            {
                _dataEntryBase.PropertyChanged -= OnDataEntryPropertyChanged;
            }

            _dataEntryBase = newDataEntry;

            if (_dataEntryBase != null)
            {
                _dataEntryBase.PropertyChanged += OnDataEntryPropertyChanged;
            }

            OnPropertyChanged(propertyName: nameof(DataEntry));
            OnPropertyChanged(propertyName: nameof(HasDifference));
            OnPropertyChanged(propertyName: nameof(CustomBorderBrush));
        }
    }

    /// <summary>
    /// Denotes whether or not the current system is connected.
    /// </summary>
    public bool IsSystemConnected
    {
        get
        {
            return ProjectService.IsCurrentSystemConnected;
        }
    }

    /// <summary>
    /// Denotes whether or not the given data entry has a difference to the corresponding device value.
    /// </summary>
    public virtual bool HasDifference
    {
        get
        {
            // Without a connection or a data entry there is nothing to compare with, so no
            // difference is reported.
            if (!IsSystemConnected || _dataEntryBase == null)
            {
                return false;
            }

            // Stays int.MinValue for entry types other than the six checked below. Such an entry
            // then reports a difference unless its value is exactly int.MinValue; for example,
            // value 5 gives MinValue != 5, which is true.
            int readValueForCompare = int.MinValue;

            if (_dataEntryBase is ObjectDictionaryDataEntry<short> shortEntry)
            {
                readValueForCompare = shortEntry.LastReadValue;
            }
            else if (_dataEntryBase is ObjectDictionaryDataEntry<ushort> ushortEntry)
            {
                readValueForCompare = ushortEntry.LastReadValue;
            }
            else if (_dataEntryBase is ObjectDictionaryDataEntry<sbyte> sbyteEntry)
            {
                readValueForCompare = sbyteEntry.LastReadValue;
            }
            else if (_dataEntryBase is ObjectDictionaryDataEntry<byte> byteEntry)
            {
                readValueForCompare = byteEntry.LastReadValue;
            }
            else if (_dataEntryBase is ObjectDictionaryDataEntry<int> intEntry)
            {
                readValueForCompare = intEntry.LastReadValue;
            }
            else if (_dataEntryBase is ObjectDictionaryDataEntry<uint> uintEntry)
            {
                // In an unchecked context, uint values above int.MaxValue wrap; 0xFFFFFFFF becomes
                // -1, which matches how ParseCompareValue converts U32 keys.
                readValueForCompare = (int)uintEntry.LastReadValue;
            }

            return readValueForCompare != _dataEntryBase.GetValueAsInt();
        }
    }

    /// <summary>
    /// Is called after the moduleEntry changed (if the moduleEntry has a new value or if a property from the moduleEntry has changed)
    /// </summary>
    /// <param name="sender">the sender</param>
    /// <param name="e">the arguments</param>
    protected virtual void OnModuleEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Edits to any of these four module properties mark the project as modified. The list is
        // allocated on each event.
        if (new List<string>
            {
                nameof(ModuleEntry.Description),
                nameof(ModuleEntry.ODFormat),
                nameof(ModuleEntry.HelpTopicIndex),
                nameof(ModuleEntry.AutoRefresh)
            }.Exists(x => x == e.PropertyName))
        {
            ProjectService.HasChanged = true;
        }

        // When the module replaces its data entry, rebind so subscriptions and notifications
        // follow the new one.
        if (e.PropertyName == nameof(ModuleEntry.DataEntry))
        {
            DataEntry = ModuleEntry.DataEntry;
        }
        else if (e.PropertyName == nameof(ModuleEntry.HasErrors))
        {
            // Each branch also refreshes the matching tooltip property.
            OnPropertyChanged(propertyName: nameof(ModuleEntry.HasErrors));
            OnPropertyChanged(propertyName: nameof(ErrorToolTipMessage));
        }
        else if (e.PropertyName == nameof(ModuleEntry.HasWarnings))
        {
            OnPropertyChanged(propertyName: nameof(ModuleEntry.HasWarnings));
            OnPropertyChanged(propertyName: nameof(WarningToolTipMessage));
        }

        // Raised for every module property change, whichever branch ran.
        OnPropertyChanged(propertyName: nameof(HasDifference));
        OnPropertyChanged(propertyName: nameof(CustomBorderBrush));
    }

    /// <summary>
    /// Is called after a property of the dataEntry has changed
    /// </summary>
    /// <param name="sender">the sender</param>
    /// <param name="e">the arguments</param>
    protected virtual void OnDataEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Any data entry change may alter the value that HasDifference compares, so both dependent
        // properties are refreshed.
        OnPropertyChanged(propertyName: nameof(HasDifference));
        OnPropertyChanged(propertyName: nameof(CustomBorderBrush));
    }

    public override bool IsPropertyEnabled
    {
        get => _isPropertyEnabled;
        // Raises the notification even when the value is unchanged.
        set
        {
            _isPropertyEnabled = value;
            OnPropertyChanged(nameof(IsPropertyEnabled));
        }
    }

    #region Format Property

    public bool FormatIsDecimal
    {
        get => this._formatIsDecimal;
        // Both notifications are needed because FormatIsHexDecimal has no field of its own.
        set
        {
            this._formatIsDecimal = value;
            OnPropertyChanged(nameof(this.FormatIsDecimal));
            OnPropertyChanged(nameof(this.FormatIsHexDecimal));
        }
    }

    public bool FormatIsHexDecimal
    {
        get => !FormatIsDecimal;
    }

    public int FormatLength
    {
        get => this._formatLength;
        set
        {
            this._formatLength = value;
            OnPropertyChanged(nameof(this.FormatLength));
        }
    }

    /// <summary>
    /// Null, empty or unparsable strings leave the current format untouched. The TryParse overload
    /// used here is case-sensitive. For example, "HEX_16" sets hex with length 4, while "DEC" sets
    /// decimal with length 0.
    /// </summary>
    protected void ParseODFormat(string value)
    {
        if (!string.IsNullOrEmpty(value: value) &&
            Enum.TryParse(value: value, result: out ODFormatEnum odFormat))
        {
            switch (odFormat)
            {
                case ODFormatEnum.DEC:
                    FormatIsDecimal = true;
                    FormatLength = 0;
                    break;
                case ODFormatEnum.DEC_8:
                    FormatIsDecimal = true;
                    FormatLength = 2;
                    break;
                case ODFormatEnum.DEC_16:
                    FormatIsDecimal = true;
                    FormatLength = 4;
                    break;
                case ODFormatEnum.HEX_32:
                    FormatIsDecimal = false;
                    FormatLength = 8;
                    break;
                case ODFormatEnum.HEX_8:
                    FormatIsDecimal = false;
                    FormatLength = 2;
                    break;
                case ODFormatEnum.HEX_16:
                    FormatIsDecimal = false;
                    FormatLength = 4;
                    break;
                // REAL32 and EXP use lengths 100 and 101, outside the 0 to 8 range of the other
                // cases.
                case ODFormatEnum.REAL32:
                    FormatIsDecimal = true;
                    FormatLength = 100;
                    break;
                case ODFormatEnum.EXP:
                    FormatIsDecimal = true;
                    FormatLength = 101;
                    break;
                // Reached for enum members without a case and for numeric strings that TryParse
                // accepts but that match no named member.
                default:
                    throw new ArgumentException(message: lanbenia.pnds.viewmodel.Properties.Resources.ActualBaseControlsViewModel_ParseODFormat_Invalid_OD_format_);
            }
        }
    }

    /// <summary>
    /// Parses (based on the data type) the string key into the corresponding OD value. For compare value or last read value
    /// This method detects hex values and also parses them.
    /// </summary>
    /// <returns>Key converted value.</returns>
    protected virtual int ParseCompareValue(string key, ObjectDictionaryDataEntry<int> entry)
    {
        // Parsing uses the current culture, since no format provider is passed.
        var numStyle = NumberStyles.Number;

        var cleanKey = key;

        // Only the lowercase "0x" prefix switches to hex, and Replace removes every occurrence of
        // it. HexNumber reads signed types as two's complement, so "0xFF" for I8 gives -1 and
        // "0x1F" for U8 gives 31.
        if (key.StartsWith("0x"))
        {
            numStyle = NumberStyles.HexNumber;
            cleanKey = key.Replace("0x", "");
        }

        switch (entry.ValueType)
        {
            case ObjectEntryDataType.I8:
                return sbyte.Parse(cleanKey, numStyle);
            case ObjectEntryDataType.U8:
            case ObjectEntryDataType.BOOLEAN:
                return byte.Parse(cleanKey, numStyle);
            case ObjectEntryDataType.I16:
                return short.Parse(cleanKey, numStyle);
            case ObjectEntryDataType.U16:
                return ushort.Parse(cleanKey, numStyle);
            case ObjectEntryDataType.I32:
                return int.Parse(cleanKey, numStyle);
            case ObjectEntryDataType.U32:
                // Wraps in the same way as HasDifference, so "4294967295" becomes -1.
                return (int)uint.Parse(cleanKey, numStyle);
            default:
                // Other types end here. The Parse calls above can also throw FormatException or
                // OverflowException; GetLastReadValue catches these.
                throw new ArgumentException(message: "Cannot parse " + key + " as int");
        }
    }

    /// <summary>
    /// Returns the label of the first list item whose key parses to the entry's value. For value 3
    /// with keys "1" and "0x3", the "0x3" item's Value is returned. Non-list entries and unmatched
    /// values give the illegal-value text.
    /// </summary>
    protected virtual string GetLastReadValue()
    {
        var displayString = string.Empty;

        if (DataEntry is ObjectDictionaryListDataEntry odListDataEntry)
        {
            // The current value is always formatted as DEC, so int.Parse can read it back and
            // compare it with the parsed keys.
            displayString = SimpleControlHelper.GetValueAsString(odDataEntry: odListDataEntry,
                odFormat: ODFormatEnum.DEC);

            foreach (var item in ((ObjectDictionaryListDataEntry)DataEntry).ListItems)
            {
                // Items with empty keys are skipped rather than parsed.
                if (item.Key != string.Empty)
                {
                    try
                    {
                        var val = ParseCompareValue(key: item.Key, entry: odListDataEntry);

                        // This parse sits inside the try, so if displayString is not an integer
                        // each item logs a warning and nothing matches.
                        if (int.Parse(s: displayString) == val)
                        {
                            return item.Value;
                        }
                    }
                    catch (Exception)
                    {
                        // A failed item is logged and the loop moves on to the next key.
                        Log.Warning(
                            $"Error parsing last read value {item.Key} for {odListDataEntry.IndexAsHex}:{odListDataEntry.SubindexAsHex} with data type {odListDataEntry.DataEntryType}");
                    }
                }
            }
        }

        return lanbenia.pnds.viewmodel.Properties.Resources.ucDropDown_IllegalValue;
    }

    /// <summary>
    /// Without a connection the connect message replaces any value text. For list and color-range
    /// entries that show the illegal-value text, a help text quoting the raw decimal value is
    /// returned. In every other case lastReadValue is returned unchanged.
    /// </summary>
    protected string GetTooltipForListDataEntry(string lastReadValue)
    {
        if (!IsSystemConnected)
        {
            return lanbenia.pnds.viewmodel.Properties.Resources.UCFirmwareUpdateViewModel_OnDownloadFirmware_Please_connect_the_device_first_;
        }

        if (DataEntry is ObjectDictionaryListDataEntry odListDataEntry)
        {
            var displayString = SimpleControlHelper.GetValueAsString(odDataEntry: odListDataEntry,
                odFormat: ODFormatEnum.DEC);

            if (lastReadValue == lanbenia.pnds.viewmodel.Properties.Resources.ucDropDown_IllegalValue)
            {
                return $"{lanbenia.pnds.viewmodel.Properties.Resources.ucDropDown_help_tooltip_prefix} '{displayString}'. {lanbenia.pnds.viewmodel.Properties.Resources.ucDropDown_help_tooltip_suffix}.";
            }
        }
        else if (DataEntry is ObjectDictionaryColorRangeDataEntry odColorRangeDataEntry)
        {
            var displayString = SimpleControlHelper.GetValueAsString(odDataEntry: odColorRangeDataEntry,
                odFormat: ODFormatEnum.DEC);

            // Both checks are needed because a color range's DefaultText can differ from the
            // illegal-value text if it was changed after
            // CreateObjectDictionaryColorRangeDataEntry.
            if (lastReadValue == odColorRangeDataEntry.DefaultText || lastReadValue == lanbenia.pnds.viewmodel.Properties.Resources.ucDropDown_IllegalValue)
            {
                return $"{lanbenia.pnds.viewmodel.Properties.Resources.ucDropDown_help_tooltip_prefix} '{displayString}'. {lanbenia.pnds.viewmodel.Properties.Resources.ucDropDown_help_tooltip_suffix}.";
            }
        }

        return lastReadValue;
    }

    #endregion
}
