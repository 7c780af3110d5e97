/*
 * Presents a PDO mapping module entry for editing: each receive (RX) and transmit (TX) PDO of the
 * entry is wrapped in a container view model, and the number of active items is shown per group.
 * Read and write commands pass the whole entry to the PDO mapping service. One error/warning
 * reporter per group captures the current errors and warnings of its PDO entries and is rebuilt
 * when the entry reports a change to HasErrors or HasWarnings. Button enable states depend on the
 * system state and the device connection. Detach unhooks every item handler.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.comm.pdo;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.pnds.viewmodel.modules;
using lanbenia.pnds.viewmodel.parameters.connection.pdo;

using lanbenia.wpfbase.ioc;
using Nlc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using lanbenia.services.nanolib.service.iface;

namespace lanbenia.pnds.viewmodel.parameters.connection;

public class UCPdoMappingViewModel : UCBaseViewModel
{
    /// <summary>
    /// Resolved from the global container when the instance is created. Only IsCANopen reads it.
    /// </summary>
    private readonly IProjectService _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();

    /// <summary>
    /// Filled once in the constructor, one item per RX PDO in the entry's order.
    /// </summary>
    public ObservableCollection<UCPdoTxRxContainerViewModel> PdoRxContainer { get; set; } = new ObservableCollection<UCPdoTxRxContainerViewModel>();
    public ObservableCollection<UCPdoTxRxContainerViewModel> PdoTxContainer { get; set; } = new ObservableCollection<UCPdoTxRxContainerViewModel>();


    /// <summary>
    /// Captures its flags and error/warning sets once, when it is constructed. It never updates
    /// afterwards, so the owner replaces the instance rather than refreshing it.
    /// </summary>
    public class PdoMappingGroupErrorWarningReporter : BaseErrorWarningReporterViewModel
    {
        ReadOnlyCollection<PdoSettingsDataEntry> _pdoSettingsDataEntries;
        /// <summary>
        /// A set, so an error type reported by several PDO entries is listed once.
        /// </summary>
        private readonly HashSet<PnDErrorType> errors = new HashSet<PnDErrorType>();
        private readonly HashSet<PnDWarningType> warnings = new HashSet<PnDWarningType>();

        public PdoMappingGroupErrorWarningReporter(ReadOnlyCollection<PdoSettingsDataEntry> pdoSettingsDataEntries)
        {
            _pdoSettingsDataEntries = pdoSettingsDataEntries;
            // The getter-only override keeps this value fixed for the life of the reporter.
            HasErrors = _pdoSettingsDataEntries.Any(x=> x.HasErrors);
            HasWarnings = _pdoSettingsDataEntries.Any(x => x.HasWarnings);
            Initialize();
        }

        public override bool HasErrors { get; }
        public override bool HasWarnings { get; }

        /// <summary>
        /// Combines the tree errors and warnings of all entries. For example, two entries that both
        /// report the same warning type give one warning in the set.
        /// </summary>
        private void Initialize()
        {
            foreach (var item in _pdoSettingsDataEntries)
            {
                errors.UnionWith(item.CollectTreeErrors());
            }

            foreach (var item in _pdoSettingsDataEntries)
            {
                warnings.UnionWith(item.CollectTreeWarnings());
            }
        }

        protected override IEnumerable<PnDErrorType> GetProjectTreeErrors()
        {
            return errors;
        }

        protected override IEnumerable<PnDWarningType> GetProjectTreeWarnings()
        {
            return warnings;
        }
    }

    public UCPdoMappingViewModel(PdoMappingModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) : base(moduleEntry, parentViewModel)
    {
        // The counter is shared with the lambda and pre-incremented. The first item sees 1, so the
        // last constructor argument is false for items 1 to 4 and true from the fifth on.
        int ii = 0;
        moduleEntry.RxPdos.ToList().ForEach(x =>
        {
            var item = new UCPdoTxRxContainerViewModel(moduleEntry, x, ++ii > 4);
            item.PropertyChanged += OnRxItemPropertyChanged;
            PdoRxContainer.Add(item);
        });
        // Reset so that TX numbering starts again at one.
        ii = 0;
        moduleEntry.TxPdos.ToList().ForEach(x =>
        {
            var item = new UCPdoTxRxContainerViewModel(moduleEntry, x, ++ii > 4);
            item.PropertyChanged += OnTxItemPropertyChanged;
            PdoTxContainer.Add(item);
        });

        // Get-only property, so it can only be assigned here in the constructor.
        PdoMappingService = IocHandler.Instance.ServiceProvider.GetRequiredService<IPdoMappingService>();

        // Built from the same RX and TX collections that the containers wrap.
        rxPdoErrorWarningReporter = new PdoMappingGroupErrorWarningReporter(moduleEntry.RxPdos);
        txPdoErrorWarningReporter = new PdoMappingGroupErrorWarningReporter(moduleEntry.TxPdos);
    }

    /// <summary>
    /// True only on a CAN bus with a current system.
    /// </summary>
    public bool IsSupported
    {
        get
        {
            return IsCANopen;
        }
    }

    private bool IsCANopen
    {
        get
        {
            // With no current system, returns false without reading BusType.
            if (_projectService.CurrentSystem == null)
            {
                return false;
            }
            return _projectService.BusType == BusType.CAN_BUS;
        }
    }

    /// <summary>
    /// Stored on the module entry. The setter raises nothing itself; the view refreshes when the
    /// entry's IsRxExpanded change reaches OnModuleEntryPropertyChanged. IsTxExpanded and
    /// IsSafeValue work the same way.
    /// </summary>
    public bool IsRxExpanded
    {
        get
        {
            return PdoMappingModuleEntry.IsRxExpanded;
        }
        set
        {
            PdoMappingModuleEntry.IsRxExpanded = value;
        }
    }

    public bool IsTxExpanded
    {
        get
        {
            return PdoMappingModuleEntry.IsTxExpanded;
        }
        set
        {
            PdoMappingModuleEntry.IsTxExpanded = value;
        }
    }

    public PdoMappingGroupErrorWarningReporter RxPdoErrorWarningReporter => rxPdoErrorWarningReporter;
    public PdoMappingGroupErrorWarningReporter TxPdoErrorWarningReporter => txPdoErrorWarningReporter;

    public bool IsSafeValue
    {
        get
        {
            return PdoMappingModuleEntry.IsSafeValue;
        }
        set
        {
            PdoMappingModuleEntry.IsSafeValue = value;
        }
    }
    /// <summary>
    /// Disabled while the entry has warnings. Re-raised whenever HasWarnings or HasErrors changes
    /// on the entry.
    /// </summary>
    public bool IsSafeValueEnabled
    {
        get
        {
            return !PdoMappingModuleEntry.HasWarnings;
        }
    }

    /// <summary>
    /// A new RelayCommand is created on every read of the property.
    /// </summary>
    public RelayCommand OnReadPdoSettings
    {
        get
        {
            return new RelayCommand(OnReadValueCommand);
        }
    }

    public RelayCommand OnWritePdoSettings
    {
        get
        {
            return new RelayCommand(OnWriteValueCommand);
        }
    }

    /// <summary>
    /// Counts RX items whose IsActive is true. Re-raised by OnRxItemPropertyChanged when an item's
    /// IsActive changes.
    /// </summary>
    public String RxActiveItems
    {
        get
        {
            var count = PdoRxContainer.ToList().Where(x => x.IsActive).Count();
            return string.Format(Resources.UCPdoMappingViewModel_RxActiveItems_Active_Items___0__, count);
        }
    }

    /// <summary>
    /// Needs all of the following: a system exists, its state is neither Running nor Undefined, its
    /// device is Connected, Validate returns true, and the entry then has no errors. Validate runs
    /// on every read. For example, a stopped, connected system whose entry validates but has errors
    /// gives false.
    /// </summary>
    public bool IsSendEnabled
    {
        get
        {

            if (_moduleEntry.GetPnDSystem() != null && _moduleEntry.GetPnDSystem().State != SystemState.Running && _moduleEntry.GetPnDSystem().State != SystemState.Undefined)
            {
                if (_moduleEntry.GetPnDSystem()?.SystemDevice?.ConnectionState == DeviceConnectionStateInfo.Connected)
                {
                    if((_moduleEntry as PdoMappingModuleEntry).Validate())
                        return !((_moduleEntry as PdoMappingModuleEntry)).HasErrors;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Uses the same system-state and connection checks as IsSendEnabled, but without validating
    /// the entry.
    /// </summary>
    public bool IsRxButtonEnabled
    {
        get
        {

            if (_moduleEntry.GetPnDSystem() != null && _moduleEntry.GetPnDSystem().State != SystemState.Running && _moduleEntry.GetPnDSystem().State != SystemState.Undefined)
            {
                return _moduleEntry.GetPnDSystem()?.SystemDevice?.ConnectionState == DeviceConnectionStateInfo.Connected;
            }
            return false;
        }
    }

    public String TxActiveItems
    {
        get
        {
            var count = PdoTxContainer.ToList().Where(x => x.IsActive).Count();
            // Uses the same format resource as RxActiveItems, filled with the TX count.
            return string.Format(Resources.UCPdoMappingViewModel_RxActiveItems_Active_Items___0__, count);
        }
    }

    /// <summary>
    /// Unsubscribes this view model's handlers before each item detaches, then lets the base detach
    /// last.
    /// </summary>
    public override void Detach()
    {
        PdoRxContainer.ToList().ForEach(x =>
        {
            x.PropertyChanged -= OnRxItemPropertyChanged;
            x.Detach();
        });

        PdoTxContainer.ToList().ForEach(x =>
        {
            x.PropertyChanged -= OnTxItemPropertyChanged;
            x.Detach();
        });

        base.Detach();
    }
    /// <summary>
    /// These three values are computed on each read, so they are re-raised whenever the base
    /// refreshes control states.
    /// </summary>
    public override void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e)
    {
        base.SetEnableDisableControlsState(sender, e);
        OnPropertyChanged(nameof(IsSendEnabled));
        OnPropertyChanged(nameof(IsRxButtonEnabled));
        OnPropertyChanged(nameof(IsSupported));
    }

    private IPdoMappingService PdoMappingService { get; }

    /// <summary>
    /// Returns null if the entry is not a PdoMappingModuleEntry, because it casts with "as".
    /// </summary>
    private PdoMappingModuleEntry PdoMappingModuleEntry
    {
        get
        {
            return _moduleEntry as PdoMappingModuleEntry;
        }
    }

    /// <summary>
    /// Raises only RxActiveItems; other item property changes are ignored.
    /// </summary>
    private void OnRxItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        
        if(e.PropertyName == nameof(UCPdoTxRxContainerViewModel.IsActive))
        {
            OnPropertyChanged(nameof(RxActiveItems));
        }
    }

    private void OnTxItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if(e.PropertyName == nameof(UCPdoTxRxContainerViewModel.IsActive))
        {
            OnPropertyChanged(nameof(TxActiveItems));
        }
    }

    /// <summary>
    /// Replaced with new instances in OnModuleEntryPropertyChanged rather than modified, because a
    /// reporter's flags are fixed.
    /// </summary>
    PdoMappingGroupErrorWarningReporter rxPdoErrorWarningReporter;
    PdoMappingGroupErrorWarningReporter txPdoErrorWarningReporter;

    /// <summary>
    /// The base handler runs first, then one of the branches below, chosen by property name.
    /// </summary>
    protected override void OnModuleEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.OnModuleEntryPropertyChanged(sender, e);
        if(e.PropertyName == nameof(_moduleEntry.HasErrors) || e.PropertyName == nameof(_moduleEntry.HasWarnings))
        {
            // Fresh reporters pick up the entry's current errors and warnings. Both reporter
            // properties are re-raised so bindings read the new instances, together with the
            // enable states that depend on errors and warnings.
            rxPdoErrorWarningReporter = new PdoMappingGroupErrorWarningReporter(((PdoMappingModuleEntry)_moduleEntry).RxPdos);
            txPdoErrorWarningReporter = new PdoMappingGroupErrorWarningReporter(((PdoMappingModuleEntry)_moduleEntry).TxPdos);
            OnPropertyChanged(nameof(RxPdoErrorWarningReporter));
            OnPropertyChanged(nameof(TxPdoErrorWarningReporter));
            OnPropertyChanged(nameof(IsSendEnabled));
            OnPropertyChanged(nameof(IsSafeValueEnabled));
        }
        else if(e.PropertyName == nameof(PdoMappingModuleEntry.IsRxExpanded))
        {
            OnPropertyChanged(nameof(IsRxExpanded));
        }
        else if(e.PropertyName == nameof(PdoMappingModuleEntry.IsTxExpanded))
        {
            OnPropertyChanged(nameof(IsTxExpanded));
        }
        else if(e.PropertyName == nameof(PdoMappingModuleEntry.IsSafeValue))
        {
            OnPropertyChanged(nameof(IsSafeValue));
        }
    }


    /// <summary>
    /// Uses a direct cast, so a module entry of another type throws here. OnReadValueCommand's "as"
    /// cast would pass null instead.
    /// </summary>
    public void OnWriteValueCommand()
    {
        PdoMappingService.WritePdoSettings((PdoMappingModuleEntry)_moduleEntry);
    }

    public void OnReadValueCommand()
    {
        PdoMappingService.ReadPdoSettings(_moduleEntry as PdoMappingModuleEntry);
    }

    public void OnValidationCheckCommand()
    {
        // Writes through to the module entry via the IsSafeValue setter.
        IsSafeValue = true;
    }

    public void OnUnValidationCheckCommand()
    {
        IsSafeValue = false;
    }
}
