using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.autosetup;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.application.visibility;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;
using lanbenia.techbase.numeric;
using lanbenia.wpfbase.ioc;
using Serilog;

namespace lanbenia.pnds.viewmodel.parameters.complex.autosetup
{
    /// <summary>
    /// ViewModel for the Autosetup control.
    /// </summary>
    /// <remarks>
    /// Constructors:
    /// - <see cref="UCAutosetupViewModel(ModuleEntry, ModuleEntryTreeViewModel)"/>: Creates a new instance of the <see cref="UCAutosetupViewModel"/> class.
    /// - <see cref="UCAutosetupViewModel(ModuleEntry, ModuleEntryTreeViewModel, TimeProvider)"/>: Testing constructor with an injected time source.
    /// 
    /// Properties:
    /// - <see cref="AutosetupModuleEntry"/>: Gets the complex autosetup module entry.
    /// - <see cref="IsEnabled"/>: Gets or sets a value indicating whether the control is enabled.
    /// - <see cref="AutosetupButtonTooltip"/>: Gets the tooltip of the Autosetup button.
    /// - <see cref="IsContextMenuEditable"/>: Gets or sets a value indicating whether the context menu is editable.
    /// - <see cref="IsAutosetupEnabled"/>: Gets a value indicating whether a new Autosetup can be started.
    /// - <see cref="IsAutosetupWarningVisible"/>: Gets a value indicating whether the Autosetup busy hint is shown.
    /// - <see cref="AutosetupWarningTooltip"/>: Gets the tooltip of the Autosetup busy warning.
    /// - <see cref="IsAutosetupInProgress"/>: Gets a value indicating whether the autosetup process is currently running.
    /// - <see cref="AutosetupProgressText"/>: Gets the progress text of the autosetup process.
    /// 
    /// Commands:
    /// - <see cref="StartAutosetupCommand"/>: Gets the command to start the autosetup.
    /// 
    /// Methods:
    /// - <see cref="SetEnableDisableControlsState(object, PropertyChangedEventArgs)"/>: Sets the enable/disable state of the controls.
    /// - <see cref="SetModuleEntry(ModuleEntry)"/>: Sets the module entry for the control.
    /// - <see cref="AutosetupAsync"/>: Performs the core logic of the Autosetup process and reports its outcome, including a possible restart of the device.
    /// - <see cref="Autosetup_Start"/>: Starts the Autosetup process.
    /// - <see cref="Detach"/>: Detaches the view model and releases its resources.
    /// </remarks>
    public class UCAutosetupViewModel : UCBaseViewModel, IControlsStateController
    {
        /// <summary>
        /// Maximum time span the autosetup may take before the run is considered stuck.
        /// </summary>
        internal static readonly TimeSpan AutosetupTimeout = TimeSpan.FromMinutes(3);

        /// <summary>
        /// Maximum time span to wait for the device to reconnect after a restart.
        /// </summary>
        internal static readonly TimeSpan ReconnectTimeout = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Decides whether the autosetup control is editable.
        /// </summary>
        private readonly AutoSetupEditabilityContext _autoSetupEditabilityContext;

        /// <summary>
        /// Whether the control is enabled or not.
        /// </summary>
        private bool _isEnabled;

        /// <summary>
        /// Indicates whether the device is currently restarting after the Autosetup.
        /// </summary>
        private bool _isRestarting;

        /// <summary>
        /// Whether the context menu is editable or not.
        /// </summary>
        private bool _isContextMenuEditable;
        
        /// <summary>
        /// Indicates whether the emergency stop has been pressed.
        /// </summary>
        private bool _isEmergencyStopPressed;
        
        /// <summary>
        /// Indicates whether the ViewModel has been detached.
        /// </summary>
        private bool _isDetached;

        /// <summary>
        /// Module entry captured when a run starts. The worker must never read the
        /// shared <see cref="UCBaseViewModel.ModuleEntry"/> field, because that field can
        /// change while the run is still in progress.
        /// </summary>
        private AutosetupModuleEntry? _runModuleEntry;

        /// <summary>
        /// Counterpart of <see cref="_runModuleEntry"/>: the system captured when a run starts.
        /// </summary>
        private PnDSystem? _runSystem;

        /// <summary>
        /// The service for project-related operations.
        /// </summary>
        private readonly IProjectService _projectService;
        
        /// <summary>
        /// Indicates whether a autosetup process is currently running.
        /// </summary>
        private bool _isAutosetupInProgress;
        private readonly TimeProvider _timeProvider;
        private readonly IAutosetupTimingLogger _autosetupTimingLogger = IocHandler.Instance.ServiceProvider.GetRequiredService<IAutosetupTimingLogger>();
        private bool _isAutosetupEnabled = true;
        private string _autosetupProgressText = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="UCAutosetupViewModel"/> class.
        /// </summary>
        /// <param name="moduleEntry">The module entry associated with the control.</param>
        /// <param name="parentViewModel">The parent view model for the control.</param>
        public UCAutosetupViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel)
            : this(moduleEntry, parentViewModel, TimeProvider.System)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UCAutosetupViewModel"/> class with
        /// an injected <see cref="TimeProvider"/>. Used by unit tests to drive timeouts
        /// synchronously instead of waiting for real wall-clock time.
        /// </summary>
        /// <param name="moduleEntry">The module entry associated with the control.</param>
        /// <param name="parentViewModel">The parent view model for the control.</param>
        /// <param name="timeProvider">Clock used for the wait loops and delays.</param>
        internal UCAutosetupViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel, TimeProvider timeProvider)
            : base(moduleEntry, parentViewModel)
        {
            ArgumentNullException.ThrowIfNull(timeProvider);
            _timeProvider = timeProvider;
            // Subscribed here and removed in Detach; without that removal the entry would keep
            // this view model alive and call BreakAutosetup after the control is gone.
            AutosetupModuleEntry.OnEmergencyStopActivated = AutosetupModuleEntry.OnEmergencyStopActivated - BreakAutosetup + BreakAutosetup;
            _autoSetupEditabilityContext = new AutoSetupEditabilityContext(this.ModuleEntry, this.UserLevelService);
            _autoSetupEditabilityContext.SetEditabilityStrategy(new StandardAutoSetupEditabilityStrategy());
            IsEnabled = _autoSetupEditabilityContext.CheckEditability();
            IsContextMenuEditable = moduleEntry.GetPnDSystem().State != SystemState.Autosetup;
            _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
            // Removed before it is added so the handler is never registered twice for this
            // instance.
            _projectService.SystemConnectionStateChanged -= ProjectService_SystemConnectionStateChanged;
            _projectService.SystemConnectionStateChanged += ProjectService_SystemConnectionStateChanged;
        }

        /// <inheritdoc />
        public override void Detach()
        {
            if (_isDetached)
            {
                return;
            }

            // Set before unsubscribing, so a running wait loop sees the detach on its next pass
            // and returns Detached.
            _isDetached = true;
            if (ProjectService != null)
            {
                ProjectService.SystemConnectionStateChanged -= ProjectService_SystemConnectionStateChanged;
            }
            if (AutosetupModuleEntry != null)
            {
                AutosetupModuleEntry.OnEmergencyStopActivated = AutosetupModuleEntry.OnEmergencyStopActivated - BreakAutosetup;
            }
            base.Detach();
        }

        /// <summary>
        /// Gets the autosetup module entry.
        /// </summary>
        /// <value>The autosetup module entry.</value>
        public AutosetupModuleEntry? AutosetupModuleEntry => ModuleEntry as AutosetupModuleEntry;

        /// <summary>
        /// Gets whether a new autosetup can be started right now.
        /// </summary>
        /// <value>
        /// True when the system is idle and no NanoJ program is running on the system.
        /// </value>
        public bool IsAutosetupEnabled =>
            _projectService.CurrentSystem != null
            && _projectService.CurrentSystem.State == SystemState.TestModus
            && !_projectService.CurrentSystem.IsNanoJProgramRunning
            && _isAutosetupEnabled;

        /// <summary>
        /// Gets whether the busy hint is shown.
        /// </summary>
        public bool IsAutosetupWarningVisible =>
            _isAutosetupEnabled
            && !IsAutosetupEnabled
            && ModuleEntry.IsSystemDeviceConnectedAny();

        /// <summary>
        /// Gets why starting an autosetup is currently not possible.
        /// </summary>
        public string AutosetupWarningTooltip
        {
            get
            {
                PnDSystem? system = _projectService.CurrentSystem;
                if (system == null)
                {
                    return lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_AutosetupWarningTooltip_Another_function_active;
                }
                return system.State switch
                {
                    SystemState.Running => lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_AutosetupWarningTooltip_Moving_test_running,
                    SystemState.SystemUpdating => lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_AutosetupWarningTooltip_Firmware_update_running,
                    SystemState.NanoJProgram => lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_AutosetupWarningTooltip_NanoJ_upload_running,
                    SystemState.Autosetup => lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_AutosetupWarningTooltip_Autosetup_running_elsewhere,
                    _ when system.IsNanoJProgramRunning => lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_AutosetupWarningTooltip_NanoJ_program_running,
                    _ => lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_AutosetupWarningTooltip_Another_function_active,
                };
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the autosetup process is currently running.
        /// </summary>
        public bool IsAutosetupInProgress
        {
            get => _isAutosetupInProgress;
            private set
            {
                _isAutosetupInProgress = value;
                OnPropertyChanged(nameof(IsAutosetupInProgress));
            }
        }

        /// <summary>
        /// Gets the progress text of the autosetup process.
        /// </summary>
        /// <value>
        /// The progress text of the autosetup process.
        /// </value>
        public string AutosetupProgressText
        {
            get => _autosetupProgressText;
            private set
            {
                if (value != _autosetupProgressText)
                {
                    _autosetupProgressText = value;
                    OnPropertyChanged(nameof(AutosetupProgressText));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is enabled.
        /// </summary>
        /// <value>
        /// True if the control is enabled; otherwise, false.
        /// </value>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
                OnPropertyChanged(nameof(AutosetupButtonTooltip));
            }
        }

        /// <summary>
        /// Gets the tooltip of the autosetup button.
        /// </summary>
        /// <value>
        /// The tooltip of the autosetup button.
        /// </value>
        public string AutosetupButtonTooltip
        {
            get
            {
                if (_isEnabled)
                {
                    return lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_AutosetupButtonTooltip_Start_autosetup_;
                }

                // With the control disabled, the tooltip tells a running or restarting autosetup
                // apart from a missing device.
                if (!_isAutosetupEnabled)
                {
                    return _isRestarting
                        ? lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_AutosetupButtonTooltip_Restarting_
                        : lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_AutosetupButtonTooltip_Autosetup_running_;
                }

                return lanbenia.pnds.core.Properties.Resources.common_No_device_connected;
            }
        }

        /// <summary>
        /// Gets the command to start the autosetup.
        /// </summary>
        /// <value>
        /// The command to start the autosetup.
        /// </value>
        public ICommand StartAutosetupCommand => new RelayCommand(Autosetup_Start);

        /// <summary>
        /// Gets a value indicating whether the context menu is editable.
        /// </summary>
        /// <value>
        /// True if the context menu is editable; otherwise, false.
        /// </value>
        public bool IsContextMenuEditable
        {
            get => _isContextMenuEditable;
            set
            {
                _isContextMenuEditable = value;
                OnPropertyChanged(nameof(IsContextMenuEditable));
            }
        }

        /// <summary>
        /// Sets the enable/disable state of the controls.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        public override void SetEnableDisableControlsState(object? sender, PropertyChangedEventArgs e)
        {
            IsEnabled = _autoSetupEditabilityContext.CheckEditability();
            NotifyAutosetupAvailabilityChanged();
            // The context menu state is updated only when this entry is the first activated entry
            // of its system, so other controls of the same system do not overwrite it.
            if (_moduleEntry != null && UIControlService.ActivatedModuleEntry.FirstOrDefault(x => x?.GetPnDSystem() == ModuleEntry.GetPnDSystem()) == _moduleEntry)
            {
                IsContextMenuEditable = _moduleEntry.GetPnDSystem().State != SystemState.Autosetup;
            }
            base.SetEnableDisableControlsState(sender, e);
        }

        /// <summary>
        /// Sets the module entry for the control.
        /// </summary>
        /// <param name="newModuleEntry">The new module entry.</param>
        protected override void SetModuleEntry(ModuleEntry? newModuleEntry)
        {
            if (AutosetupModuleEntry != null)
            {
                AutosetupModuleEntry.OnEmergencyStopActivated = AutosetupModuleEntry.OnEmergencyStopActivated - BreakAutosetup;
            }
            base.SetModuleEntry((AutosetupModuleEntry?)newModuleEntry);
            if (AutosetupModuleEntry != null && !_isDetached)
            {
                AutosetupModuleEntry.OnEmergencyStopActivated = AutosetupModuleEntry.OnEmergencyStopActivated - BreakAutosetup + BreakAutosetup;
            }
        }

        /// <summary>
        /// Forwards the aggregated system connection state to
        /// <see cref="NotifyAutosetupAvailabilityChanged"/> so the button and the busy hint
        /// follow connection changes instead of adding their own binding.
        /// </summary>
        private void ProjectService_SystemConnectionStateChanged(PnDSystem system, SystemState state)
        {
            NotifyAutosetupAvailabilityChanged();
        }

        private void NotifyAutosetupAvailabilityChanged()
        {
            OnPropertyChanged(nameof(IsAutosetupEnabled));
            OnPropertyChanged(nameof(IsAutosetupWarningVisible));
            OnPropertyChanged(nameof(AutosetupWarningTooltip));
        }

        /// <summary>
        /// Performs the core logic of the Autosetup process and reports how it ended.
        /// </summary>
        /// <returns>The outcome of the run. See <see cref="Autosetup_Start"/> for the corresponding dialog.</returns>
        internal async Task<AutosetupResult> AutosetupAsync()
        {
            // Reset at the start of each run so that a stop pressed during an earlier run cannot
            // end this one at its first check.
            _isEmergencyStopPressed = false;

            // Returns before any state is changed, so a run refused for lack of connection leaves
            // the system state and the button untouched and writes no timing record.
            if (ModuleEntry.GetSystemDeviceConnectionState() != Nlc.DeviceConnectionStateInfo.Connected)
            {
                return AutosetupResult.NotConnected;
            }

            // Captures the entry and system once, before any await, so every later step of this
            // run, including EndRun, acts on the device the run was started on.
            _runModuleEntry = AutosetupModuleEntry;
            _runSystem = ModuleEntry.GetPnDSystem();
            // Starts as NotConnected so that the timing record written in the finally block still
            // has a result if an exception is thrown before the switch assigns one.
            AutosetupResult result = AutosetupResult.NotConnected;
            AutosetupStopwatch timing = AutosetupStopwatch.StartNew(_timeProvider);
            AutosetupDeviceInfo deviceInfo = AutosetupDeviceInfo.FromSystemDevice(_runSystem.SystemDevice);
            AutosetupObservations observations = AutosetupObservations.Empty;

            try
            {
                // Cleared before the state change and the notifications, so the button and the
                // busy hint are already disabled when the UI re-reads them.
                _isAutosetupEnabled = false;
                _runSystem.SetSystemState(_runModuleEntry, SystemState.Autosetup);
                OnPropertyChanged(nameof(AutosetupButtonTooltip));
                NotifyAutosetupAvailabilityChanged();
                AutosetupProgressText = FormatProgress(TimeSpan.Zero);
                IsAutosetupInProgress = true;
                _runSystem.SystemDevice.MotorAutoSetup();
                // Gives the drive a second after the start command before its status word is first
                // read, so the wait does not begin on a stale completion bit.
                await Task.Delay(TimeSpan.FromSeconds(1), _timeProvider);
                // Completed starts as false and becomes true only when the wait ends with the
                // drive's completion bit, so a stop, timeout, disconnect or detach is recorded as
                // incomplete.
                observations = observations with { Completed = false };
                // The wait loop reads the drive through the captured run system, so a module entry
                // swapped during the run cannot redirect the status reads or the connection
                // checks.
                var outcome = await WaitForAutosetupEndAsync(deviceInfo.DeviceName);
                observations = observations with { Completed = outcome == AutosetupWaitOutcome.Completed };
                result = outcome switch
                {
                    AutosetupWaitOutcome.Stopped => AutosetupResult.Stopped,
                    AutosetupWaitOutcome.Disconnected => AutosetupResult.NotConnected,
                    AutosetupWaitOutcome.Detached => AutosetupResult.Cancelled,
                    _ => await AskForRestartAsync(timing, outcome == AutosetupWaitOutcome.TimedOut),
                };
                // An emergency stop skips EndRun here because BreakAutosetup has already set the
                // system state back to NONE and re-enabled the button.
                if (result != AutosetupResult.Stopped)
                {
                    EndRun();
                }
            }
            catch (Exception ex)
            {
                EndRun();
                Serilog.Log.Error(ex, lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_Autosetup_Autosetup_error);
                result = AutosetupResult.Error;
            }
            finally
            {
                // Runs on every path, so the progress indicator is always hidden and one timing
                // record is written per started run, even after an error.
                IsAutosetupInProgress = false;
                // WriteAutosetupTiming catches its own exceptions, so a failing timing logger
                // cannot replace the result of the run.
                WriteAutosetupTiming(timing, result, deviceInfo, observations);
            }

            return result;
        }

        /// <summary>
        /// Outcome of waiting for the drive to finish its measurement run.
        /// </summary>
        private enum AutosetupWaitOutcome
        {
            /// <summary>The drive reported the autosetup as complete.</summary>
            Completed,

            /// <summary>The wait exceeded <see cref="AutosetupTimeout"/>.</summary>
            TimedOut,

            /// <summary>The emergency stop was pressed while waiting.</summary>
            Stopped,

            /// <summary>The drive lost its connection while waiting.</summary>
            Disconnected,

            /// <summary>The view model was detached, e.g. the control was closed.</summary>
            Detached,
        }

        /// <summary>
        /// Waits until the drive reports the autosetup as complete, the run is stopped,
        /// the connection is lost, <see cref="AutosetupTimeout"/> is exceeded, or the view model is detached.
        /// </summary>
        /// <remarks>
        /// Both leaving conditions are deliberately outcome cases rather than a derived
        /// value: <see cref="_isDetached"/> is a plain field with no synchronisation, so the
        /// outcome must be captured at the exact iteration where the loop observes it instead
        /// of being re-read after the loop has already exited.
        /// </remarks>
        private async Task<AutosetupWaitOutcome> WaitForAutosetupEndAsync(string deviceName)
        {
            // Read once before the loop, so an already completed drive leaves the loop at once
            // without waiting or checking the connection.
            bool isAutosetupCompleted = ReadAutosetupCompleted();
            long waitStart = _timeProvider.GetTimestamp();
            while (!isAutosetupCompleted)
            {
                // Checked in this order on each pass: stop first, then detach, then timeout, so an
                // emergency stop wins over the other exits when several apply at once.
                if (_isEmergencyStopPressed)
                {
                    return AutosetupWaitOutcome.Stopped;
                }
                if (_isDetached)
                {
                    LogRunAbandoned();
                    return AutosetupWaitOutcome.Detached;
                }
                // The timeout is measured from the start of this wait, after the one-second start
                // delay, so the whole run can take slightly longer than AutosetupTimeout.
                if (_timeProvider.GetElapsedTime(waitStart) > AutosetupTimeout)
                {
                    Serilog.Log.Warning("Autosetup: Waiting {ElapsedMilliseconds}ms for Autosetup to complete. Device: {DeviceName}",
                        (long)_timeProvider.GetElapsedTime(waitStart).TotalMilliseconds, deviceName);
                    return AutosetupWaitOutcome.TimedOut;
                }
                // Polls every 50 ms, so at most about 3600 status reads happen before the
                // three-minute timeout.
                await Task.Delay(TimeSpan.FromMilliseconds(50), _timeProvider);
                // The elapsed time shown is capped by FormatProgress, so the text never exceeds
                // the limit, for example "3:00 / 3:00".
                AutosetupProgressText = FormatProgress(_timeProvider.GetElapsedTime(waitStart));
                isAutosetupCompleted = ReadAutosetupCompleted();
                // Checked after the status read, so a drive that reports completion on the same
                // pass that it drops the connection is still treated as Disconnected.
                if (!IsRunDeviceConnected())
                {
                    return AutosetupWaitOutcome.Disconnected;
                }
            }

            return AutosetupWaitOutcome.Completed;
        }

        /// <summary>
        /// Decodes the bits of the drive's status word that carry the autosetup outcome.
        /// </summary>
        /// <returns>True when the drive reports the autosetup as complete.</returns>
        /// <exception cref="ArgumentException">The drive reports the reserved fault bit 3.</exception>
        private bool ReadAutosetupCompleted()
        {
            // Bit 3 is treated as a fault and thrown as an exception, which AutosetupAsync turns
            // into the Error result; bit 12 is the completion flag.
            ushort statusWord = _runSystem!.SystemDevice.StatusWord;
            if (BinaryConvertor.GetBit(statusWord, 3))
            {
                throw new ArgumentException(lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_Autosetup_Device_fault);
            }
            return BinaryConvertor.GetBit(statusWord, 12);
        }

        /// <summary>
        /// Asks the user whether to restart the device and reconnect it.
        /// </summary>
        private async Task<AutosetupResult> AskForRestartAsync(AutosetupStopwatch timing, bool isTimedOut)
        {
            // Yields once before the dialog so the UI can process the change of
            // IsAutosetupInProgress before the blocking question appears.
            await Task.Delay(TimeSpan.FromMilliseconds(1), _timeProvider);
            IsAutosetupInProgress = false;
            // The autosetup end is marked before the dialog, so the time the user spends answering
            // is kept separate in the timing record.
            timing.MarkAutosetupEnd();

            // A control closed during the run shows no dialog; the run is only logged as abandoned
            // and reported as Cancelled.
            if (_isDetached)
            {
                LogRunAbandoned();
                return AutosetupResult.Cancelled;
            }

            timing.MarkDialogStart();
            // The question blocks until answered; on a timeout it carries the warning that the
            // drive may still be active, because it never reported completion.
            bool ok = wpfDialog.ShowQuestion(
                isTimedOut
                    ? WithDriveMayBeActiveWarning(FormatTimeoutMessage())
                    : lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_Autosetup_,
                lanbenia.pnds.core.Properties.Resources.common_Autosetup);
            timing.MarkDialogEnd();

            // An emergency stop pressed while the dialog was open overrides the answer, so no
            // restart is started after a stop.
            if (_isEmergencyStopPressed)
            {
                return AutosetupResult.Stopped;
            }
            return ok ? await RestartDeviceAsync() : AutosetupResult.Cancelled;
        }

        /// <summary>
        /// Restarts the drive, waits for it to go away and reconnects it.
        /// </summary>
        private async Task<AutosetupResult> RestartDeviceAsync()
        {
            // Set for the whole restart so the button tooltip shows the restarting text; the
            // finally block clears it on every path.
            _isRestarting = true;
            try
            {
                // Reboots and then disconnects; the two-second delay gives the drive time to go
                // away before the first reconnect attempt.
                _runSystem!.SystemDevice.Reboot(300);
                _runSystem.SystemDevice.Disconnect();
                await Task.Delay(TimeSpan.FromSeconds(2), _timeProvider);

                long reconnectStart = _timeProvider.GetTimestamp();
                // Retries once per second until the device is back, the adapter is lost or
                // ReconnectTimeout of 20 seconds has passed, so roughly 20 attempts at most.
                while (CommService.IsAdapterConnected && !IsRunDeviceConnected())
                {
                    await Task.Delay(TimeSpan.FromSeconds(1), _timeProvider);
                    if (_timeProvider.GetElapsedTime(reconnectStart) > ReconnectTimeout)
                    {
                        break;
                    }
                    _runSystem.SystemDevice.Connect();
                }

                // The result rests only on the final connection state, so a device reconnected on
                // the last attempt still counts as Completed.
                return IsRunDeviceConnected() ? AutosetupResult.Completed : AutosetupResult.NotConnected;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_Autosetup_Autosetup_error);
                return AutosetupResult.Error;
            }
            finally
            {
                _isRestarting = false;
            }
        }

        /// <summary>
        /// Names the abandoned run in the log, because no dialog will announce it.
        /// </summary>
        private static void LogRunAbandoned()
        {
            Serilog.Log.Warning("Autosetup: The auto setup control was closed while the auto setup was running. "
                                + "The run is abandoned without a restart; the drive may still be active.");
        }

        /// <summary>
        /// Hands the system back to the user and makes the module available again.
        /// </summary>
        private void EndRun()
        {
            _isAutosetupEnabled = true;
            // Uses the captured entry and system, so the run is ended on the system it was started
            // on even if the shared module entry has changed since.
            _runSystem!.SetSystemState(_runModuleEntry!, SystemState.TestModus);
        }

        /// <summary>
        /// Whether the device the run was started on is still connected.
        /// </summary>
        private bool IsRunDeviceConnected()
        {
            // A missing system or device counts as not connected instead of throwing.
            return _runSystem?.SystemDevice?.IsConnectedAny ?? false;
        }

        private void WriteAutosetupTiming(
            AutosetupStopwatch timing,
            AutosetupResult result,
            AutosetupDeviceInfo deviceInfo,
            AutosetupObservations observations)
        {
            try
            {
                _autosetupTimingLogger.Write(timing.Stop(result, deviceInfo, observations));
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Autosetup timing: measurement could not be written.");
            }
        }

        /// <summary>
        /// Starts the autosetup process.
        /// </summary>
        private async void Autosetup_Start()
        {
            // Marks the project as changed before the run, so it is flagged even when the run
            // fails or is not started for lack of connection.
            ProjectService.HasChanged = true;
            AutosetupResult result = await AutosetupAsync();
            // Refreshes the availability after the run, because the system state has been set back
            // to NONE by now.
            NotifyAutosetupAvailabilityChanged();
            // Cancelled has no case, so closing the dialog with no, or closing the control, ends
            // the run silently.
            switch (result)
            {
                case AutosetupResult.Completed:
                    wpfDialog.ShowInfo(lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_Autosetup_Start_Autosetup_completed_, lanbenia.pnds.core.Properties.Resources.common_Autosetup);
                    break;
                case AutosetupResult.NotConnected:
                    wpfDialog.ShowInfo(lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_Autosetup_Start_Device_not_connected_, lanbenia.pnds.core.Properties.Resources.common_Autosetup);
                    break;
                case AutosetupResult.Error:
                    wpfDialog.ShowInfo(
                        WithDriveMayBeActiveWarning(lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_Autosetup_Start_),
                        lanbenia.pnds.core.Properties.Resources.common_Autosetup);
                    break;
                case AutosetupResult.Stopped:
                    wpfDialog.ShowInfo(lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_Autosetup_Start_Auto_setup_was_interrupted_by_Emergency_stop_, lanbenia.pnds.core.Properties.Resources.common_Autosetup);
                    break;
            }
        }

        /// <summary>
        /// Formats the elapsed time of an autosetup as <c>m:ss / m:ss</c>.
        /// </summary>
        /// <remarks>
        /// Internal so the visible progress text can be checked without showing a dialog.
        /// </remarks>
        /// <param name="elapsed">Time since the measurement started.</param>
        internal static string FormatProgress(TimeSpan elapsed)
        {
            // Capped so the displayed time stops at the limit instead of running past it while the
            // last poll completes.
            TimeSpan capped = elapsed > AutosetupTimeout ? AutosetupTimeout : elapsed;
            // The m:ss format has no hour part, so it holds only while AutosetupTimeout stays
            // below one hour.
            return $"{capped:m\\:ss} / {AutosetupTimeout:m\\:ss}";
        }

        /// <summary>
        /// Formats the timeout message with the localised <see cref="AutosetupTimeout"/>.
        /// </summary>
        internal static string FormatTimeoutMessage()
        {
            // Passes the minutes as a double, so three minutes is formatted as 3 in the current
            // culture.
            return string.Format(
                CultureInfo.CurrentCulture,
                lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_Autosetup_Timeout,
                AutosetupTimeout.TotalMinutes);
        }

        /// <summary>
        /// Appends the hint that the drive may still be active.
        /// </summary>
        /// <remarks>
        /// Internal so the error dialog of <see cref="Autosetup_Start"/> can be checked.
        /// The message must not claim the opposite, because after an exception the state
        /// of the drive is not known.
        /// </remarks>
        internal static string WithDriveMayBeActiveWarning(string message)
        {
            return message + Environment.NewLine + Environment.NewLine + lanbenia.pnds.viewmodel.Properties.Resources.UCAutosetupViewModel_Autosetup_Drive_may_be_active;
        }

        /// <summary>
        /// Breaks the autosetup process.
        /// </summary>
        private void BreakAutosetup()
        {
            // Reads the shared module entry, not the captured run entry, because it is raised by
            // that entry's emergency stop handler.
            PnDSystem pnDSystem = ModuleEntry.GetPnDSystem();
            // Acts only when the device is connected and still in AUTOSETUP, so a stop outside a
            // run writes nothing to the drive.
            if (pnDSystem.SystemDevice.IsConnectedAny && pnDSystem.State == SystemState.Autosetup)
            {
                // Zeroes the control word first and sets the stop flag afterwards, so the wait
                // loop sees the stop only once the write has been sent.
                pnDSystem.SystemDevice.WriteObject(pnDSystem.SystemDevice.DeviceSpecificControlWord, 0, 0L);
                _isEmergencyStopPressed = true;
                _isAutosetupEnabled = true;
                pnDSystem.SetSystemState(AutosetupModuleEntry!, SystemState.TestModus);
            }
        }
    }
}
