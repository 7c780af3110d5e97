/*
 * Backs a dialog where the user picks one control from two lists: general complex controls and
 * device-commissioning settings pages. Each entry is a ComplexItemsControl holding a view-model
 * Type, title and preview width. The two tab selections are kept mutually exclusive and mirrored
 * into SelectedControl, which is the value the dialog ends with, and SelectedIndex switches it to
 * the current tab's choice. Add (or double-click) closes through FinishCommand only when something
 * is selected. Cancel clears SelectedControl first, so both paths close with the same true result
 * and only SelectedControl tells them apart. Detach forwards to every listed entry and then runs
 * the recipient's deactivation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.core.Properties;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.viewmodel.parameters.complex.autosetup;
using lanbenia.pnds.viewmodel.parameters.complex.firmware;
using lanbenia.pnds.viewmodel.parameters.complex.jog;
using lanbenia.pnds.viewmodel.parameters.complex.memo;
using lanbenia.pnds.viewmodel.parameters.complex.movingtest;
using lanbenia.pnds.viewmodel.parameters.complex.nanoj;
using lanbenia.pnds.viewmodel.parameters.complex.scripting;
using lanbenia.pnds.viewmodel.parameters.complex.tuning;
using lanbenia.pnds.viewmodel.parameters.connection;
using lanbenia.wpfbase.commands;
using lanbenia.wpfbase.dialogs;
using lanbenia.pnds.viewmodel.modules;
using lanbenia.wpfbase.ioc;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace lanbenia.pnds.viewmodel.application.shared
{
    /// <summary>
    /// ObservableRecipient supplies OnPropertyChanged and messenger activation; IDialogRequestClose
    /// is met through the CloseRequested event, which only FinishCommand raises.
    /// </summary>
    public class ComplexParametersViewModel : ObservableRecipient, IDialogRequestClose, IDetachable
    {
        #region Fields
        /// <summary>
        /// Resolved from the shared container while fields initialise, before the constructor body
        /// runs. GetRequiredService throws if IDialogMessage is not registered, so construction
        /// fails instead of leaving a null service. It is used only for the no-selection notice in
        /// OnAddControlCommand.
        /// </summary>
        private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();

        #region AdditionalViewModelProperties

        /// <summary>
        /// Backing field of SelectedControl; null means nothing is chosen or the dialog was
        /// cancelled.
        /// </summary>
        private ComplexItemsControl selectedControl;

        /// <summary>
        /// These are plain auto-properties that raise no PropertyChanged, so a bound view sees only
        /// the value present when the binding reads it. Get-only ones keep their initializer value,
        /// or false when there is none.
        /// </summary>
        public bool FirmwareFileAttached { get; }

        public bool IsElevatedRequired { get; }

        public bool IsFirmwareLoading { get; }

        public bool ListLoadedAndVisible { get; }

        public bool ProcessRunning { get; }

        public bool IsIndeterminate { get; set; } = false;

        public bool IsTestRunning { get; }

        public bool VelocityModeVisible { get; }

        public bool TorqModeVisible { get; }

        public bool IsDevelopNanoJConsoleVisible { get; }

        public bool IsBuildButtonVisible { get; }

        public bool IsUploadingNanoJ { get; }

        public bool IsAppJsonAvailable { get; }

        public bool IsAppJsonAvailableAndNoSettings { get; }

        public bool IsSettingsComboVisible { get; }

        public bool IsNumOfCyclesEnabled { get; }

        public bool IsUploadingNanoJIndeterminate { get; }
        public bool IsSettingsEditBoxFocused { get; set; }
        public bool IsEnabledLoadFromFileButton { get; }
        public bool TabControlsVisible { get; } = true;
        public bool ApplyDefaultSettings { get; set; }
        public bool IsAppJsonAvailableAndSettings { get; set; }
        public bool IsSettingsEditVisible { get; set; }
        public bool IsDeviceAccessable { get; }
        public bool StoreParametersEnabled { get; }
        public bool IsAutosetupEnabled { get; } = true;
        public bool IsRxExpanded { get; set; }
        public bool IsTxExpanded { get; set; }
        public bool IsRxButtonEnabled { get; }
        public bool IsSupported { get; }
        public bool IsSendEnabled { get; }
        public bool IsStaticChecked { get; set; }
        public bool IsAutoDHCPChecked { get; set; }
        public bool IsSafeValue { get; set; }
        public bool SendAutomatically { get; set; } = true;
        public bool IsEnabledRemoveFromProjectButton { get; } = true;
        public bool IsEnabledUpdateDeviceButton { get; } = true;
        public bool IsJogConsoleAvailable { get; } = true;
        public bool IsJogButtonsEnabled { get; } = true;
        public bool IsMovingTestAvailable { get; } = true;
        public bool IsSafeValueEnabled { get; }
        public bool IsNumberOfCyclesSelected { get; } = true;
        public bool IsModePositioning { get; } = true;
        public bool IsConnected { get; } = true;
        public bool IsStartButtonEnabled { get; } = true;
        public bool ShowContextMenu { get; }
        public bool IsPositionTextBoxEnabled { get; } = true;
        public bool PositioningModeVisible { get; } = true;
        public bool IsNewNanoJConsoleVisible { get; } = true;
        public bool HasErrors { get; }
        public bool HasWarnings { get; }
        public bool HasRememberedValues { get; }
        public bool IsSettingsSectionVisible { get; set; } = true;
        public bool IsStopButtonEnabled { get; } = true;
        public bool IsProjectNameEnabled { get; } = true;
        public bool IsBuildButtonEnabled { get; } = true;
        public bool IsDownloadEnabled { get; } = true;
        public bool IsDeviceConnected { get; } = true;
        public bool IsRunNanoJEnabled { get; } = true;
        public bool IsValidIP { get; } = true;
        public bool IsValidSubnetMask { get; } = true;
        public bool IsValidGateway { get; } = true;


        /// <summary>
        /// String properties start as empty strings, not null, so text bound to them shows blank.
        /// </summary>
        public string WindowCaption { get; } = "";
        public string AutosetupButtonTooltip { get; } = "";
        public string FileName { get; } = "";
        public string FileVersion { get; } = "";

        public string FileProductCodes { get; } = "";

        public string DeviceName { get; } = "";

        public string HardwareVersion { get; } = "";

        public string DeviceVersion { get; } = "";

        public string DeviceProductCode { get; } = "";

        public string LeftButtonTooltip { get; } = "";

        public string TargetVelocity { get; set; } = "";

        public string RightButtonTooltip { get; } = "";

        public string SelectedMode { get; set; } = "";
        public string SelectedLoopMode { get; set; } = "";

        public string SelectedEntryPositioning { get; set; } = "";

        public string SelectedAppConfiguration { get; set; } = "";

        public string EditConfigurationSettingsName { get; set; } = "";

        public string CycleNoString { get; } = "";

        public string EditCurrentPositionTooltip { get; } = "";

        public string PositionLabel { get; } = "";

        public string NumOfCycles { get; set; } = "";

        public string ProjectName { get; set; } = "";

        public string NanoJProgramVersion { get; set; } = "";

        public string UploadingNanoJStatusText { get; } = "";

        public string NewAppConfigurationItem { get; set; } = "";

        public string DataEntryValue { get; } = "";

        public string IsInEditState { get; } = "";

        public string StartButtonTooltip { get; } = "";

        public string StopButtonTooltip { get; } = "";

        public string TargetVelocitySlow { get; set; } = "";

        public string SetPositionStr { get; set; } = "";

        public string SelectedEntryVelocity { get; set; } = "";

        public string SelectedEntryTorque { get; set; } = "";

        public string DeviceIPConfigurationToolTip { get; } = "";
        public string DeviceIPToolTip { get; } = "";
        public string DeviceSubnetMaskToolTip { get; } = "";
        public string DeviceGatewayToolTip { get; } = "";
        public string DevicePhysicalAddressToolTip { get; } = "";
        public string SelectedParity { get; set; } = "";

        public string DeviceIPConfiguration { get; } = "";

        public string DeviceIP { get; } = "";

        public string IPToolTip { get; } = "";

        public string DeviceSubnetMask { get; } = "";

        public string SubnetMaskToolTip { get; } = "";

        public string DeviceGateway { get; } = "";

        public string GatewayToolTip { get; } = "";

        public string DevicePhysicalAddress { get; } = "";

        public string RxPdoErrorWarningReporter { get; } = "";

        public string TxPdoErrorWarningReporter { get; } = "";

        public string ErrorToolTipMessage { get; } = "";

        public string WarningToolTipMessage { get; } = "";

        public string DeviceID { get; set; } = "";

        public string IP { get; set; } = "";

        public string SubnetMask { get; set; } = "";

        public string Gateway { get; set; } = "";

        public string RxActiveItems { get; } = "";

        public string TxActiveItems { get; } = "";

        public int SettingsEditBoxCaretIndex { get; set; } = 1;

        public double CurrentProgress { get; set; } = 0.0;

        public double NanoJUploadProgress { get; set; } = 0.0;

        public int SelectedBaudrate { get; set; } = 0;

        /// <summary>
        /// Brushes.Transparent is a frozen shared brush, so handing it to several bindings is
        /// allowed across threads.
        /// </summary>
        public Brush FileNameColor { get; } = Brushes.Transparent;


        public RelayCommand StartAutosetupCommand { get; }

        public RelayCommand RemoveWidgetsCommand { get; }

        public RelayCommand LoadFirmwareCommand { get; }

        public RelayCommand RemoveFirmwareFile { get; }

        public RelayCommand CounterclockwiseMouseLeftDownCommand { get; }

        public RelayCommand StopJogCommand { get; }

        public RelayCommand StartMovingTest { get; }

        public RelayCommand PositionButtonCommand { get; }

        public RelayCommand StopMovingTest { get; }

        public RelayCommand PositioningKeyPressed { get; }

        public RelayCommand ActivateProjectCommand { get; }

        public RelayCommand GroupPropertiesCommand { get; }

        public RelayCommand ProjectNameFocusCommand { get; }

        public RelayCommand NewNanoJProjectCommand { get; }

        public RelayCommand OpenNanoJProjectCommand { get; }

        public RelayCommand ImportNanoJDevelopCommand { get; }

        public RelayCommand ExportNanoJDevelopCommand { get; }

        public RelayCommand BuildNanoJProjectCommand { get; }

        public RelayCommand UploadNanoJProgramCommand { get; }

        public RelayCommand RemoveNanoJProgramCommand { get; }

        public RelayCommand RunNanoJProgramCommand { get; }

        public RelayCommand StopNanoJProgramCommand { get; }

        public RelayCommand GenerateUiCommand { get; }

        public RelayCommand CreateDefaultSettingsCommand { get; }

        public RelayCommand CreateDefaultAppJsonCommand { get; }

        public RelayCommand SettingsNameRenameApplyCommand { get; }

        public RelayCommand SettingsNameRenameRejectCommand { get; }

        public RelayCommand CopyAppCommand { get; }

        public RelayCommand DeleteAppCommand { get; }

        public RelayCommand EditSettingsNameCommand { get; }

        public RelayCommand RemoveAllAppCommand { get; }

        public RelayCommand UserControlClick { get; }

        public RelayCommand EditMemoTextCommand { get; }

        public RelayCommand DownloadFirmwareCommand { get; }

        public RelayCommand ClockwiseMouseLeftDownCommand { get; }

        public RelayCommand CounterclockwiseSlowMouseLeftDownCommand { get; }

        public RelayCommand ClockwiseSlowMouseLeftDownCommand { get; }

        public RelayCommand SetParameters { get; }

        public RelayCommand StoreParametersCommand { get; }

        public RelayCommand OnReadPdoSettings { get; }

        public RelayCommand OnWritePdoSettings { get; }
        public RelayCommand SendCommand { get; }

        public RelayCommand FetchCommand { get; }

        public RelayCommand RememberCommand { get; }

        public RelayCommand RestoreCommand { get; }

        public RelayCommand SaveParametersCommand { get; }

        public RelayCommand PresetsCommand { get; }

        public RelayCommand ImportCommand { get; }

        public RelayCommand ExportCommand { get; }

        public string[] FirmwareList { get; }

        public string[] AvailableModes { get; }

        public string[] AvailableLoopModes { get; }

        public string[] PositioningDataEntries { get; }

        public string[] VelocityDataEntries { get; }
        public string[] TorqueDataEntries { get; }

        public string[] AppConfigurationItems { get; }

        public string[] NanoJVariablesGroupItems { get; }

        public string[] Baudrates { get; }

        public string[] Parities { get; }

        public string[] PdoRxContainer { get; }

        public string[] PdoTxContainer { get; }

        public string[] CanBusBaudrates { get; }

        public DataEntryBase DataEntry { get; }

        /// <summary>
        /// The first tab's entries, filled once by the constructor. The setter allows the whole
        /// collection to be replaced, and Detach then walks the replacement.
        /// </summary>
        public ObservableCollection<ComplexItemsControl> ControlsCollection { get; set; } = new();

        /// <summary>
        /// The device-commissioning tab's entries, filled by the constructor after the first tab's.
        /// </summary>
        public ObservableCollection<ComplexItemsControl> DeviseSettingsCollection { get; set; } = new();
        #endregion
        #endregion

        public ComplexParametersViewModel()
        {
            // Setting IsActive to true makes ObservableRecipient run OnActivated, which registers
            // this instance for messages. Detach's OnDeactivated call is the counterpart.
            IsActive = true;

            // The lambda ignores its argument, so every execution raises CloseRequested with a
            // true result, whatever DialogCloseRequestEventArgs the callers pass.
            FinishCommand = new ActionDlgCommand(p =>
            {
                CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(true));
            });

            // The order of these Add calls fixes the order of the eight entries in the first tab.
            // ControlPreviewWidth (430 to 1600 here) is stored with each entry for the view.
            // Titles come from two resource classes, except Tuning, which is a literal string.
            ControlsCollection.Add(new ComplexItemsControl() { UserControlObject = typeof(UCAutosetupViewModel), Title = Resources.common_Autosetup, ControlPreviewWidth = 430 });
            ControlsCollection.Add(new ComplexItemsControl() { UserControlObject = typeof(UCFirmwareUpdateViewModel), Title = Resources.common_Firmware_Update, ControlPreviewWidth=1600 });
            ControlsCollection.Add(new ComplexItemsControl() { UserControlObject = typeof(UCJogModeViewModel), Title = lanbenia.pnds.viewmodel.Properties.Resources.ComplexParametersViewModel_ComplexParametersViewModel_Jog_Console, ControlPreviewWidth = 430 });
            ControlsCollection.Add(new ComplexItemsControl() { UserControlObject = typeof(UCMovingTestViewModel), Title = Resources.common_Motion_Test, ControlPreviewWidth = 1500 });
            ControlsCollection.Add(new ComplexItemsControl() { UserControlObject = typeof(PrototypeNanoJControlViewModel), Title = lanbenia.pnds.viewmodel.Properties.Resources.ComplexParametersViewModel_ComplexParametersViewModel_NanoJ_Control, ControlPreviewWidth = 1500 });
            ControlsCollection.Add(new ComplexItemsControl() { UserControlObject = typeof(ScriptingViewModel), Title = Resources.common_Scripting, ControlPreviewWidth = 1500 });
            ControlsCollection.Add(new ComplexItemsControl() { UserControlObject = typeof(UCMemoViewModel), Title = lanbenia.pnds.viewmodel.Properties.Resources.ComplexParametersViewModel_ComplexParametersViewModel_Memo_Text, ControlPreviewWidth = 430 });
            ControlsCollection.Add(new ComplexItemsControl() { UserControlObject = typeof(UCTuningViewModel), Title = "Tuning", ControlPreviewWidth = 500 });

            // Four settings pages for the second tab, all with ControlPreviewWidth 300.
            DeviseSettingsCollection.Add(new ComplexItemsControl() { UserControlObject = typeof(UCCanSettingsViewModel), Title = lanbenia.pnds.viewmodel.Properties.Resources.ComplexParametersViewModel_ComplexParametersViewModel_CAN_Settings, ControlPreviewWidth = 300 });
            DeviseSettingsCollection.Add(new ComplexItemsControl() { UserControlObject = typeof(UCModbusRtuSettingsViewModel), Title = Resources.common_ModbusRTU_Settings, ControlPreviewWidth = 300 });
            DeviseSettingsCollection.Add(new ComplexItemsControl() { UserControlObject = typeof(UCEthernetSettingsViewModel), Title = Resources.common_Ethernet_Settings, ControlPreviewWidth = 300 });
            DeviseSettingsCollection.Add(new ComplexItemsControl() { UserControlObject = typeof(UCPdoMappingViewModel), Title = Resources.common_PdoMapping, ControlPreviewWidth = 300 });
        }

        #region IDetachable
        /// <summary>
        /// Called when the dialog's view model is released. It cascades to each entry before
        /// deactivating this recipient.
        /// </summary>
        public void Detach()
        {
            // OfType drops null entries, and ToList takes a snapshot so List.ForEach can run. Each
            // collection is handled in turn.
            ControlsCollection.OfType<ComplexItemsControl>().ToList().ForEach(x => x.Detach());
            DeviseSettingsCollection.OfType<ComplexItemsControl>().ToList().ForEach(x => x.Detach());
            // OnDeactivated is invoked directly, so IsActive keeps its true value after this call.
            OnDeactivated();
        }
        #endregion

        #region Selection
        /// <summary>
        /// With no subscriber, the null-conditional invoke in FinishCommand does nothing and the
        /// dialog does not close.
        /// </summary>
        public event EventHandler<DialogCloseRequestEventArgs>? CloseRequested;

        /// <summary>
        /// These properties are expression-bodied: every read builds a new RelayCommand, so two
        /// reads return two distinct command instances bound to the same handler.
        /// </summary>
        public RelayCommand CancelCommand => new(OnCancelCommand);

        public RelayCommand AddControlCommand => new(OnAddControlCommand);

        public RelayCommand ComplexControlDoubleClick => new(OnComplexControlDoubleClick);

        /// <summary>
        /// Assigned once in the constructor. Cancel and Add both reach the close event through it.
        /// </summary>
        public ICommand FinishCommand { get; }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged. Only the
        /// two tab setters, SelectedIndex and Cancel write it.
        /// </summary>
        public ComplexItemsControl SelectedControl { get => selectedControl; set
            {
                selectedControl = value;
                OnPropertyChanged(nameof(SelectedControl));
            }
        }

        // für Add Control Tab
        private ComplexItemsControl complexSelectedControl;
        /// <summary>
        /// Selection in the first tab. Choosing entry X clears the device tab first and then copies
        /// X into SelectedControl. Example: with device entry D selected, setting X stores X, sets
        /// SelectedDeviceCommisioningControl to null (its setter sees null and stops, so there is
        /// no recursion), then sets SelectedControl to X. Setting null only clears this field and
        /// leaves SelectedControl as it was.
        /// </summary>
        public ComplexItemsControl ComplexSelectedControl { get => complexSelectedControl; set
            { 
                complexSelectedControl = value;

                if(value != null)
                {
                    // Cleared before SelectedControl is set, so the other tab's selection never
                    // lingers alongside this one.
                    SelectedDeviceCommisioningControl = null;
                    SelectedControl = complexSelectedControl;
                }

                OnPropertyChanged(nameof(ComplexSelectedControl));
            }
        }

        // für Device Commissioning Tab
        private ComplexItemsControl selectedDeviceCommisioningControl;
        /// <summary>
        /// Selection in the second tab. It mirrors ComplexSelectedControl, with the same clearing
        /// order and the same rule that null leaves SelectedControl untouched.
        /// </summary>
        public ComplexItemsControl SelectedDeviceCommisioningControl { get => selectedDeviceCommisioningControl; set
            {
                selectedDeviceCommisioningControl = value;

                if (value != null)
                {
                    ComplexSelectedControl = null;
                    SelectedControl = selectedDeviceCommisioningControl;
                }

                OnPropertyChanged(nameof(SelectedDeviceCommisioningControl));
            }
        }

        private int selectedIndex;
        /// <summary>
        /// Index 0 is the first tab and 1 the second. Because each tab clears the other, switching
        /// can empty the result: select D on tab 1, switch to tab 0, and SelectedControl becomes
        /// null, since ComplexSelectedControl was cleared when D was picked.
        /// </summary>
        public int SelectedIndex { get => selectedIndex; set
            {
                selectedIndex = value;
                switch (selectedIndex)
                {
                    case 0:
                        // May assign null when the first tab has nothing selected. The next Add
                        // then shows the info message instead of closing.
                        SelectedControl = ComplexSelectedControl;
                        break;
                    case 1:
                        SelectedControl = SelectedDeviceCommisioningControl;
                        break;
                    default:
                        // Any index other than 0 or 1 throws after the field has already been
                        // stored. selectedIndex keeps the rejected value and no PropertyChanged is
                        // raised for it.
                        throw new ArgumentException("Invalud Tab selection.");
                }
                OnPropertyChanged(nameof(SelectedIndex));
            }
        }
        #endregion

        #region CommandMethods
        /// <summary>
        /// Clearing SelectedControl before closing is the only thing that marks a cancel, because
        /// Add also closes with a true result.
        /// </summary>
        private void OnCancelCommand()
        {
            SelectedControl = null;
            // A fresh args object is passed, but FinishCommand's lambda ignores it.
            FinishCommand.Execute(new DialogCloseRequestEventArgs(true));
        }

        /// <summary>
        /// Guards against closing with nothing chosen. With SelectedControl null, the user gets an
        /// info message and the dialog stays open with its selection unchanged.
        /// </summary>
        private void OnAddControlCommand()
        {
            if(SelectedControl == null)
            {
                _dialogMessageService.ShowInfo(lanbenia.pnds.viewmodel.Properties.Resources.ComplexParametersViewModel_OnAddControlCommand_Please_select_complex_control_, "Adding new control");
                return;
            }

            // Reached only with a non-null SelectedControl, which is the value left for whoever
            // reads the dialog afterwards.
            OnCloseDialog();
        }

        /// <summary>
        /// A double-click goes through the same null guard as the Add button, so double-clicking
        /// empty space with no selection only shows the message.
        /// </summary>
        private void OnComplexControlDoubleClick()
        {
            OnAddControlCommand();
        }
        #endregion

        #region PrivateMethods
        /// <summary>
        /// The single closing path for Add. It passes an argument that FinishCommand's lambda
        /// ignores.
        /// </summary>
        private void OnCloseDialog()
        {
            FinishCommand.Execute(new DialogCloseRequestEventArgs(true));
        }
        #endregion
    }
}
