/*
 * Edits one oscilloscope settings data entry in a WPF dialog: the sampling mode, the start and
 * stop options, the trigger addresses and values, and the channel list. Property setters write
 * through to the OscilloscopeSettingsDataEntry. OnDataEntryPropertyChanged turns the entry's
 * change events into PropertyChanged notifications for the view properties that depend on them,
 * and marks the owning project modified for most changes. The stop address text, the validation
 * strings and the object-dictionary entries are cached in fields, and those caches are cleared
 * when the entry reports a new address. The constructor subscribes to the entry and to
 * ProjectService events, and Detach removes those subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.viewmodel.application.general;
using lanbenia.pnds.viewmodel.application.shared;
using lanbenia.pnds.viewmodel.services.wizard;
using lanbenia.services.nanolib;
using lanbenia.techbase.general;
using lanbenia.wpfbase.commands;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;
using CommunityToolkit.Mvvm.Input;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope;

/// <summary>
/// Implements IDialogRequestClose so that the dialog host can listen for CloseRequested. That event
/// is raised only by CloseCommand.
/// </summary>
public class OscilloscopeSettingsViewModel : ActualBaseViewModel, IDialogRequestClose
{

    /// <summary>
    /// Raised with a true dialog result from CloseCommand. No other code path raises it.
    /// </summary>
    public event EventHandler<DialogCloseRequestEventArgs>? CloseRequested;
    /// <summary>
    /// Resolved from the IoC container while the fields are initialized. GetRequiredService throws
    /// if no IDialogMessage is registered.
    /// </summary>
    private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();

    /// <summary>
    /// Set when the start trigger box gets focus and cleared on lost focus. This way the lost-focus
    /// processing runs only after a matching got-focus for the same box.
    /// </summary>
    private bool _startTriggerTextBoxFocused;
    /// <summary>
    /// Cached object-dictionary entry for the start address. GetStartTriggerAddressEntry fills it
    /// lazily, and ResetStartTriggerAddressEntry clears it when the entry's StartTriggerAddress
    /// changes.
    /// </summary>
    private service.od.ObjectSubEntryBase? _startTriggerAddressEntry;

    /// <summary>
    /// Cached result of the entry's StartTriggerAddress validation. Null means it has not been
    /// computed yet, or it was cleared after an address change.
    /// </summary>
    private string? _startTriggerAddressEntryValidation;

    private bool _stopTriggerTextBoxFocused;

    /// <summary>
    /// Unlike the start address, the stop address text is kept locally. The constructor fills it
    /// from GetRealStopTriggerAddressText, and the setter parses it into the entry, so the box can
    /// show text that differs from the entry's formatted address.
    /// </summary>
    private string _stopTriggerAddressText = null!;
    private service.od.ObjectSubEntryBase? _stopTriggerAddressEntry;
    private string? _stopTriggerAddressEntryValidation;

    /// <summary>
    /// Commands are kept in fields so that NotifyCanExecuteChanged can be raised on the same
    /// instance the view is bound to.
    /// </summary>
    private readonly RelayCommand _chooseStartTriggerAddressCommand;

    private readonly RelayCommand _chooseStopTriggerAddressCommand;
    private readonly RelayCommand _deleteOscilloscopeChannelsCommand;
    private readonly RelayCommand _applySystemToAllChannelsCommand;
    private readonly IDialogService _dialogService;

    /// <summary>
    /// Combo box items built once per instance from the enum value and description pairs.
    /// </summary>
    private readonly List<ObjectDescription> _lineStyles;
    private readonly List<ObjectDescription> _markStyles;
    private readonly List<ObjectDescription> _dataFormats;

    /// <summary>
    /// Payload of the NotificationMessage sent through WeakReferenceMessenger after the channel
    /// list or channel systems change.
    /// </summary>
    private const string MessageChannelUpdate = "OscilloscopeSettingsViewModel.ChannelCollection";
    /// <summary>
    /// Compared with TextBox.Name in the focus handlers to tell the start and stop address boxes
    /// apart.
    /// </summary>
    private static readonly string _startTriggerTextBoxName = viewmodel.Properties.Resources.OscilloscopeSettingsViewModel__startTriggerTextBoxName_startTriggerTextBox;
    private static readonly string _stopTriggerTextBoxName = viewmodel.Properties.Resources.OscilloscopeSettingsViewModel__stopTriggerTextBoxName_stopTriggerTextBox;
    /// <summary>
    /// Validation text returned when a trigger address is required but the text is blank.
    /// </summary>
    private static readonly string _ODEntryRequired = viewmodel.Properties.Resources.OscilloscopeSettingsViewModel__ODEntryRequired_OD_entry_required_;

    #region Static properties

    /// <summary>
    /// The static caches below are shared by all instances and are filled on the first read of
    /// their getters.
    /// </summary>
    private static IEnumerable<ObjectDescription>? _triggerConditions = null;

    private static IEnumerable<ObjectDescription>? _overlaps = null;

    /// <summary>
    /// Rebuilt from the enum and then filtered on every read of StartOptions. The stored value is
    /// therefore whatever list the last read produced.
    /// </summary>
    private static IEnumerable<ObjectDescription>? _startOptions = null;

    private static Dictionary<string, IEnumerable<ObjectDescription>> _compatibleStopOptionsDictionary = null!;

    #endregion



    private bool _settingsVisible = true;

    /// <summary>
    /// Holds only the OscilloscopeChannelDataEntry items of the view's multi-selection. The
    /// SelectedChannels setter and the delete command replace this list rather than editing it.
    /// </summary>
    private List<OscilloscopeChannelDataEntry> _selectedchannels = new();



    public OscilloscopeSettingsViewModel(OscilloscopeSettingsDataEntry dataStructure)
       : base(dataStructure)
    {

        _lineStyles = EnumHelper.AllValuesAndDescriptions(typeof(OscilloscopeLineStyle))
                                .Select(e => new ObjectDescription(e.Key, e.Value)).ToList();

        _markStyles = EnumHelper.AllValuesAndDescriptions(typeof(OscilloscopeMarkStyle))
                               .Select(e => new ObjectDescription(e.Key, e.Value)).ToList();

        _dataFormats = EnumHelper.AllValuesAndDescriptions(typeof(OscilloscopeDataFormat))
                               .Select(e => new ObjectDescription(e.Key, e.Value)).ToList();

        // Fills the static start option list before any binding reads it.
        ResetStartOptions();

        _dialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogService>();

        // DataEntry casts the base class's StructureModule, so this must run after base
        // construction.
        _stopTriggerAddressText = GetRealStopTriggerAddressText();

        // Removing the handler first keeps at most one subscription of this instance's handler on
        // the entry.
        dataStructure.PropertyChanged -= OnDataEntryPropertyChanged;
        dataStructure.PropertyChanged += OnDataEntryPropertyChanged;

        // The entry calls these back when it needs user interaction while binding channels. Detach
        // resets both to null.
        dataStructure.SetInteractiveBindChannelToAnotherHandler(InteractiveBindChannelToAnother);
        dataStructure.SetInteractiveNoOtherUnboundChannelsHandler(InteractiveNoOtherUnboundChannels);

        // The can-execute delegates depend on the start option and on the stop trigger state.
        // RaiseStartTriggerConditionPropertiesChanged and
        // RaiseStopTriggerConditionPropertiesChanged re-query them.
        _chooseStartTriggerAddressCommand = new RelayCommand(ChooseStartTriggerAddress, IsChooseStartTriggerAddressEnabled);
        _chooseStopTriggerAddressCommand = new RelayCommand(ChooseStopTriggerAddress, IsChooseStopTriggerAddressEnabled);
        _deleteOscilloscopeChannelsCommand = new RelayCommand(DeleteOscilloscopeChannels);
        _applySystemToAllChannelsCommand = new RelayCommand(ApplySystemToAllChannels);

        // The command parameter is ignored, and closing always reports true.
        CloseCommand = new ActionDlgCommand((p) =>
        {
            CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(true));
        });

        AssignProjectServiceEvents();
    }

    /// <summary>
    /// Adding, changing and removing a system all lead to the same refresh. Unsubscribing first
    /// keeps exactly one subscription per event for this instance.
    /// </summary>
    private void AssignProjectServiceEvents()
    {
        ProjectService.SystemAdded -= ProjectService_SystemUpdate;
        ProjectService.SystemChanged -= ProjectService_SystemUpdate;
        ProjectService.SystemRemoved -= ProjectService_SystemUpdate;

        ProjectService.SystemAdded += ProjectService_SystemUpdate;
        ProjectService.SystemChanged += ProjectService_SystemUpdate;
        ProjectService.SystemRemoved += ProjectService_SystemUpdate;
    }

    public ICommand CloseCommand { get; }

    /// <summary>
    /// Refreshes every property that depends on the channel selection or on Inactive and that
    /// drives the channel button area.
    /// </summary>
    private void UpdateButtonAreaStates()
    {
        OnPropertyChanged(nameof(IsMultipleSelection));
        OnPropertyChanged(nameof(IsSingleSelection));
        OnPropertyChanged(nameof(IsApplySystemToAllChannelsEnabled));
        OnPropertyChanged(nameof(IsAddOscilloscopeChannelsEnabled));
        OnPropertyChanged(nameof(IsDeleteOscilloscopeChannelsEnabled));
    }

    /// <summary>
    /// Refreshes the button states and the current system text shown in the dialog.
    /// </summary>
    private void ProjectService_SystemUpdate(PnDSystem system)
    {

        UpdateButtonAreaStates();
        OnPropertyChanged(nameof(CurrentSystemInfo));
    }



    public IEnumerable<ObjectDescription> LineStyles => _lineStyles;

    public IEnumerable<ObjectDescription> MarkStyles => _markStyles;

    public IEnumerable<ObjectDescription> DataFormats => _dataFormats;

    /// <summary>
    /// Replaces the static list with all OscilloscopeStartOption values and their descriptions.
    /// </summary>
    private static void ResetStartOptions()
    {
        _startOptions = EnumHelper.AllValuesAndDescriptions(typeof(OscilloscopeStartOption))
                                  .Select(e => new ObjectDescription(e.Key, e.Value)).ToList();
    }

    /// <summary>
    /// This getter has side effects: it rebuilds the list, filters it by Realtime and may change
    /// StartOption. For example, with Realtime true and StartOption Step, Step is not in the
    /// filtered list, so StartOption is set to the first remaining option, in EnumHelper's order.
    /// </summary>
    public IEnumerable<ObjectDescription> StartOptions
    {
        get
        {
            ResetStartOptions();

            // On-device sampling offers only AsSoonAsStopped and Manually; software sampling offers
            // only Manually and Step.
            if(DataEntry!.Realtime)
            {
                // The filter compares descriptions, not enum values, so each option's description
                // must be unique.
                _startOptions = _startOptions!.Where(x => x.Value == EnumHelper.Descripion(OscilloscopeStartOption.AsSoonAsStopped) || x.Value == EnumHelper.Descripion(OscilloscopeStartOption.Manually)).ToList();
            }
            else
            {
                _startOptions = _startOptions!.Where(x => x.Value == EnumHelper.Descripion(OscilloscopeStartOption.Manually) || x.Value == EnumHelper.Descripion(OscilloscopeStartOption.Step)).ToList();
            }

            // The current option is compared case-insensitively by description. It is corrected
            // only when the filtered list has at least one item.
            if(!_startOptions.Select(s => s.Value.ToLower()).Contains(EnumHelper.Descripion(StartOption)!.ToString().ToLower()) && _startOptions.Any())
            {
                // Goes through the StartOption setter, which writes to the entry and raises the
                // dependent notifications.
                StartOption = EnumHelper.GetValueFromDescription<OscilloscopeStartOption>(_startOptions.First().Value);
            }

            return _startOptions!;
        }
    }

    public OscilloscopeStartOption StartOption
    {
        // Falls back to Manually while there is no data entry.
        get => DataEntry?.StartOption ?? OscilloscopeStartOption.Manually;
        set
        {
            if(DataEntry != null)
                DataEntry.StartOption = value;

            // ShowStartTriggerObjectSelection and StartTriggerEnabled both derive from the start
            // option, so they are refreshed together with it.
            OnPropertyChanged(nameof(StartOption));
            OnPropertyChanged(nameof(ShowStartTriggerObjectSelection));
            OnPropertyChanged(nameof(StartTriggerEnabled));
        }
    }

    /// <summary>
    /// True for the two start options that need a trigger object address; it also gates the start
    /// address chooser command.
    /// </summary>
    public bool ShowStartTriggerObjectSelection => StartOption == OscilloscopeStartOption.AsSoonAsStopped || StartOption == OscilloscopeStartOption.Step;

    /// <summary>
    /// Built once and shared by all instances. It lists every OscilloscopeTriggerCondition except
    /// DataWritten and DataChanged.
    /// </summary>
    public static IEnumerable<ObjectDescription>? TriggerConditions
    {
        get
        {
            if(_triggerConditions == null)
            {


                IEnumerable<KeyValuePair<object, string>> conditions = EnumHelper.AllValuesAndDescriptions(typeof(OscilloscopeTriggerCondition));
                List<ObjectDescription> triggerConditions = new();

                // Prevent the "Any data written" and "Any data changed" options to be selected.
                const byte itemNumberToIgnore1 = (byte)OscilloscopeTriggerCondition.DataWritten;
                const byte itemNumberToIgnore2 = (byte)OscilloscopeTriggerCondition.DataChanged;

                foreach(KeyValuePair<object, string> c in conditions)
                {
                    // Unboxes the boxed enum key as byte, which works only while the enum's
                    // underlying type is byte.
                    byte itemValue = (byte)c.Key;

                    if(itemValue != itemNumberToIgnore1 && itemValue != itemNumberToIgnore2)
                    {
                        triggerConditions.Add(new(c.Key, c.Value));
                    }
                }

                _triggerConditions = triggerConditions;
            }


            return _triggerConditions;
        }
    }

    /// <summary>
    /// Lazily built, static list of all OscilloscopeOverlap values and their descriptions.
    /// </summary>
    public static IEnumerable<ObjectDescription>? Overlaps
    {
        get
        {
            if(_overlaps == null)
            {
                _overlaps = EnumHelper.AllValuesAndDescriptions(typeof(OscilloscopeOverlap))
                                        .Select(e => new ObjectDescription(e.Key, e.Value)).ToList();
            }

            return _overlaps;
        }
    }

    /// <summary>
    /// Returns the UI label for the trigger value based on bitwise and motion test configuration.
    /// </summary>
    /// <param name="usingTriggerBitwise">Indicates if bitwise trigger is being used.</param>
    /// <param name="motionTestStartTrigger">Indicates if motion test start trigger is active.</param>
    /// <returns>The appropriate label string.</returns>
    private static string GetTriggerValueLabel(bool usingTriggerBitwise, bool motionTestStartTrigger = false)
    {
        // The motion-test step label takes precedence over the bit and value labels.
        if(motionTestStartTrigger)
        {
            return pnds.core.Properties.Resources.common_Step;
        }
        return usingTriggerBitwise ? viewmodel.Properties.Resources.OscilloscopeSettingsViewModel_GetTriggerValueLabel_Bit : viewmodel.Properties.Resources.OscilloscopeSettingsViewModel_GetTriggerValueLabel_Value;
    }


    /// <summary>
    /// Never returns null. Any exception from ODAddress.FromString, including one caused by null or
    /// malformed text, yields a default ODAddress instead.
    /// </summary>
    private static ODAddress StringToODAddress(string address)
    {
        ODAddress? odAddress = null;

        try
        {
            odAddress = ODAddress.FromString(address);
        }
        catch
        {
            odAddress = new ODAddress();
        }

        return odAddress;
    }

    /// <summary>
    /// Like StartOptions, reading this list corrects StopOption as a side effect. With Realtime
    /// true and StopOption Timed, Timed is not in the list containing only Manually, so StopOption
    /// becomes Manually and is written to the entry. When the option is already valid, only its
    /// notification is raised so that the bound selector resyncs.
    /// </summary>
    public List<OscilloscopeStopOption> StopOptions
    {
        get
        {
            List<OscilloscopeStopOption> options = new();
            // On-device sampling allows only Manually as a stop option; software sampling allows
            // Timed and WhenStartTriggerFalse.
            if(DataEntry!.Realtime)
            {
                options = new() { OscilloscopeStopOption.Manually };
            }
            else
            {
                options = new()
                {
                    OscilloscopeStopOption.Timed,
                    OscilloscopeStopOption.WhenStartTriggerFalse
                };
            }

            if(!options.Contains(StopOption))
            {
                // Both branches build a non-empty list, so FirstOrDefault returns a real option
                // here.
                StopOption = options.FirstOrDefault();
            }
            else
            {
                OnPropertyChanged(nameof(StopOption));
            }

            return options;
        }
    }

    public OscilloscopeStopOption StopOption
    {
        // Falls back to Timed while there is no data entry.
        get => DataEntry?.StopOption ?? OscilloscopeStopOption.Timed;
        set
        {
            if(DataEntry != null)
                DataEntry.StopOption = value;
            OnPropertyChanged(nameof(StopOption));
            // ShowStopTriggerObjectSelection depends only on the stop option, so it is refreshed
            // with it.
            OnPropertyChanged(nameof(ShowStopTriggerObjectSelection));
        }
    }

    /// <summary>
    /// Reads the entry directly, so it requires a data entry.
    /// </summary>
    public bool ShowStopTriggerObjectSelection => DataEntry!.StopOption == OscilloscopeStopOption.WhenStartTriggerFalse;

    public OscilloscopeSettingsDataEntry? DataEntry => StructureModule as OscilloscopeSettingsDataEntry;

    public object? DataObject => DataEntry;

    /// <summary>
    /// StructureModule must be set; this is used as the window caption.
    /// </summary>
    public string Name => StructureModule!.Name;



    public bool Selected { get => DataEntry!.IsSelected; set => DataEntry!.IsSelected = value; }
    /// <summary>
    /// The sampler settings can be edited only while the oscilloscope is not active and not in
    /// continuous mode.
    /// </summary>
    public bool IsSamplerEnabled => !DataEntry!.Active && !Continuous;
    public string SamplerMode => !Realtime ? viewmodel.Properties.Resources.OscilloscopeSettingsViewModel_Software : viewmodel.Properties.Resources.OscilloscopeSettingsViewModel_OnDevice;
    public string RepetetiveLabel => !Repetetive ? viewmodel.Properties.Resources.OscilloscopeSettingsViewModel_OneShot : viewmodel.Properties.Resources.OscilloscopeSettingsViewModel_Repetetive;
    public bool Inactive => !DataEntry!.Active;
    public bool Active => DataEntry!.Active;
    /// <summary>
    /// True when inactive and at least one of the start and stop triggers is editable.
    /// </summary>
    public bool AnyTriggerEnabled => Inactive && (StartTriggerEnabled || StopTriggerEnabled);
    /// <summary>
    /// With Step the start trigger is taken from the test itself, so its fields stay disabled
    /// even while inactive.
    /// </summary>
    public bool StartTriggerEnabled => Inactive && DataEntry!.StartOption != OscilloscopeStartOption.Step;
    /// <summary>
    /// The setter raises every visibility and enable property that depends on continuous mode.
    /// </summary>
    public bool Continuous
    {
        get => DataEntry!.Continuous;
        set
        {
            DataEntry!.Continuous = value;

            OnPropertyChanged(nameof(Continuous));
            OnPropertyChanged(nameof(DurationVisible));
            OnPropertyChanged(nameof(IsSamplerEnabled));
            OnPropertyChanged(nameof(Continuous));
            OnPropertyChanged(nameof(OverlapVisible));
            OnPropertyChanged(nameof(StopTriggerVisible));
        }
    }

    /// <summary>
    /// Writing to the entry may also reach OnDataEntryPropertyChanged, which refreshes the start
    /// and stop option lists for the new mode.
    /// </summary>
    public bool Realtime
    {
        get => DataEntry!.Realtime;
        set
        {
            DataEntry!.Realtime = value;
            OnPropertyChanged(nameof(Realtime));
            OnPropertyChanged(nameof(DurationVisible));
            OnPropertyChanged(nameof(SamplerMode));
        }
    }

    /// <summary>
    /// Pass-through to the entry. The entry's Duration change event also comes back through this
    /// setter.
    /// </summary>
    public uint Duration
    {
        get => DataEntry!.Duration;
        set
        {
            DataEntry!.Duration = value;
            OnPropertyChanged(nameof(Duration));
        }
    }

    /// <summary>
    /// Hidden in continuous mode, and for on-device sampling with a manual stop. For example,
    /// Realtime true with StopOption Manually hides it, while Realtime false with Timed shows it.
    /// </summary>
    public bool DurationVisible => DataEntry != null && !Continuous && !(Realtime && StopOption == OscilloscopeStopOption.Manually);
    /// <summary>
    /// Editable only while inactive and while the entry uses a stop trigger.
    /// </summary>
    public bool StopTriggerEnabled => Inactive && DataEntry!.UsingStopTrigger;
    public bool StopTriggerVisible => !Continuous;

    /// <summary>
    /// Raising StopOptions makes the view re-read that list, whose getter may correct StopOption.
    /// </summary>
    public bool Repetetive
    {
        get => DataEntry!.Repetitive;
        set
        {
            DataEntry!.Repetitive = value;
            OnPropertyChanged(nameof(Repetetive));
            OnPropertyChanged(nameof(Continuous));
            OnPropertyChanged(nameof(OverlapVisible));
            OnPropertyChanged(nameof(DurationVisible));
            OnPropertyChanged(nameof(StopOptions));
            OnPropertyChanged(nameof(RepetetiveLabel));
        }
    }

    /// <summary>
    /// The overlap setting applies only to repetitive sampling that is not continuous.
    /// </summary>
    public bool OverlapVisible => Repetetive && !Continuous;

    /// <summary>
    /// Reads straight from the entry's address. Unparsable text is stored as a default ODAddress,
    /// and the view learns of the change through the entry's StartTriggerAddress event.
    /// </summary>
    public string StartTriggerAddressText
    {
        get => DataEntry?.StartTriggerAddress?.ToString() ?? string.Empty;
        set
        {
            if(DataEntry != null)
            {
                DataEntry.StartTriggerAddress = StringToODAddress(value);
            }
        }
    }

    /// <summary>
    /// SetProperty stores the text and raises the notification only when the text differs. Only
    /// then is it parsed into the entry, where invalid text becomes a default address.
    /// </summary>
    public string StopTriggerAddressText
    {
        get => _stopTriggerAddressText;
        set
        {
            if(SetProperty(ref _stopTriggerAddressText, value))
            {
                DataEntry!.StopTriggerAddress = StringToODAddress(value);
            }
        }
    }

    /// <summary>
    /// Each read runs ValidateTrigger, which can resync the address as a side effect.
    /// </summary>
    public string StartTriggerAddressToolTip => GetTriggerToolTip(true);
    public string StopTriggerAddressToolTip => GetTriggerToolTip(false);

    public bool StartTriggerAddressValid => IsTriggerValid(true);
    public bool StopTriggerAddressValid => IsTriggerValid(false);

    /// <summary>
    /// Writes only real changes to the entry. Notifications come back through
    /// OnDataEntryPropertyChanged.
    /// </summary>
    public OscilloscopeTriggerCondition StartTriggerCondition
    {
        get => DataEntry!.StartTriggerCondition;
        set
        {
            if(StartTriggerCondition == value)
                return;

            DataEntry!.StartTriggerCondition = value;
        }
    }

    public OscilloscopeTriggerCondition StopTriggerCondition
    {
        get => DataEntry!.StopTriggerCondition;
        set
        {
            if(StopTriggerCondition == value)
                return;

            DataEntry!.StopTriggerCondition = value;
        }
    }

    /// <summary>
    /// For a Step start the value field is labelled as a step instead of a bit or value.
    /// </summary>
    public string StartTriggerValueLabel => GetTriggerValueLabel(DataEntry!.UsingStartTriggerBitwise, DataEntry!.StartOption == OscilloscopeStartOption.Step);
    /// <summary>
    /// The stop label never uses the step wording and only distinguishes bit from value.
    /// </summary>
    public string StopTriggerValueLabel => GetTriggerValueLabel(DataEntry!.UsingStopTriggerBitwise);

    /// <summary>
    /// The start value is shown only for start options that use a trigger object; for the others,
    /// and while the value is unset (long.MinValue), the box stays empty.
    /// </summary>
    public string StartTriggerValue
    {
        // Shows the stored value only for Step and AsSoonAsStopped, and only when it is not the
        // long.MinValue "unset" marker.
        get
        {
            if(DataEntry != null && (StartOption == OscilloscopeStartOption.Step || StartOption == OscilloscopeStartOption.AsSoonAsStopped)
               && DataEntry.StartTriggerValue != long.MinValue)
            {
                return DataEntry.StartTriggerValue.ToString();
            }

            return string.Empty;
        }

        set
        {
            OscilloscopeSettingsDataEntry dataEntry = DataEntry!;

            // Edits are ignored entirely while the entry does not use a start trigger.
            if(dataEntry.UsingStartTrigger)
            {
                // Comparing string forms skips writing the same value again. For example, typing
                // "42" over a stored 42 does nothing.
                if(!EqualityComparer<string>.Default.Equals(dataEntry.StartTriggerValue.ToString(), value))
                {
                    try
                    {
                        // Convert.ToInt64 returns 0 for a null string without throwing, so a null
                        // value stores 0. Only "" or malformed text reaches the catch.
                        dataEntry.StartTriggerValue = Convert.ToInt64(value);
                    }
                    catch
                    {
                        if(string.IsNullOrEmpty(value))
                        {
                            // An empty entry is stored as long.MinValue, which the getter reads
                            // back as "no value" and shows as an empty box. Text that is
                            // neither empty nor a valid Int64 is ignored and the previous value
                            // stays.
                            dataEntry.StartTriggerValue = long.MinValue;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unlike the start getter, visibility of the value depends on UsingStopTrigger and not on the
    /// stop option. long.MinValue still reads back as an empty box.
    /// </summary>
    public string StopTriggerValue
    {
        get
        {
            OscilloscopeSettingsDataEntry dataEntry = DataEntry!;

            if(dataEntry.UsingStopTrigger)
            {
                long l = dataEntry.StopTriggerValue;

                if(l != long.MinValue)
                {
                    return l.ToString();
                }
            }

            return string.Empty;
        }

        set
        {
            OscilloscopeSettingsDataEntry dataEntry = DataEntry!;

            if(dataEntry.UsingStopTrigger)
            {
                if(!EqualityComparer<string>.Default.Equals(dataEntry.StopTriggerValue.ToString(), value))
                {
                    try
                    {
                        // Same rules as the start value: "" becomes long.MinValue, malformed text
                        // keeps the old value, and null becomes 0.
                        dataEntry.StopTriggerValue = Convert.ToInt64(value);
                    }
                    catch
                    {
                        if(string.IsNullOrEmpty(value))
                        {
                            dataEntry.StopTriggerValue = long.MinValue;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A value is invalid exactly when the entry's field validation returns non-empty text, which
    /// also serves as the tooltip.
    /// </summary>
    public bool InvalidStartTriggerValue => !string.IsNullOrEmpty(InvalidStartTriggerValueToolTip);
    public bool InvalidStopTriggerValue => !string.IsNullOrEmpty(InvalidStopTriggerValueToolTip);

    public string InvalidStartTriggerValueToolTip => DataEntry!.ValidateField(nameof(StartTriggerValue))!;
    public string InvalidStopTriggerValueToolTip => DataEntry!.ValidateField(nameof(StopTriggerValue))!;

    #region Commands

    /// <summary>
    /// A new command instance is created on every read. The same applies to
    /// AddOscilloscopeChannelsCommand.
    /// </summary>
    public RelayCommand OscilloscopePropertiesCommand => new RelayCommand(OscilloscopeProperties);
    public RelayCommand ChooseStartTriggerAddressCommand => _chooseStartTriggerAddressCommand;
    public RelayCommand ChooseStopTriggerAddressCommand => _chooseStopTriggerAddressCommand;
    public RelayCommand AddOscilloscopeChannelsCommand => new RelayCommand(AddOscilloscopeChannels);
    public RelayCommand DeleteOscilloscopeChannelsCommand => _deleteOscilloscopeChannelsCommand;
    public RelayCommand ApplySystemToAllChannelsCommand => _applySystemToAllChannelsCommand;

    /// <summary>
    /// The resource prefix is followed directly by the current system's name. The name part is
    /// empty when there is no project service or no current system.
    /// </summary>
    public string CurrentSystemInfo => $"{viewmodel.Properties.Resources.CurrentSystem}{ProjectService?.CurrentSystem?.Name}";
    #endregion

    /// <summary>
    /// Undoes the subscriptions and handler registrations made in the constructor before the base
    /// class detaches.
    /// </summary>
    public override void Detach()
    {
        if(ProjectService != null)
        {
            ProjectService.SystemAdded -= ProjectService_SystemUpdate;
            ProjectService.SystemChanged -= ProjectService_SystemUpdate;
            ProjectService.SystemRemoved -= ProjectService_SystemUpdate;
        }

        if(DataEntry != null)
        {
            DataEntry.PropertyChanged -= OnDataEntryPropertyChanged;

            DataEntry.SetInteractiveBindChannelToAnotherHandler(null);
            DataEntry.SetInteractiveNoOtherUnboundChannelsHandler(null);
        }



        base.Detach();
    }

    /// <summary>
    /// After storing the selection, the setter asks the newly selected channel to raise its own
    /// property notifications so that its detail view refreshes.
    /// </summary>
    public OscilloscopeChannelDataEntry? SelectedChannel
    {
        get => DataEntry?.SelectedChannel;
        set
        {
            if(DataEntry != null)
            {
                DataEntry.SelectedChannel = value;
                OnPropertyChanged(nameof(SelectedChannel));
                UpdateButtonAreaStates();
                DataEntry?.SelectedChannel?.OnPropertiesChanged();
            }
            UpdateButtonAreaStates();
        }
    }

    /// <summary>
    /// Accepts any IList from the view, such as a multi-select list's SelectedItems. Items that are
    /// not channels are dropped, and null yields an empty selection. The getter returns the
    /// internal list.
    /// </summary>
    public IList SelectedChannels
    {
        get => _selectedchannels;
        set
        {
            _selectedchannels = new();

            if(value != null)
            {
                foreach(object item in value)
                {
                    if(item is OscilloscopeChannelDataEntry channel)
                    {
                        _selectedchannels.Add(channel);
                    }
                }
            }

            UpdateButtonAreaStates();
            OnPropertyChanged(nameof(SelectedChannels));
        }
    }

    #region Event Handlers

    /// <summary>
    /// Only the two named trigger address boxes are tracked; focus on other boxes is ignored.
    /// </summary>
    public void OnODTextBoxGotKeyboardFocus(TextBox textBox)
    {
        string? name = textBox.Name;

        if(name == _startTriggerTextBoxName)
        {
            _startTriggerTextBoxFocused = true;
        }
        else if(name == _stopTriggerTextBoxName)
        {
            _stopTriggerTextBoxFocused = true;
        }
    }

    /// <summary>
    /// On leaving an address box, the displayed address is reconciled with the entry. The work
    /// happens only if the box had focus and its field is editable. When the entry's address cannot
    /// be parsed, the address is reset to a default ODAddress.
    /// </summary>
    public void OnODTextBoxLostKeyboardFocus(TextBox textBox)
    {
        string? name = textBox.Name;
        if(name == _startTriggerTextBoxName)
        {
            if(_startTriggerTextBoxFocused)
            {
                _startTriggerTextBoxFocused = false;

                if(ShowStartTriggerObjectSelection)
                {
                    // GetRealStartTriggerAddressText is empty when the start trigger is unused or
                    // the address is Empty, so any mismatch with the raw ToString text starts the
                    // resync.
                    if(GetRealStartTriggerAddressText() != DataEntry!.StartTriggerAddress!.ToString())
                    {
                        OscilloscopeSettingsDataEntry dataEntry = DataEntry!;

                        try
                        {
                            ODAddress? address = ODAddress.FromString(DataEntry!.StartTriggerAddress!.ToString());
                            if(dataEntry.StartTriggerAddress.Equals(address))
                            {
                                if(!string.IsNullOrEmpty(GetRealStartTriggerAddressText()))
                                {
                                    DataEntry.StartTriggerAddress = ODAddress.FromString(GetRealStartTriggerAddressText());
                                }
                            }
                        }
                        catch
                        {
                            // StringToODAddress catches the failure for null input and returns a
                            // default address.
                            dataEntry.StartTriggerAddress = StringToODAddress(null!);
                        }
                    }
                }
            }
        }
        else if(name == _stopTriggerTextBoxName)
        {
            if(_stopTriggerTextBoxFocused)
            {
                _stopTriggerTextBoxFocused = false;

                if(StopTriggerEnabled)
                {
                    // Compares the entry's formatted stop address with the locally held text.
                    if(GetRealStopTriggerAddressText() != _stopTriggerAddressText)
                    {
                        OscilloscopeSettingsDataEntry dataEntry = DataEntry!;

                        try
                        {
                            ODAddress? address = ODAddress.FromString(_stopTriggerAddressText);
                            if(dataEntry.StopTriggerAddress.Equals(address))
                            {
                                // The local text parses to the entry's address, so it is replaced
                                // with the entry's own formatting of that address.
                                SetProperty(ref _stopTriggerAddressText, GetRealStopTriggerAddressText());
                            }
                        }
                        catch
                        {
                            // The local text could not be parsed, so the entry's stop address is
                            // reset to a default ODAddress.
                            dataEntry.StopTriggerAddress = StringToODAddress(null!);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles an edit in the properties grid. The grid cell is parsed into a key and value, any
    /// matching row in Properties is updated, and the value is applied to the entry's Name, Version
    /// or Description. The project is flagged as changed even when nothing was parsed.
    /// </summary>
    public override void OnCurrentCellChanged(object sender)
    {
        PnDKeyValuePair? targetKeyValue = _ucPropertiesTypeService.ParseTargetKeyValue(sender);
        if(targetKeyValue != null)
        {
            var item = Properties.FirstOrDefault(item => item.Key.Equals(targetKeyValue.Key));

            if(item != null)
            {
                item.Value = targetKeyValue.Value;
                ProjectService.HasChanged = true;
            }

            PropertiesType? propertyType = _ucPropertiesTypeService.ParsePropertyTypeDescription(targetKeyValue);
            if(propertyType != null)
            {
                // Only Name, Version and Description map to entry fields. Other property types are
                // logged and left unchanged.
                switch((PropertiesType)propertyType)
                {
                    case PropertiesType.Version:
                        DataEntry.Version = targetKeyValue.Value;
                        break;

                    case PropertiesType.Description:
                        DataEntry.Description = targetKeyValue.Value;
                        break;

                    case PropertiesType.Name:
                        DataEntry.Name = targetKeyValue.Value;
                        break;

                    default:
                        Serilog.Log.Warning("Properties View", $"Unable to update the value of the property '{propertyType}' in '{this}'.");
                        break;
                }
            }
        }
        ProjectService.HasChanged = true;
        OnPropertyChanged(nameof(Name));
    }

    /// <summary>
    /// Maps each entry property change to the view properties that depend on it. IsModified is
    /// ignored completely. Active, NumberOfSamples, NumberOfSampleBuffers and HaveCollectedData
    /// refresh the view without marking the project modified. Every other name, including names not
    /// listed here, marks it modified.
    /// </summary>
    private void OnDataEntryPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch(e.PropertyName)
        {
            case nameof(DataEntry.IsModified):
                return;
        }

        bool propertyHasChanged = true;

        switch(e.PropertyName)
        {
            case nameof(DataEntry.Active):
                propertyHasChanged = false;
                OnPropertyChanged(nameof(Active));
                OnPropertyChanged(nameof(Inactive));
                OnPropertyChanged(nameof(AnyTriggerEnabled));
                OnPropertyChanged(nameof(StartTriggerEnabled));
                OnPropertyChanged(nameof(ShowStartTriggerObjectSelection));
                OnPropertyChanged(nameof(StopTriggerEnabled));
                OnPropertyChanged(nameof(DurationVisible));
                OnPropertyChanged(nameof(Continuous));
                OnPropertyChanged(nameof(OverlapVisible));
                OnPropertyChanged(nameof(IsApplySystemToAllChannelsEnabled));
                OnPropertyChanged(nameof(IsAddOscilloscopeChannelsEnabled));
                OnPropertyChanged(nameof(IsDeleteOscilloscopeChannelsEnabled));
                break;

            case nameof(DataEntry.Realtime):
                OnPropertyChanged(nameof(StartOptions));
                OnPropertyChanged(nameof(StopOptions));
                OnPropertyChanged(nameof(StartOption));
                OnPropertyChanged(nameof(StopOption));
                OnPropertyChanged(nameof(Duration));
                break;

            case nameof(DataEntry.Duration):
                // Pushes the sender's duration back through the Duration setter so that the
                // Duration notification is raised.
                Duration = (sender as OscilloscopeSettingsDataEntry)!.Duration;
                break;

            case nameof(DataEntry.StartOption):
                RaiseStartTriggerConditionPropertiesChanged(true, false, false);
                OnPropertyChanged(nameof(StartTriggerValueLabel));
                break;

            case nameof(DataEntry.StopOption):
                OnPropertyChanged(nameof(DurationVisible));
                RaiseStopTriggerConditionPropertiesChanged(true, false, false);
                break;

            case nameof(DataEntry.NumberOfSamples):
                propertyHasChanged = false;
                break;

            case nameof(DataEntry.NumberOfSampleBuffers):
                propertyHasChanged = false;
                break;

            case nameof(DataEntry.UsingBuffersLimit):
                OnPropertyChanged(nameof(DurationVisible));
                break;

            case nameof(DataEntry.UsingStartTrigger):
                {
                    // Reassigns the address from its formatted text when the start trigger is in
                    // use and the address is not Empty. When the trigger is now off, the text is
                    // empty and the address is left alone.
                    if(!string.IsNullOrEmpty(GetRealStartTriggerAddressText()))
                    {
                        DataEntry.StartTriggerAddress = ODAddress.FromString(GetRealStartTriggerAddressText());
                    }

                    RaiseStartTriggerConditionPropertiesChanged(true, true, true);
                    OnPropertyChanged(nameof(AnyTriggerEnabled));
                }
                break;

            case nameof(DataEntry.UsingStopTrigger):
                {
                    // Resyncs the local stop text. When the stop trigger is turned off, the text
                    // becomes empty.
                    SetProperty(ref _stopTriggerAddressText, GetRealStopTriggerAddressText());

                    RaiseStopTriggerConditionPropertiesChanged(true, true, true);
                    OnPropertyChanged(nameof(AnyTriggerEnabled));
                }
                break;

            case nameof(DataEntry.RepetitionAllowed):
                OnPropertyChanged(nameof(Continuous));
                OnPropertyChanged(nameof(OverlapVisible));
                break;

            case nameof(DataEntry.OverlapAllowed):
                OnPropertyChanged(nameof(Continuous));
                OnPropertyChanged(nameof(OverlapVisible));
                break;

            case nameof(DataEntry.StartTriggerCondition):
                OnPropertyChanged(nameof(StartTriggerCondition));
                OnPropertyChanged(nameof(StartTriggerValueLabel));
                RaiseStartTriggerConditionPropertiesChanged(true, false, false);
                break;

            case nameof(DataEntry.StartTriggerAddress):
                // Clears the cached entry and validation so that the tooltip and validity are
                // recomputed for the new address.
                ResetStartTriggerAddressEntry();
                RaiseStartTriggerConditionPropertiesChanged(false, false, true);
                break;

            case nameof(DataEntry.StartTriggerValue):
                RaiseStartTriggerConditionPropertiesChanged(false, true, false);
                break;

            case nameof(DataEntry.StopTriggerCondition):
                OnPropertyChanged(nameof(StopTriggerCondition));
                OnPropertyChanged(nameof(StopTriggerValueLabel));
                RaiseStopTriggerConditionPropertiesChanged(true, false, false);
                break;

            case nameof(DataEntry.StopTriggerAddress):
                ResetStopTriggerAddressEntry();
                RaiseStopTriggerConditionPropertiesChanged(false, false, true);
                break;

            case nameof(DataEntry.StopTriggerValue):
                RaiseStopTriggerConditionPropertiesChanged(false, true, false);
                break;

            case nameof(DataEntry.Repetitive):
                OnPropertyChanged(nameof(Continuous));
                OnPropertyChanged(nameof(OverlapVisible));
                OnPropertyChanged(nameof(Repetetive));
                break;

            case nameof(DataEntry.HaveCollectedData):
                propertyHasChanged = false;
                break;

            case nameof(DataEntry.Name):
                OnPropertyChanged(nameof(Name));
                // Keeps the dialog caption in step with a renamed entry.
                WindowCaption = Name;
                break;
        }

        // Expects the module's grandparent, when present, to be a PnDProject.
        if(propertyHasChanged && StructureModule!.Parent?.Parent != null)
        {
            (StructureModule.Parent.Parent as PnDProject)!.IsModified = true;
        }
    }

    #endregion Event Handlers

    #region Trigger

    /// <summary>
    /// Returns the formatted start address, or an empty string when the start trigger is unused or
    /// the address is null or Empty.
    /// </summary>
    private string GetRealStartTriggerAddressText()
    {
        OscilloscopeSettingsDataEntry dataEntry = DataEntry!;

        if(dataEntry.UsingStartTrigger)
        {
            ODAddress? odAddress = dataEntry?.StartTriggerAddress;

            if(odAddress != null && !odAddress.Empty)
            {
                return odAddress.ToString();
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Same as the start variant, but the stop address is read without a null check.
    /// </summary>
    private string GetRealStopTriggerAddressText()
    {
        OscilloscopeSettingsDataEntry dataEntry = DataEntry!;

        if(dataEntry.UsingStopTrigger)
        {
            ODAddress odAddress = dataEntry!.StopTriggerAddress;

            if(!odAddress.Empty)
            {
                return odAddress.ToString();
            }
        }

        return string.Empty;
    }

    private bool IsTriggerValid(bool startTrigger)
    {
        return string.IsNullOrEmpty(ValidateTrigger(startTrigger));
    }

    /// <summary>
    /// Returns an empty string when the trigger is valid or unused, and otherwise a message.
    /// Validation can also resync the address. The start text comes from the entry itself, while
    /// the stop text comes from the local field. Blank text in a shown field yields the
    /// required-entry message. Otherwise the text is parsed, and if the result differs from the
    /// entry's address the entry's address wins. Finally, the cached entry validation is returned.
    /// </summary>
    private string ValidateTrigger(bool startTrigger)
    {
        OscilloscopeSettingsDataEntry dataEntry = DataEntry!;

        if(startTrigger ? dataEntry.UsingStartTrigger : dataEntry.UsingStopTrigger)
        {
            string address = (startTrigger ? DataEntry!.StartTriggerAddress!.ToString() : _stopTriggerAddressText).Trim();

            if(address.Length < 1)
            {
                // Blank text is allowed without a message when the field is not editable.
                if(startTrigger ? ShowStartTriggerObjectSelection : StopTriggerEnabled)
                {
                    return _ODEntryRequired;
                }
            }

            ODAddress? addressE = StringToODAddress(address);
            ODAddress? dataEntryAddressE = startTrigger ? dataEntry.StartTriggerAddress : dataEntry.StopTriggerAddress;

            if(!addressE.Equals(dataEntryAddressE))
            {
                address = dataEntryAddressE.ToString();

                if(startTrigger)
                {
                    if(!string.IsNullOrEmpty(GetRealStartTriggerAddressText()))
                    {
                        dataEntry.StartTriggerAddress = ODAddress.FromString(GetRealStartTriggerAddressText());
                    }
                }
                else
                {
                    // For the stop trigger, the local text is overwritten with the entry's
                    // address, for example after malformed text parsed to a default address that
                    // differs from the entry's.
                    SetProperty(ref _stopTriggerAddressText, address);
                }
            }

            string validation = startTrigger ? GetStartTriggerAddressEntryValidation() : GetStopTriggerAddressEntryValidation();
            if(!string.IsNullOrEmpty(validation))
            {
                return validation;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Prefers the validation message. Otherwise it shows the address text followed directly by the
    /// name of the object-dictionary entry, when one is found.
    /// </summary>
    private string GetTriggerToolTip(bool startTrigger)
    {
        string validation = ValidateTrigger(startTrigger);
        if(!string.IsNullOrEmpty(validation))
        {
            return validation;
        }

        string address = startTrigger ? GetRealStartTriggerAddressText() : GetRealStopTriggerAddressText();
        service.od.ObjectSubEntryBase? entry = startTrigger ? GetStartTriggerAddressEntry() : GetStopTriggerAddressEntry();

        if(entry != null)
            address += entry.Name;

        return address;
    }

    #endregion Trigger

    #region Specific

    /// <summary>
    /// The setter always raises the notification, even when the value is unchanged.
    /// </summary>
    public bool SettingsVisible
    {
        get => _settingsVisible;
        set
        {
            _settingsVisible = value;
            OnPropertyChanged(nameof(SettingsVisible));
        }
    }

    /// <summary>
    /// Multiple means two or more channels selected. Single means at most one, so with nothing
    /// selected IsSingleSelection is true and IsMultipleSelection is false.
    /// </summary>
    public bool IsMultipleSelection => !(_selectedchannels == null || _selectedchannels.Count < 2);
    public bool IsSingleSelection => !(_selectedchannels == null || _selectedchannels.Count > 1);

    public RelayCommand ToggleSettingsCommand
    {
        get { return new RelayCommand(OnToggleSettings); }
    }

    /// <summary>
    /// Flips the panel's visibility through the setter so that the view is notified.
    /// </summary>
    private void OnToggleSettings()
    {
        SettingsVisible = !_settingsVisible;
    }

    /// <summary>
    /// Rebuilds the properties table with Name, Version and Description rows. It then shows this
    /// view model as a dialog through the base DialogService. Grid edits come back through
    /// OnCurrentCellChanged.
    /// </summary>
    private void OscilloscopeProperties()
    {
        OscilloscopeSettingsDataEntry dataEntry = DataEntry!;

        dataEntry.Properties = new();
        ObservableCollection<PnDKeyValuePair> items = dataEntry.Properties;

        if(!items.Any())
        {
            items.Add(new PnDKeyValuePair(EnumHelper.Descripion(PropertiesType.Name)!, dataEntry.Name));
            items.Add(new PnDKeyValuePair(EnumHelper.Descripion(PropertiesType.Version)!, dataEntry.Version));
            items.Add(new PnDKeyValuePair(EnumHelper.Descripion(PropertiesType.Description)!, dataEntry.Description));
        }

        WindowCaption = dataEntry.Name;

        DialogService.ShowDialog(this);
    }

    /// <summary>
    /// Opens the parameters wizard on its list page for network elements. It returns the index and
    /// subindex of the first selected element, or null when the dialog is cancelled or nothing is
    /// selected.
    /// </summary>
    private ODAddress? ChooseTriggerODEntry()
    {
        ParametersWizardViewModel parametersWizard = IocHandler.Instance.ServiceProvider.GetRequiredService<ParametersWizardViewModel>();

        parametersWizard.ActivePage = (int)ParameterActivePage.List;
        parametersWizard.ParameterType = SimpleParametersTypeEnumerator.NetworkElement;

        bool? result = _dialogService.ShowDialog(parametersWizard);

        if(result is true)
        {
            if(parametersWizard.DataEntryCollection?.Count > 0)
            {
                IObjectDictionaryElement dictionaryElement = (parametersWizard.DataEntryCollection[0] as IObjectDictionaryElement)!;
                return new ODAddress(dictionaryElement.Index, dictionaryElement.SubIndex);
            }
        }

        return null;
    }

    /// <summary>
    /// A null or Empty choice leaves the current start address unchanged.
    /// </summary>
    private void ChooseStartTriggerAddress()
    {
        ODAddress? odAddress = ChooseTriggerODEntry();
        if(odAddress is not null && !odAddress.Empty)
        {
            StartTriggerAddressText = odAddress.ToString();
        }
    }

    /// <summary>
    /// Goes through StopTriggerAddressText, so both the local text and the entry are updated.
    /// </summary>
    private void ChooseStopTriggerAddress()
    {
        ODAddress? odAddress = ChooseTriggerODEntry();
        if(odAddress is not null && !odAddress.Empty)
        {
            StopTriggerAddressText = odAddress.ToString();
        }
    }

    /// <summary>
    /// Unlike the trigger chooser, this adds every element selected in the wizard as a channel,
    /// then refreshes the buttons and notifies listeners of the channel list change.
    /// </summary>
    private void AddOscilloscopeChannels()
    {
        ParametersWizardViewModel parametersWizard = IocHandler.Instance.ServiceProvider.GetRequiredService<ParametersWizardViewModel>();

        parametersWizard.ActivePage = (int)ParameterActivePage.List;
        parametersWizard.ParameterType = SimpleParametersTypeEnumerator.NetworkElement;

        bool? result = _dialogService.ShowDialog(parametersWizard);

        if(result is true)
        {
            // Cast throws InvalidCastException if any selected item does not implement
            // IObjectDictionaryElement.
            IEnumerable<IObjectDictionaryElement> dictionaryElements = parametersWizard.DataEntryCollection.Cast<IObjectDictionaryElement>();
            DataEntry!.AddChannels(dictionaryElements);
            UpdateButtonAreaStates();
            WeakReferenceMessenger.Default.Send(new NotificationMessage(MessageChannelUpdate));
        }
    }

    /// <summary>
    /// After a confirmation showing the number of selected channels, the channels are removed from
    /// the entry and each one is disposed. The selection is cleared, and the remaining channels
    /// renumber their rows before listeners are notified.
    /// </summary>
    private void DeleteOscilloscopeChannels()
    {
        if(_selectedchannels == null)
            return;

        string msg = string.Format(viewmodel.Properties.Resources.OscilloscopeSettingsViewModel_DeleteOscilloscopeChannels_Are_you_sure_you_want_to_delete_the_selected__0__channel_s__, _selectedchannels.Count);
        if(_dialogMessageService.ShowQuestion(msg, viewmodel.Properties.Resources.msgDelete))
        {
            DataEntry!.RemoveChannels(_selectedchannels);
            // Disposal comes after RemoveChannels, so the entry no longer holds the channels being
            // disposed.
            _selectedchannels.ForEach(c => { c.Dispose(); });
            _selectedchannels = new();
            OnPropertyChanged(nameof(SelectedChannels));

            foreach(OscilloscopeChannelDataEntry channel in DataEntry.AllChannels)
            {
                channel.UpdateRowNumbers();
            }

            UpdateButtonAreaStates();
            WeakReferenceMessenger.Default.Send(new NotificationMessage(MessageChannelUpdate));
        }
    }

    /// <summary>
    /// Runs only with exactly one channel selected. That channel's system ID is copied to every
    /// entry in ChannelDataEntries, including the selected channel itself.
    /// </summary>
    private void ApplySystemToAllChannels()
    {
        if(_selectedchannels.Count == 1)
        {
            Guid id = _selectedchannels[0].SelectedSystemID;

            foreach(OscilloscopeChannelDataEntry ch in DataEntry!.ChannelDataEntries)
            {
                ch.SelectedSystemID = id;
            }

            UpdateButtonAreaStates();
            WeakReferenceMessenger.Default.Send(new NotificationMessage(MessageChannelUpdate));
        }
    }

    /// <summary>
    /// Channels can be added, deleted or changed only while the oscilloscope is inactive. Deleting
    /// needs at least one selected channel, and applying the system needs exactly one.
    /// </summary>
    public bool IsAddOscilloscopeChannelsEnabled => Inactive;

    public bool IsDeleteOscilloscopeChannelsEnabled => _selectedchannels != null && _selectedchannels.Count >= 1 && Inactive;

    public bool IsApplySystemToAllChannelsEnabled => _selectedchannels != null && _selectedchannels.Count == 1 && Inactive;

    /// <summary>
    /// The start address chooser is enabled exactly when the start trigger object field is shown.
    /// </summary>
    private bool IsChooseStartTriggerAddressEnabled()
    {
        return ShowStartTriggerObjectSelection;
    }

    private bool IsChooseStopTriggerAddressEnabled()
    {
        return StopTriggerEnabled;
    }

    /// <summary>
    /// Clearing both caches forces the next tooltip or validity read to query the entry again.
    /// </summary>
    private void ResetStartTriggerAddressEntry()
    {
        _startTriggerAddressEntryValidation = null;
        _startTriggerAddressEntry = null;
    }

    private void ResetStopTriggerAddressEntry()
    {
        _stopTriggerAddressEntryValidation = null;
        _stopTriggerAddressEntry = null;
    }

    /// <summary>
    /// Groups the notifications by what changed. A condition change refreshes the enable and
    /// visibility state and the chooser's CanExecute. A source change refreshes the address text,
    /// tooltip and validity. Any change refreshes the value and its validation. For example, a new
    /// StartTriggerAddress passes only the source flag.
    /// </summary>
    private void RaiseStartTriggerConditionPropertiesChanged(bool conditionChanged, bool valueChanged, bool sourceChanged)
    {
        if(conditionChanged)
        {
            OnPropertyChanged(nameof(StartTriggerEnabled));
            OnPropertyChanged(nameof(ShowStartTriggerObjectSelection));
            _chooseStartTriggerAddressCommand.NotifyCanExecuteChanged();
        }

        if(sourceChanged)
        {
            OnPropertyChanged(nameof(StartTriggerAddressText));
            OnPropertyChanged(nameof(StartTriggerAddressToolTip));
            OnPropertyChanged(nameof(StartTriggerAddressValid));
        }

        if(conditionChanged || sourceChanged || valueChanged)
        {
            OnPropertyChanged(nameof(StartTriggerValue));
            OnPropertyChanged(nameof(InvalidStartTriggerValue));
            OnPropertyChanged(nameof(InvalidStartTriggerValueToolTip));
        }
    }

    /// <summary>
    /// Mirrors the start variant. There is no stop object-visibility property to refresh, so the
    /// condition flag only updates the enable state and the chooser.
    /// </summary>
    private void RaiseStopTriggerConditionPropertiesChanged(bool conditionChanged, bool valueChanged, bool sourceChanged)
    {
        if(conditionChanged)
        {
            OnPropertyChanged(nameof(StopTriggerEnabled));
            _chooseStopTriggerAddressCommand.NotifyCanExecuteChanged();
        }

        if(sourceChanged)
        {
            OnPropertyChanged(nameof(StopTriggerAddressText));
            OnPropertyChanged(nameof(StopTriggerAddressToolTip));
            OnPropertyChanged(nameof(StopTriggerAddressValid));
        }

        if(conditionChanged || valueChanged || sourceChanged)
        {
            OnPropertyChanged(nameof(StopTriggerValue));
            OnPropertyChanged(nameof(InvalidStopTriggerValue));
            OnPropertyChanged(nameof(InvalidStopTriggerValueToolTip));
        }
    }

    /// <summary>
    /// Caches the entry's validation of StartTriggerAddress. A null result is not cached, so the
    /// entry is asked again on the next call.
    /// </summary>
    private string GetStartTriggerAddressEntryValidation()
    {
        if(_startTriggerAddressEntryValidation == null)
        {
            _startTriggerAddressEntryValidation = DataEntry!.ValidateField(nameof(DataEntry.StartTriggerAddress));
        }

        return _startTriggerAddressEntryValidation!;
    }

    private string GetStopTriggerAddressEntryValidation()
    {
        if(_stopTriggerAddressEntryValidation == null)
        {
            _stopTriggerAddressEntryValidation = DataEntry!.ValidateField(nameof(DataEntry.StopTriggerAddress));
        }

        return _stopTriggerAddressEntryValidation!;
    }

    /// <summary>
    /// Returns null without touching the cache while the start trigger is unused. A null lookup
    /// result is not cached, so the lookup repeats on the next call.
    /// </summary>
    private service.od.ObjectSubEntryBase? GetStartTriggerAddressEntry()
    {
        OscilloscopeSettingsDataEntry dataEntry = DataEntry!;
        if(!dataEntry.UsingStartTrigger)
        {
            return null;
        }

        if(_startTriggerAddressEntry == null)
        {
            _startTriggerAddressEntry = dataEntry.GetStartTriggerAddressEntry();
        }

        return _startTriggerAddressEntry;
    }

    /// <summary>
    /// Same caching rules as the start variant, applied to the stop trigger entry.
    /// </summary>
    private service.od.ObjectSubEntryBase? GetStopTriggerAddressEntry()
    {
        OscilloscopeSettingsDataEntry dataEntry = DataEntry!;
        if(!dataEntry.UsingStopTrigger)
        {
            return null;
        }

        if(_stopTriggerAddressEntry == null)
        {
            _stopTriggerAddressEntry = dataEntry.GetStopTriggerAddressEntry();
        }

        return _stopTriggerAddressEntry;
    }

    /// <summary>
    /// Called when the data structure wants to bind a channel to another.
    /// </summary>
    private OscilloscopeChannelDataEntry? InteractiveBindChannelToAnother(OscilloscopeChannelDataEntry oscilloscopeChannel)
    {
        // The channel returned by the bind dialog is handed back to the data entry as its answer.
        return BindOscilloscopeChannelDialogViewModel.Execute(oscilloscopeChannel);
    }
    /// <summary>
    /// Called when the data structure doesn't allow another bound channel.
    /// </summary>
    private void InteractiveNoOtherUnboundChannels()
    {
        // Informs the user through the dialog message service, using the common bind caption as
        // the title.
        _dialogMessageService.ShowInfo(viewmodel.Properties.Resources.OscilloscopeSettingsViewModel_InteractiveNoOtherUnboundChannels_There_are_no_other__unbound_channels_, pnds.core.Properties.Resources.common_Bind);
    }

    #endregion Specific
}
