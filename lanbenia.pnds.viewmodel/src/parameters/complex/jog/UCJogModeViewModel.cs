/*
 * Drives a manual jog panel for one system's motor and keeps the panel's settings in a
 * JogModeModuleEntry. The constructor loads acceleration, deceleration, start/stop mode and the
 * expander state from the entry, and each later change is written back to the entry and marks the
 * project as changed. Mouse commands and arrow keys start motion through MoveMotor, and a stop
 * halts it. Stop uses either a quick stop or a zero-velocity move, depending on SelectedStopValue.
 * The jogActive flag admits a start only while no jog is active and a stop only while one is, so
 * repeated press events send nothing more to the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.od;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.application.visibility;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages;
using Serilog;

namespace lanbenia.pnds.viewmodel.parameters.complex.jog;

/// <summary>
///    Modul UC_JogMode
/// </summary>
public partial class UCJogModeViewModel
    : UCBaseViewModel, IControlsStateController
{

    /// <summary>
    /// Built once in the constructor from the module entry and the user level service, with the
    /// standard jog editability strategy set on it.
    /// </summary>
    private readonly JogEditabilityContext jogEditabilityContext;

    /// <summary>
    /// Resolved from the IoC container in the constructor; shows the velocity check info and motor
    /// error dialogs.
    /// </summary>
    private readonly IDialogMessage _dialogMessageService;

    /// <summary>
    /// Set true after a start passes its checks, and set false by a stop or by a failed MoveMotor;
    /// key auto-repeat therefore does not resend the start sequence.
    /// </summary>
    private bool jogActive = false;

    private bool isEnabled = false;
    /// <summary>
    /// Set in the constructor from test mode and the NanoJ program state, and recomputed in
    /// SetEnableDisableControlsState; it gates both Load...FromDevice commands and picks the button
    /// tooltips.
    /// </summary>
    private bool isJogButtonsEnabled = false;

    /// <summary>
    /// Zero means "not set": ReadAccDecIfNotSet then fills it from the device, and MoveMotor skips
    /// writing it, leaving the device's own value in effect.
    /// </summary>
    [ObservableProperty] private uint _acceleration;
    [ObservableProperty] private uint _deceleration;
    [ObservableProperty]private JogStartMode _selectedStartValue;

    /// <summary>
    /// Offers a single start mode; the string is the display text and the enum is the stored value.
    /// </summary>
    [ObservableProperty] private List<KeyValuePair<string, JogStartMode>> _startModes = [
             new("Acceleration", JogStartMode.Acceleration)

    ];
    /// <summary>
    /// Picks how OnStopJogCommand halts the motor, and whether InterruptStopIfNeeded checks for
    /// remaining motion.
    /// </summary>
    [ObservableProperty]private JogStopMode _selectedStopValue;

    /// <summary>
    /// Display pairs for the stop mode combo; any value other than Deceleration quick-stops in
    /// OnStopJogCommand.
    /// </summary>
    [ObservableProperty]private List<KeyValuePair<string, JogStopMode>> _stopModes = [
            new("Shutdown", JogStopMode.Shutdown),
            new("Deceleration", JogStopMode.Deceleration)

    ];
    [ObservableProperty] private bool _additionalSettingsExpanded;
    #region Constructors

    /// <summary>
    /// The generated setters run the On...Changed hooks only when the new value differs from the
    /// field's default. A stored nonzero acceleration, for example, is written back to the entry
    /// and sets ProjectService.HasChanged during construction.
    /// </summary>
    public UCJogModeViewModel(JogModeModuleEntry moduleEntry, ModuleEntryTreeViewModel? parentViewModel) : base(moduleEntry, parentViewModel)
    {
        _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
        jogEditabilityContext = new JogEditabilityContext(this.ModuleEntry, this.UserLevelService);
        jogEditabilityContext.SetEditabilityStrategy(new application.visibility.strategies.editability.StandardJogEditabilityStrategy());
        IsJogButtonsEnabled = moduleEntry.GetPnDSystem().State == SystemState.TestModus &&
                              !moduleEntry.GetPnDSystem().IsNanoJProgramRunning;
        // Removing the handler before adding it keeps this instance subscribed at most once.
        ProjectService.ConnectionStateChanged -= ProjectService_ConnectionStateChanged;
        ProjectService.ConnectionStateChanged += ProjectService_ConnectionStateChanged;
        Acceleration = JogModeModuleEntry.Acceleration;
        Deceleration = JogModeModuleEntry.Deceleration;
        SelectedStartValue = JogModeModuleEntry.StartMode;
        SelectedStopValue = JogModeModuleEntry.StopMode;
        AdditionalSettingsExpanded = JogModeModuleEntry.AdditionalSettingsExpanded;
        // Runs after the stored values are loaded, so only values that are still zero are replaced
        // by the device's values.
        ReadAccDecIfNotSet();
    }
    private void ReadAccDecIfNotSet()
    {
        if(Acceleration==0) ReadAccelerationValue();
        if(Deceleration==0) ReadDecelerationValue();
    }

    /// <summary>
    /// Disposes the view when LoadView returns a disposable one, then unsubscribes from
    /// ProjectService so no connection event reaches this detached instance, and finally lets the
    /// base class detach.
    /// </summary>
    public override void Detach()
    {
        if (IocHandler.Instance.LoadView(this.GetType()) is IDisposable disposable)
        {
            disposable.Dispose();
        }

        //de-register
        if (ProjectService != null)
        {
                ProjectService.ConnectionStateChanged -= ProjectService_ConnectionStateChanged;
        }
        base.Detach();
    }
    /// <summary>
    /// Rereads acceleration and deceleration only when this entry's own device connects.
    /// IsJogConsoleAvailable is refreshed on every connection change, because it depends on the
    /// connection state.
    /// </summary>
    private void ProjectService_ConnectionStateChanged(object? sender, SystemConnectionChangedEventArgs e)
    {
        if (this.JogModeModuleEntry.GetPnDSystem().SystemDevice == e.Device
            && e.Connected)
        {
            ReadAccDecIfNotSet();
        }
        OnPropertyChanged("IsJogConsoleAvailable");
    }

    #endregion


    #region View Properties

    /// <summary>
    /// True with no project service or no connected system; otherwise true only while the current
    /// device has its Profinet controller disabled.
    /// </summary>
    public bool IsJogConsoleAvailable
    {
        get
        {
            if (ProjectService == null || ProjectService.IsCurrentSystemConnected == false)
            {
                return true;
            }
            return (ProjectService.CurrentSystem.SystemDevice.IsProfinetControllerEnabled == false);
        }
    }

    public bool IsEnabled
    {
        get
        {
            return this.isEnabled;
        }
        set
        {
            this.isEnabled = value;
            OnPropertyChanged("IsEnabled");
        }
    }
    /// <summary>
    /// The setter also raises both tooltip properties, because they are computed from the same
    /// backing field.
    /// </summary>
    public bool IsJogButtonsEnabled
    {
        get
        {
            return isJogButtonsEnabled;
        }
        set
        {
            isJogButtonsEnabled = value;
            OnPropertyChanged("IsJogButtonsEnabled");
            OnPropertyChanged(nameof(LeftButtonTooltip));
            OnPropertyChanged(nameof(RightButtonTooltip));
        }
    }

    public string LeftButtonTooltip => isJogButtonsEnabled
        ? lanbenia.pnds.viewmodel.Properties.Resources.UCJogModeViewModel_LeftButtonTooltip_Move_left
        : lanbenia.pnds.viewmodel.Properties.Resources.UCJogModeViewModel_LeftButtonTooltip_No_device_connected_;

    /// <summary>
    /// In the disabled case this reuses the left button's "no device connected" resource.
    /// </summary>
    public string RightButtonTooltip => isJogButtonsEnabled
        ? lanbenia.pnds.viewmodel.Properties.Resources.UCJogModeViewModel_RightButtonTooltip_Move_right
        : lanbenia.pnds.viewmodel.Properties.Resources.UCJogModeViewModel_LeftButtonTooltip_No_device_connected_;

    #endregion
    #region Pressed Command Properties

    /// <summary>
    /// Each read builds a new command. The handler gets non-null mouse arguments, which makes it
    /// run InterruptStopIfNeeded first; this one starts fast motion at negative velocity.
    /// </summary>
    public RelayCommand<MouseEventArgs> CounterclockwiseMouseLeftDownCommand
    {
        get
        {
            return new RelayCommand<MouseEventArgs>(OnCounterclockwiseMouseLeftDownCommand);
        }
    }

    public RelayCommand<MouseEventArgs> ClockwiseMouseLeftDownCommand
    {
        get
        {
            return new RelayCommand<MouseEventArgs>(OnClockwiseMouseLeftDownCommand);
        }
    }

    public RelayCommand<MouseEventArgs> CounterclockwiseSlowMouseLeftDownCommand
    {
        get
        {
            return new RelayCommand<MouseEventArgs>(OnCounterclockwiseSlowMouseLeftDownCommand);
        }
    }

    public RelayCommand<MouseEventArgs> ClockwiseSlowMouseLeftDownCommand
    {
        get
        {
            return new RelayCommand<MouseEventArgs>(OnClockwiseSlowMouseLeftDownCommand);
        }
    }

    /// <summary>
    /// Ends a jog started by any of the four mouse commands or by an arrow key.
    /// </summary>
    public RelayCommand<MouseEventArgs> StopJogCommand
    {
        get
        {
            return new RelayCommand<MouseEventArgs>(OnStopJogCommand);
        }
    }
    #endregion


    /// <summary>
    /// Reads only while the jog buttons are enabled and the device reports Connected; assigning the
    /// result runs OnAccelerationChanged, which stores it in the entry.
    /// </summary>
    [RelayCommand]
    private void LoadAccelerationFromDevice()
    {
        if(IsJogButtonsEnabled && ModuleEntry.GetSystemDeviceConnectionState() == Nlc.DeviceConnectionStateInfo.Connected)
        {
            ReadAccelerationValue();
        }
    }
    private void ReadAccelerationValue()
    {
        var device=ModuleEntry.GetPnDSystem().SystemDevice;
        // Returns without changing Acceleration when the device is disconnected, so a zero value
        // stays zero until the next connect event.
        if(device.IsDisconnected) return;
        Acceleration = (uint)device.ReadObject(OdAddress.ProfileAcceleration_x6083_x00.Index,
            OdAddress.ProfileAcceleration_x6083_x00.SubIndex);
    }
    [RelayCommand]
    private void LoadDecelerationFromDevice()
    {
        if (IsJogButtonsEnabled && ModuleEntry.GetSystemDeviceConnectionState() == Nlc.DeviceConnectionStateInfo.Connected)
        {
            ReadDecelerationValue();
        }
    }
    private void ReadDecelerationValue()
    {
        var device = ModuleEntry.GetPnDSystem().SystemDevice;
        if (device.IsDisconnected) return;
        Deceleration = (uint)device.ReadObject(OdAddress.ProfileDeceleration_x6084_x00.Index,
            OdAddress.ProfileDeceleration_x6084_x00.SubIndex);
    }

    /// <summary>
    /// Generated hook that runs after the value changes; it mirrors the property into the module
    /// entry and flags the project for saving.
    /// </summary>
    partial void OnAccelerationChanged(uint value)
    {
        JogModeModuleEntry.Acceleration = Acceleration;
        ProjectService.HasChanged = true;
    }

    partial void OnDecelerationChanged(uint value)
    {
        JogModeModuleEntry.Deceleration = Deceleration;
        ProjectService.HasChanged = true;
    }

    partial void OnSelectedStartValueChanged(JogStartMode value)
    {
        JogModeModuleEntry.StartMode = SelectedStartValue;
        ProjectService.HasChanged = true;
    }

    partial void OnSelectedStopValueChanged(JogStopMode value)
    {
        JogModeModuleEntry.StopMode = SelectedStopValue;
        ProjectService.HasChanged = true;
    }

    partial void OnAdditionalSettingsExpandedChanged(bool value)
    {
        JogModeModuleEntry.AdditionalSettingsExpanded = AdditionalSettingsExpanded;
        ProjectService.HasChanged = true;
    }

    #region Model Properties

    /// <summary>
    /// Stored directly in the entry's TargetVelocity.Value, so the project is flagged even when the
    /// same value is set again.
    /// </summary>
    public uint TargetVelocity
    {
        get
        {
            return this.JogModeModuleEntry.TargetVelocity.Value;
        }
        set
        {
            this.JogModeModuleEntry.TargetVelocity.Value = value;
            ProjectService.HasChanged = true;
            OnPropertyChanged("TargetVelocity");
        }
    }

    public uint TargetVelocitySlow
    {
        get
        {
            return this.JogModeModuleEntry.TargetVelocitySlow.Value;
        }
        set
        {
            this.JogModeModuleEntry.TargetVelocitySlow.Value = value;
            ProjectService.HasChanged = true;
            OnPropertyChanged("TargetVelocitySlow");
        }
    }

    /// <summary>
    /// Returns null if the entry is of another type; SetModuleEntry casts directly, so a wrong type
    /// throws there instead.
    /// </summary>
    public JogModeModuleEntry JogModeModuleEntry
    {
        get
        {
            return ModuleEntry as JogModeModuleEntry;
        }
    }

    protected override void SetModuleEntry(ModuleEntry newModuleEntry)
    {
        base.SetModuleEntry((JogModeModuleEntry)newModuleEntry);
    }

    /// <summary>
    /// All four conditions must hold. With the null-conditional operators, a missing system or
    /// device yields false, and a null DeviceIsInError also gives false, because null == false is
    /// false; either way the buttons are disabled.
    /// </summary>
    public override void SetEnableDisableControlsState(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (this._moduleEntry != null)
        {
            IsJogButtonsEnabled = _moduleEntry.GetPnDSystem()?.SystemDevice?.ConnectionState == Nlc.DeviceConnectionStateInfo.Connected
               && _moduleEntry.GetPnDSystem()?.State == SystemState.TestModus
                && _moduleEntry.GetPnDSystem()?.DeviceIsInError == false
                && _moduleEntry.GetPnDSystem()?.IsNanoJProgramRunning == false;
        }
        base.SetEnableDisableControlsState(sender, e);
    }

    #endregion

    #region Command Methods

    /// <summary>
    /// Fast must be strictly greater than slow: 500 and 500 shows the info dialog and returns
    /// false. The start handlers call this first, so the dialog appears even while a jog is active
    /// or the device is disconnected.
    /// </summary>
    private bool CheckFastSlowVelocities()
    {
        if (TargetVelocity <= TargetVelocitySlow)
        {
            _dialogMessageService.ShowInfo(
                lanbenia.pnds.viewmodel.Properties.Resources
                    .UCJogModeViewModel_CheckFastSlowVelocities_The_velocity_in_slow_motion_must_be_less_than_the_velocity_in_fast_motion_,
                "Target velocity");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Acts only when the device is connected and a jog is active. The flag is cleared before any
    /// device call, so a throwing stop still leaves the panel ready for a new start.
    /// </summary>
    private void OnStopJogCommand(MouseEventArgs mouseArgs)
    {
        if (ModuleEntry.GetSystemDeviceConnectionState() == Nlc.DeviceConnectionStateInfo.Connected)
        {
            if (jogActive == true)
            {
                this.jogActive = false;
                switch (SelectedStopValue)
                {
                    case JogStopMode.Shutdown:
                        this.ModuleEntry.GetPnDSystem().SystemDevice.MotorQuickStop();
                        break;
                    case JogStopMode.Deceleration:
                        // Runs the full MoveMotor sequence with target velocity 0, so the drive
                        // stops with the written Deceleration profile instead of a quick stop.
                        MoveMotor(0);
                        break;
                    default:
                        this.ModuleEntry.GetPnDSystem().SystemDevice.MotorQuickStop();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The keyboard path passes null, because KeyPress decides on its own whether to run
    /// InterruptStopIfNeeded. A TargetVelocity of 300 is sent as -300; values above int.MaxValue
    /// wrap to negative under the default unchecked cast.
    /// </summary>
    private void OnCounterclockwiseMouseLeftDownCommand(MouseEventArgs mouseArgs)
    {
        if (mouseArgs != null) InterruptStopIfNeeded();
        if (CheckFastSlowVelocities() && jogActive == false && ModuleEntry.GetSystemDeviceConnectionState() == Nlc.DeviceConnectionStateInfo.Connected)
        {
            // Posts the "moving started" notification through the weak-reference messenger before
            // any device write.
            WeakReferenceMessenger.Default.Send(new lanbenia.wpfbase.messages.galasoft.NotificationMessage(lanbenia.pnds.viewmodel.Properties.Resources
                .UCJogModeViewModel_OnCounterclockwiseMouseLeftDownCommand_Moving_started));
            jogActive = true;
            MoveMotor(-1 * (int)TargetVelocity);
        }
    }

    /// <summary>
    /// Only for Deceleration stops. A nonzero actual velocity means an earlier zero-velocity stop
    /// has not finished, so the motor is quick-stopped and the calling thread waits 100 ms before
    /// the new start.
    /// </summary>
    private void InterruptStopIfNeeded()
    {
        if (SelectedStopValue == JogStopMode.Deceleration)
        {
            var velocity = ModuleEntry.GetPnDSystem().SystemDevice.ReadObject(OdAddress.VelocityActualValue_x606C_x00.Index, OdAddress.VelocityActualValue_x606C_x00.SubIndex);
            if (velocity != 0)
            {
                ModuleEntry.GetPnDSystem().SystemDevice.MotorQuickStop();
                Task.Delay(100).GetAwaiter().GetResult();
            }
        }
    }

    private void OnClockwiseMouseLeftDownCommand(MouseEventArgs mouseArgs)
    {
        if (mouseArgs != null) InterruptStopIfNeeded();
        if (CheckFastSlowVelocities() && jogActive == false && ModuleEntry.GetSystemDeviceConnectionState() == Nlc.DeviceConnectionStateInfo.Connected)
        {
            WeakReferenceMessenger.Default.Send(new lanbenia.wpfbase.messages.galasoft.NotificationMessage(lanbenia.pnds.viewmodel.Properties.Resources
                .UCJogModeViewModel_OnCounterclockwiseMouseLeftDownCommand_Moving_started));
            jogActive = true;
            MoveMotor((int)TargetVelocity);
        }
    }

    /// <summary>
    /// Last arrow key pressed; holding an arrow repeats the same key, so InterruptStopIfNeeded runs
    /// only when the direction changes. Releasing a key does not clear it.
    /// </summary>
    private Key _prevKey;
    /// <summary>
    /// True while a Shift key is held; it picks fast rather than slow velocity for the arrow keys.
    /// </summary>
    private bool _isUsingShift;

    /// <summary>
    /// Ignores every key when no system or device exists or the device is disconnected. Releasing
    /// an arrow stops the jog. Holding Shift and pressing Right, for example, calls
    /// OnClockwiseMouseLeftDownCommand(null) and moves at +TargetVelocity.
    /// </summary>
    [RelayCommand]
    private void KeyPress(KeyEventArgs eventArgs)
    {
        var pnDSystem = ModuleEntry.GetPnDSystem();
        if (pnDSystem?.SystemDevice == null || pnDSystem.SystemDevice.IsDisconnected) return;
        if (eventArgs.IsUp)
        {
            switch (eventArgs.Key)
            {
                case Key.Left:
                case Key.Right:
                    // The stop handler does not read its arguments, so null is passed.
                    OnStopJogCommand(null);
                    break;
                case Key.LeftShift:
                case Key.RightShift:
                    _isUsingShift = false;
                    break;
            }
        }
        else
        {
            switch (eventArgs.Key)
            {
                case Key.Left:
                    // Records the key only after the start attempt, so the first press after a
                    // change of direction checks for remaining deceleration motion.
                    if (_prevKey != eventArgs.Key) InterruptStopIfNeeded();

                    if (_isUsingShift)
                    {
                        OnCounterclockwiseMouseLeftDownCommand(null);
                        _prevKey = Key.Left;
                    }
                    else
                    {
                        OnCounterclockwiseSlowMouseLeftDownCommand(null);
                        _prevKey = Key.Left;
                    }
                    break;
                case Key.Right:
                    if (_prevKey != eventArgs.Key) InterruptStopIfNeeded();

                    if (_isUsingShift)
                    {
                        OnClockwiseMouseLeftDownCommand(null);
                        _prevKey = Key.Right;
                    }
                    else
                    {
                        OnClockwiseSlowMouseLeftDownCommand(null);
                        _prevKey = Key.Right;
                    }
                    break;
                case Key.LeftShift:
                case Key.RightShift:
                    _isUsingShift = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Same guard as the fast handler, but moves at minus TargetVelocitySlow.
    /// </summary>
    private void OnCounterclockwiseSlowMouseLeftDownCommand(MouseEventArgs mouseArgs)
    {
        if (mouseArgs != null) InterruptStopIfNeeded();
        if (CheckFastSlowVelocities() && jogActive == false && ModuleEntry.GetSystemDeviceConnectionState() == Nlc.DeviceConnectionStateInfo.Connected)
        {
            WeakReferenceMessenger.Default.Send(new lanbenia.wpfbase.messages.galasoft.NotificationMessage(lanbenia.pnds.viewmodel.Properties.Resources
                .UCJogModeViewModel_OnCounterclockwiseMouseLeftDownCommand_Moving_started));
            jogActive = true;
            MoveMotor(-1 * (int)TargetVelocitySlow);
        }
    }

    private void OnClockwiseSlowMouseLeftDownCommand(MouseEventArgs mouseArgs)
    {
        if (mouseArgs != null) InterruptStopIfNeeded();
        if (CheckFastSlowVelocities() && jogActive == false && ModuleEntry.GetSystemDeviceConnectionState() == Nlc.DeviceConnectionStateInfo.Connected)
        {
            WeakReferenceMessenger.Default.Send(new lanbenia.wpfbase.messages.galasoft.NotificationMessage(lanbenia.pnds.viewmodel.Properties.Resources
                .UCJogModeViewModel_OnCounterclockwiseMouseLeftDownCommand_Moving_started));
            jogActive = true;
            MoveMotor((int)TargetVelocitySlow);
        }
    }
    /// <summary>
    /// Writes each setting in turn, then the control word sequence. Zero acceleration or
    /// deceleration is skipped, so the device keeps its current profile values. Any exception stops
    /// the remaining writes, shows the message in a dialog, logs it and clears jogActive, so the
    /// next press can try again.
    /// </summary>
    private void MoveMotor(int velocity)
    {
        try
        {
            // Control-Word ändern: Quick-Stop aktivieren
            ModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 0x6L);
            // Betriebsart ändern: Profile Velocity
            ModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.ModesOfOperation_x6060_x00.Index, OdAddress.ModesOfOperation_x6060_x00.SubIndex, 0x3L);
            // Zielgeschwindigkeit anpassen
            ModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.TargetVelocity_x60FF_x00.Index, OdAddress.TargetVelocity_x60FF_x00.SubIndex, (long)velocity);

            //Beschleunigungsparameter schreiben, wenn nicht 0
            if (Acceleration != 0)
            {
                ModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.ProfileAcceleration_x6083_x00.Index, OdAddress.ProfileAcceleration_x6083_x00.SubIndex, (long)Acceleration);

            }
            if (Deceleration != 0)
            {
                ModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.ProfileDeceleration_x6084_x00.Index, OdAddress.ProfileDeceleration_x6084_x00.SubIndex, (long)Deceleration);

            }
            //Jog ausführen wir zwischen 6 und 7
            ModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 0x6L);
            ModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 0x7L);
            // The final control word is written last, after mode, velocity and profile values are
            // already on the device.
            ModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.Controlword_x6040_x00.Index, OdAddress.Controlword_x6040_x00.SubIndex, 0xFL);
        }
        catch (Exception ex)
        {
            _dialogMessageService.ShowError(string.Format(lanbenia.pnds.viewmodel.Properties.Resources.UCJogModeViewModel_MoveMotor_, ex.Message), "Unexpected error");
            Log.Logger.Error(ex, lanbenia.pnds.viewmodel.Properties.Resources.UCJogModeViewModel_MoveMotor_Jog_movement_error);
            jogActive = false; //Stop of Motor signaliesieren
        }
    }
    #endregion

}
