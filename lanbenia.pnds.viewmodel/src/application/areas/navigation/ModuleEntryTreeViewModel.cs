/*
 * Wraps one module entry as a node in a navigation tree and, from the entry's type, builds the
 * view model of the control that shows or edits it. The constructor marks the node expanded and
 * visible, stores the parent group node, then picks a control view model in a switch. Types
 * without their own case get no control, so ModuleEntryControl stays null for them. Several cases
 * cast the entry to a more specific entry class, so an entry whose Type does not match its runtime
 * class throws InvalidCastException during construction. Detach passes detachment down to the
 * created control before the base class detaches.
 */
using System;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.parameters.complex.autosetup;
using lanbenia.pnds.viewmodel.parameters.complex.firmware;
using lanbenia.pnds.viewmodel.parameters.complex.jog;
using lanbenia.pnds.viewmodel.parameters.complex.memo;
using lanbenia.pnds.viewmodel.parameters.complex.movingtest;
using lanbenia.pnds.viewmodel.parameters.complex.nanoj;
using lanbenia.pnds.viewmodel.parameters.complex.scripting;
using lanbenia.pnds.viewmodel.parameters.complex.tuning;
using lanbenia.pnds.viewmodel.parameters.connection;
using lanbenia.pnds.viewmodel.parameters.single;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.application.areas.navigation
{
    public class ModuleEntryTreeViewModel : BaseControlViewModel
    {

        /// <summary>
        /// These start false, but the constructor sets both to true through the properties, so a
        /// new node always begins expanded and visible.
        /// </summary>
        private bool isExpanded = false;
        private bool isLevelVisible = false;

        /// <summary>
        /// A null moduleEntry makes the switch value null, which matches no case label and falls to
        /// default, so the node is built without a control.
        /// </summary>
        public ModuleEntryTreeViewModel(ModuleEntry moduleEntry, PropertiesGroupTreeViewModel parentViewModel) : base(moduleEntry)
        {
            IsExpanded = true;
            IsLevelVisible = true;
            ParentViewModel = parentViewModel;
            ModuleEntry = moduleEntry;
            // The switch runs after ModuleEntry is assigned because every case reads it, and each
            // control view model receives this node as its owner.
            switch (ModuleEntry?.Type)
            {
                // These listed types share the default branch with any unlisted type and create no
                // control view model.
                case ModuleEntryType.Int:
                case ModuleEntryType.Bool:
                case ModuleEntryType.HardwareInformation:
                case ModuleEntryType.Int64:
                case ModuleEntryType.Date:
                case ModuleEntryType.ColoredKeyValueText:
                case ModuleEntryType.BrakeCurrent:
                case ModuleEntryType.BrakeErrorCode:
                case ModuleEntryType.BrakeStatus:
                default:
                    break;
                case ModuleEntryType.ComboBox:
                    ModuleEntryControl = new UCComboBoxViewModel(ModuleEntry, this);
                    break;
                // YesNoBool and JaNein both map to the same yes/no radio group view model.
                case ModuleEntryType.YesNoBool:
                    ModuleEntryControl = new UCYesNoRadioGroupViewModel(ModuleEntry, this);
                    break;
                case ModuleEntryType.TextBox:
                    ModuleEntryControl = new UCTextBoxViewModel(ModuleEntry, this);
                    break;
                case ModuleEntryType.ReadOnly:
                    ModuleEntryControl = new UCReadOnlyViewModel(ModuleEntry, this);
                    break;
                case ModuleEntryType.JaNein:
                    ModuleEntryControl = new UCYesNoRadioGroupViewModel(ModuleEntry, this);
                    break;
                case ModuleEntryType.MemoText:
                    ModuleEntryControl = new UCMemoViewModel(ModuleEntry, this);
                    break;
                // The casts in this and the following typed cases depend on the entry object
                // really being the matching subclass; a mismatch throws InvalidCastException here.
                case ModuleEntryType.Jogmode:
                    ModuleEntryControl = new UCJogModeViewModel((JogModeModuleEntry)ModuleEntry, this);
                    break;
                case ModuleEntryType.Autosetup:
                    ModuleEntryControl = new UCAutosetupViewModel(ModuleEntry, this);
                    break;
                case ModuleEntryType.MovingTest:
                    ModuleEntryControl = new UCMovingTestViewModel((MovingTestModuleEntry)ModuleEntry, this);
                    break;
                case ModuleEntryType.FirmwareUpdate:
                    ModuleEntryControl = new UCFirmwareUpdateViewModel((FirmwareUpdateModuleEntry)ModuleEntry, this);
                    break;
                case ModuleEntryType.Tuning:
                    ModuleEntryControl = new UCTuningViewModel((TuningModuleEntry)ModuleEntry, this);
                    break;
                case ModuleEntryType.NanoJ:
                    ModuleEntryControl = new PrototypeNanoJControlViewModel((NanoJComplexParameterModuleEntry)ModuleEntry, this);
                    break;
                case ModuleEntryType.CanSettings:
                    ModuleEntryControl = new UCCanSettingsViewModel((CanSettingsModuleEntry)ModuleEntry, this);
                    break;
                case ModuleEntryType.ModbusRtuSettings:
                    ModuleEntryControl = new UCModbusRtuSettingsViewModel((ModbusRtuSettingsModuleEntry)ModuleEntry, this);
                    break;
                case ModuleEntryType.EthernetSettingsControl:
                    ModuleEntryControl = new UCEthernetSettingsViewModel((EthernetSettingsControlEntry)ModuleEntry, this);
                    break;
                case ModuleEntryType.BitControl:
                    ModuleEntryControl = new UCBitControlViewModel(ModuleEntry, this);
                    break;
                case ModuleEntryType.BitControlListBoxMask:
                    ModuleEntryControl = new UCListBoxMaskControlViewModel(ModuleEntry, this);
                    break;
                case ModuleEntryType.ReadonlyKeyValueList:
                    ModuleEntryControl = new UCReadOnlyKeyValueListViewModel(ModuleEntry, this);
                    break;
                case ModuleEntryType.PDOSettings:
                    ModuleEntryControl = new UCPdoMappingViewModel((PdoMappingModuleEntry)ModuleEntry, this);
                    break;
                case ModuleEntryType.KeyValueColoredList:
                    ModuleEntryControl = new UCColoredKeyValueListViewModel(ModuleEntry, this);
                    break;
                case ModuleEntryType.Scripting:
                    // Only the Scripting case resolves services from the container.
                    // GetRequiredService throws InvalidOperationException if a service is not
                    // registered, which makes construction of the node fail.
                    var dialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogService>();
                    var scriptExecution = IocHandler.Instance.ServiceProvider.GetRequiredService<IScriptExecution>();
                    var modelessDialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IModelessDialogService>();
                    IDialogMessage dialogMessage = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
                    ModuleEntryControl = new ScriptingViewModel(ModuleEntry, this, ProjectService, dialogService, scriptExecution, modelessDialogService, dialogMessage);
                    break;
            }
        }

        /// <summary>
        /// The control is detached before the base, and the null check is needed because many entry
        /// types leave ModuleEntryControl unset.
        /// </summary>
        public override void Detach()
        {
            if (ModuleEntryControl != null)
            {
                ModuleEntryControl.Detach();
            }
            base.Detach();
        }

        /// <summary>
        /// Settable, so the node can be moved under another group after construction without
        /// rebuilding its control.
        /// </summary>
        public PropertiesGroupTreeViewModel ParentViewModel { get; set; }

        /// <summary>
        /// The setter raises the change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                this.isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Raises its notification on every set, like IsExpanded, so bindings refresh even when the
        /// same value is assigned again.
        /// </summary>
        public bool IsLevelVisible
        {
            get { return isLevelVisible; }
            set
            {
                this.isLevelVisible = value;
                OnPropertyChanged("IsLevelVisible");
            }
        }

        /// <summary>
        /// Get-only, so it can only be assigned in the constructor; it stays null for entry types
        /// the switch does not handle.
        /// </summary>
        public IUserControlViewModel ModuleEntryControl { get; }

    }
}
