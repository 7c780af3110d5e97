using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using Microsoft.Extensions.DependencyInjection;

using Nlc;

using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.help;
using lanbenia.pnds.service.od.units;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.viewmodel.application.areas;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.application.visibility;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.techbase.general;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;
using lanbenia.wpfbase.utils;

using Serilog;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using lanbenia.pnds.service.usermanagement;

namespace lanbenia.pnds.viewmodel.parameters.single
{
  /// <summary>
  /// Represents the base view model for an object dictionary (OD) user control.
  /// Handles property changes, user level changes, hardware connection state, and help information.
  /// </summary>
  public class UCBaseOdViewModel : UCBaseViewModel, IPropertiesParameter
  {
    #region Private Fields

    private readonly IClipboardService _clipboard;
    private readonly EditabilityContext editabilityContext;
    private readonly IUnitService _unitService;
    private readonly IPnDService _pndService;
    private ObservableCollection<PnDKeyValuePair> _properties;
    private bool _isControlVisible;
    private bool _isEditable;
    private bool _isCurrentHelpIndexShown;
    private string _unit;

    #endregion Private Fields

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="UCBaseOdViewModel"/> class.
    /// Sets up services, user level, and registers event handlers.
    /// </summary>
    /// <param name="moduleEntry">The module entry associated with this view model.</param>
    /// <param name="parentViewModel">The parent module entry tree view model.</param>
    public UCBaseOdViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel)
      : base(moduleEntry, parentViewModel)
    {
      _clipboard = IocHandler.Instance.ServiceProvider.GetRequiredService<IClipboardService>();
      _unitService = IocHandler.Instance.ServiceProvider.GetRequiredService<IUnitService>();
      _pndService = IocHandler.Instance.ServiceProvider.GetRequiredService<IPnDService>();
      _isControlVisible = true;
      // Empty until LoadUnit supplies a unit.
      _unit = string.Empty;

      ModelessDialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IModelessDialogService>();

      this.editabilityContext = new EditabilityContext(ModuleEntry, UserLevelService, ProjectService);
      this.editabilityContext.SetEditabilityStrategy(new SimpleEditabilityStrategy());

      // Unregister and register property changed event handler
      UserLevelService.PropertyChanged -= UserLevelService_PropertyChanged;
      // Removing before adding leaves exactly one subscription from this instance. The services
      // hold strong references to these handlers, so Detach must run or the view model stays alive
      // as long as the services do.
      UserLevelService.PropertyChanged += UserLevelService_PropertyChanged;

      // Unregister and register project service property changed event handler
      ProjectService.PropertyChanged -= ProjectService_PropertyChanged;
      ProjectService.PropertyChanged += ProjectService_PropertyChanged;

      RefreshProjectProperties();
      ChangeUserLevelProperty();

      // Subscribe to help-related messages
      WeakReferenceMessenger.Default.Register<NotificationMessage<bool>>(this, (recipient, message) =>
      {
        if (message.Notification == "AutoRefreshHelp")
        {
          AutoRefreshHelp = message.Content;
        }
      });

      WeakReferenceMessenger.Default.Register<NotificationMessage<HelpInfo>>(this, (recipient, message) =>
      {
        CheckIsCurrentElementShowInHelp(message.Content);
      });

      // Initial editability comes from the module entry. Later control-state updates replace it
      // with the strategy's result.
      IsEditable = ModuleEntry.IsEditable;
      // Without an OD format nothing is parsed and the control keeps its default formatting.
      if (ModuleEntry.ODFormat != null)
      {
        ParseODFormat(ModuleEntry.ODFormat);
      }

      CopyControlCommand = new RelayCommand(OnCopyControlCommand);
      ControlPropertiesCommand = new RelayCommand(OnControlPropertiesCommand);
      UserControlClick = new RelayCommand(OnUserControlClick);
      CurrentCellChanged = new RelayCommand<object>(OnCurrentCellChanged);
      TextBoxEnterCommand = new RelayCommand<object>(OnCurrentCellChanged);
      CheckCommand = new RelayCommand<object>(OnCheckCommand);
      ComboBoxSelectionChanged = new RelayCommand<object>(OnComboBoxSelectionChanged);

      // Unsubscribe and resubscribe hardware connection state changed event
      _pndService.HardwareConnectionStateChanged -= PnDService_HardwareConnectionStateChanged;
      ProjectService.ConnectionStateChanged -= ProjectService_ConnectionStateChanged;
      ProjectService.UnitStateChanged -= ProjectService_UnitStateChanged;

      // All three events only reload the unit. Removing before adding keeps a single subscription
      // per instance.
      _pndService.HardwareConnectionStateChanged += PnDService_HardwareConnectionStateChanged;
      ProjectService.ConnectionStateChanged += ProjectService_ConnectionStateChanged;
      ProjectService.UnitStateChanged += ProjectService_UnitStateChanged;
    }

    #endregion Public Constructors

    #region Private Methods

    private void UserLevelService_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(IUserLevelService.CurrentUserRole))
      {
        ChangeUserLevelProperty();
      }
    }

    private void ProjectService_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(IProjectService.IsCurrentSystemConnected))
      {
        OnPropertyChanged(nameof(IsSystemConnected));
      }
    }

    private void PnDService_HardwareConnectionStateChanged(object sender, EventArgs e)
    {
      // The invoker's result is not awaited, so the handler returns before the unit is read.
      WpfApplicationInvoker.InvokeAsync(async () => await LoadUnit());
    }

    private void ProjectService_ConnectionStateChanged(object sender, SystemConnectionChangedEventArgs e)
    {
      WpfApplicationInvoker.InvokeAsync(async () => await LoadUnit());
    }

    private void ProjectService_UnitStateChanged(object sender, EventArgs e)
    {
      WpfApplicationInvoker.InvokeAsync(async () => await LoadUnit());
    }

    /// <inheritdoc />
    /// <summary>
    /// Detaches event handlers and performs cleanup.
    /// </summary>
    public override void Detach()
    {
      UserLevelService.PropertyChanged -= UserLevelService_PropertyChanged;
      ProjectService.PropertyChanged -= ProjectService_PropertyChanged;
      _pndService.HardwareConnectionStateChanged -= PnDService_HardwareConnectionStateChanged;
      ProjectService.ConnectionStateChanged -= ProjectService_ConnectionStateChanged;
      ProjectService.UnitStateChanged -= ProjectService_UnitStateChanged;

      // Dialogs opened for this view model and its module entry are closed before the base
      // teardown runs.
      ModelessDialogService.CloseModelessDialogs(this, DataObject);

      base.Detach();
    }

    #endregion Private Methods

    #region Public Properties

    /// <inheritdoc />
    public override object DataObject => ModuleEntry;

    /// <inheritdoc />
    public override string WindowCaption => DataEntry.Name;

    /// <inheritdoc />
    public override IModelessDialogService ModelessDialogService { get; set; }

    /// <inheritdoc />
    public override bool IsEnabled => DataEntry is IObjectDictionaryElement odEntry && odEntry.IsEditable && (odEntry.Access == ObjectAccess.ReadWrite || odEntry.Access == ObjectAccess.WriteOnly);

    /// <summary>
    /// Gets a value indicating whether the send command is enabled.
    /// </summary>
    public bool IsSendEnabled => _moduleEntry?.GetPnDSystem() != null && _moduleEntry.GetPnDSystem().State != SystemState.Running && _moduleEntry.GetPnDSystem().State != SystemState.SystemUpdating && _moduleEntry.GetPnDSystem()?.SystemDevice?.ConnectionState == DeviceConnectionStateInfo.Connected && !DataEntry.HasLocalWarning(PnDWarningType.DictionaryNotSupported);

    /// <summary>
    /// Gets or sets a value indicating whether the current help index is shown.
    /// </summary>
    public bool IsCurrentHelpIndexShown
    {
      get => _isCurrentHelpIndexShown;
      set
      {
        _isCurrentHelpIndexShown = value;
        OnPropertyChanged(nameof(IsCurrentHelpIndexShown));
      }
    }

    /// <summary>
    /// Gets a value indicating whether the safe value is enabled.
    /// </summary>
    public bool IsSafeValueEnabled => !DataEntry.HasLocalWarning(PnDWarningType.DictionaryNotSupported);

    /// <inheritdoc />
    public override string EntryName
    {
      get
      {
        if (DataEntry is not IObjectDictionaryElement odElement)
        {
          return string.Empty;
        }

        // Shows the name, then the index and subindex in hex separated by a slash. Entries that
        // are not object-dictionary elements give an empty string.
        return $"{odElement.Name} ({odElement.IndexAsHex} / {odElement.SubindexAsHex})";
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether help should be automatically refreshed.
    /// </summary>
    public bool AutoRefreshHelp
    {
      get => IocHandler.Instance.ServiceProvider.GetRequiredService<IHelpService>().AutoRefreshHelp;
      // The value always comes from the help service. Assigning only raises change notification so
      // bindings re-read the setting.
      set => OnPropertyChanged(nameof(AutoRefreshHelp));
    }

    /// <summary>
    /// Gets the properties of the OD parameter control. If there is set visible to true.
    /// </summary>
    /// <value>
    /// Pnd key-value pair of the properties, that are set visible.
    /// </value>
    public override ObservableCollection<PnDKeyValuePair> Properties
    {
      get => _properties;
      set
      {
        _properties = value;
        OnPropertyChanged(nameof(Properties));
      }
    }

    /// <summary>
    /// Gets a value indicating whether the object dictionary element is editable. Means it is allowed to change writable datagrid items. If a warning is present the data has been changed
    /// and control has to be updated, therefor no change form outside is possible.
    /// </summary>
    public override bool IsEditable
    {
      get
      {
        // Any warning on the item blocks editing, even when the editable flag is set. Entries that
        // are not object-dictionary elements are never editable.
        if (_isEditable && DataEntry is IObjectDictionaryElement element)
        {
          // check for warnings
          return !(element as ItemViewModel).HasWarnings;
        }

        return false;
      }

      set
      {
        _isEditable = value;
        OnPropertyChanged(nameof(IsEditable));
      }
    }

    /// <summary>
    /// Gets a value indicating whether the value of the object dictionary element exists in the the node map.
    /// If its false, then the PnD project is hardware independent and datagrid controls are not editable.
    /// </summary>
    /// <value>
    /// Returns a value indicating whether the object dictionary element has a value. Means that the user interface is hardware depenedant.
    /// </value>
    public override bool IsPropertyEnabled
    {
      get
      {
        if (_moduleEntry.DataEntry is IObjectDictionaryElement element)
        {
          // True only when the element's index and subindex are absent from the connected device's
          // dictionary. Requires the system and its device to be present.
          return !ModuleEntry.GetPnDSystem().SystemDevice.DeviceDictionary.IsObjectExist(element.Index, element.SubIndex);
        }

        return false;
      }
    }

    /// <summary>
    /// Skip control on module entry, if the element is not supported by the lib. The change is made by com module until the next reload of the project.
    /// If the element is supported by the lib, this is detected at runtime and this control appears.
    /// </summary>
    public override bool IsControlVisible
    {
      get => _isControlVisible;
      set
      {
        _isControlVisible = value;
        OnPropertyChanged(nameof(IsControlVisible));
      }
    }

    /// <summary>
    /// Gets or sets the unit of measurement for the current data entry.
    /// Setting this property updates the unit and notifies property changes if the value changes.
    /// </summary>
    public string Unit
    {
      get => _unit;
      set
      {
        // Notifies only on a real change, so repeated reloads of the same unit do not re-render
        // bindings.
        if (_unit != value)
        {
          _unit = value;
          OnPropertyChanged(nameof(Unit));
        }
      }
    }

    private async Task LoadUnit()
    {
      if (DataEntry == null)
      {
        return;
      }

      // The device is queried only while the system is connected. A null result keeps the
      // previously read unit.
      if (ProjectService.IsCurrentSystemConnected && DataEntry is IObjectDictionaryElement element)
      {
        var unit = await _unitService.EvaluateUnit(element.Index, element.SubIndex);
        if (unit != null)
        {
          DataEntry.LastReadUnit = unit;
        }
      }

      // The unit always comes from LastReadUnit, so while disconnected the last unit read from the
      // device is still shown.
      Unit = DataEntry.LastReadUnit;
    }

    /// <summary>
    /// Gets the description of the parameter.
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    public override string Description
    {
      get
      {
        // Falls back to the data entry's name when the Description property is missing or empty.
        var description = ModuleEntry.Properties.FirstOrDefault(i => i.Key == PropertiesType.Description.GetDescription());
        if (string.IsNullOrEmpty(description?.Value))
        {
          return ModuleEntry.DataEntry.Name;
        }
        else
        {
          return description.Value;
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the value of the object dictionary element is a safe value.
    /// </summary>
    public bool IsSafeValue
    {
      // While DictionaryNotSupported is present, this reads false whatever flag is stored.
      get => (DataEntry as IObjectDictionaryElement).IsSafeValue && !DataEntry.HasLocalWarning(PnDWarningType.DictionaryNotSupported);
      set
      {
        (DataEntry as IObjectDictionaryElement).IsSafeValue = value;
        // Turning the safe value off also removes a pending IllegalSafeValue error, because that
        // error no longer applies.
        if (!(DataEntry as IObjectDictionaryElement).IsSafeValue && DataEntry.HasLocalError(PnDErrorType.IllegalSafeValue))
        {
          DataEntry.ClearError(PnDErrorType.IllegalSafeValue);
        }

        OnPropertyChanged(nameof(IsSafeValue));
      }
    }

    /// <summary>
    /// Gets the user control click.
    /// </summary>
    /// <value>
    /// The user control click.
    /// </value>
    public RelayCommand UserControlClick { get; }

    /// <summary>
    /// Gets the control properties with enabled or disabled control from datagrid.
    /// </summary>
    /// <value>
    /// The control properties.
    /// </value>
    public RelayCommand ControlPropertiesCommand { get; }

    /// <summary>
    /// Gets the current cell changed.
    /// </summary>
    /// <value>
    /// The current cell changed.
    /// </value>
    public RelayCommand<object> CurrentCellChanged { get; }

    /// <summary>
    /// Gets the text box enter command.
    /// </summary>
    /// <value>
    /// The text box enter command.
    /// </value>
    public RelayCommand<object> TextBoxEnterCommand { get; }

    /// <summary>
    /// Gets the check command.
    /// </summary>
    /// <value>
    /// The check command.
    /// </value>
    public RelayCommand<object> CheckCommand { get; }

    /// <summary>
    /// Gets the copy control command.
    /// </summary>
    /// <value>
    /// The copy control command.
    /// </value>
    public RelayCommand CopyControlCommand { get; }

    /// <summary>
    /// Gets the combo box selection changed command.
    /// </summary>
    /// <value>
    /// The combo box selection changed command.
    /// </value>
    public RelayCommand<object> ComboBoxSelectionChanged { get; }

    /// <summary>
    /// Updates the theme colors for all properties that can be affected by changes in the dynamic resources.
    /// </summary>
    /// <remarks>Note: For changes a OnPropertyChange must be performed.</remarks>
    public void UpdateThemeColors()
    {
      OnPropertyChanged(nameof(CustomBorderBrush));
      // Raising these notifications makes bindings re-evaluate, so brushes from dynamic resources
      // are picked up after a theme change.
      OnPropertyChanged(nameof(IsCurrentHelpIndexShown));
    }

    /// <summary>
    /// Sets the enable disable controls state.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
    public override void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e)
    {
      // Editability is recomputed by the strategy before the base call, replacing the value taken
      // from the module entry at construction.
      IsEditable = editabilityContext.CheckEditability();

      OnPropertyChanged(nameof(IsSendEnabled));
      OnPropertyChanged(nameof(IsSafeValueEnabled));
      base.SetEnableDisableControlsState(sender, e);
    }

    /// <summary>
    /// Sets the data entry to view model.
    /// </summary>
    /// <param name="newDataEntry">The new data entry.</param>
    protected override void SetDataEntry(DataEntryBase newDataEntry)
    {
      // The old entry's hardware-connectivity notifications are switched off before the switch, so
      // it stops raising events for this control.
      if (_dataEntryBase != newDataEntry)
      {
        if (IsObjectDictionaryDataEntry(_dataEntryBase))
        {
          ((HardwareConnectivityPropertyChangedPublisher)_dataEntryBase).EnableHardwareConnectivityNotification(false);
        }

        base.SetDataEntry(newDataEntry);
        // The base may not accept the new entry, so connectivity is only wired when it is now the
        // current one.
        if (_dataEntryBase == newDataEntry && IsObjectDictionaryDataEntry(_dataEntryBase))
        {
          // An entry without its own hardware connectivity is linked to the module entry's
          // connectivity instead.
          if (((HardwareConnectivityPropertyChangedPublisher)_dataEntryBase).GetRealHardwareConnectivity() != null)
          {
            ((HardwareConnectivityPropertyChangedPublisher)_dataEntryBase).EnableHardwareConnectivityNotification(true);
          }
          else
          {
            ((HardwareConnectivityPropertyChangedPublisher)_dataEntryBase).LinkToAnotherHardwareConnectivity(_moduleEntry);
          }
        }
      }
    }

    /// <summary>
    /// Determines whether read command is allowed.
    /// </summary>
    /// <returns><c>true</c> if read command is allowed otherwise, <c>false</c>.</returns>
    protected bool IsReadCommandAllowed()
    {
      if (DataEntry is IObjectDictionaryElement element)
      {
        if (DataEntry.Access == ObjectAccess.ReadWrite || DataEntry.Access == ObjectAccess.ReadOnly)
        {
          return true;
        }
        else if (DataEntry.Access == ObjectAccess.Unknown)
        {
          // Unknown access still allows reading, with a warning in the log.
          Log.Warning($"The parameter {element.IndexAsHex}:{element.SubindexAsHex} is not loaded from OD.xml.");
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Determines whether write command is allowed.
    /// </summary>
    /// <returns><c>true</c> if write command is allowed otherwise, <c>false</c>.</returns>
    protected bool IsWriteCommandAllowed()
    {
      if (DataEntry is IObjectDictionaryElement element)
      {
        // The IllegalValue error and any warning block writing before access is checked, so they
        // win even over ReadWrite or Unknown access.
        if (DataEntry.HasLocalError(PnDErrorType.IllegalValue))
        {
          Log.Warning($"Cannot execute write command because of {PnDErrorType.IllegalValue}.");
          return false;
        }

        if (DataEntry.HasWarnings)
        {
          Log.Warning($"Cannot execute write command because of the warnings: {DataEntry.GetWarnings()}.");
          return false;
        }

        if (DataEntry.Access == ObjectAccess.ReadWrite || DataEntry.Access == ObjectAccess.WriteOnly)
        {
          return true;
        }
        else if (DataEntry.Access == ObjectAccess.Unknown)
        {
          // Access is Unknown when the parameter was not loaded from OD.xml. Writing is still
          // allowed, but a warning is logged.
          Log.Warning($"The parameter {element.IndexAsHex}:{element.SubindexAsHex} is not loaded from OD.xml.");
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Determines whether dataEntry is generic type of ObjectDictionaryDataEntry.
    /// </summary>
    /// <param name="dataEntry">Instance of data entry to check.</param>
    /// <returns>
    ///   <c>true</c> if dataEntry is of the generic type <see cref="ObjectDictionaryDataEntry{T}"/>; otherwise, <c>false</c>.
    /// </returns>
    protected static bool IsObjectDictionaryDataEntry(DataEntryBase dataEntry)
    {
      if (dataEntry == null)
      {
        return false;
      }

      bool isObjectDataEntry = false;
      string odDataEntry = typeof(ObjectDictionaryDataEntry<>).FullName;
      int fullStringLength = odDataEntry.Length;
      Type baseType = dataEntry.GetType();
      // Walks up the base-type chain, so any subclass of a closed ObjectDictionaryDataEntry<T>
      // counts, however deep it is.
      do
      {
        if (baseType.IsGenericType)
        {
          string genericType = baseType.FullName;
          // A constructed generic type's FullName is the definition's name followed by '[' and the
          // type arguments, so '[' must sit exactly at the definition name's length. A name of
          // length N only passes when it is longer than N + 5. The open definition itself has no
          // '[' there and never matches.
          if (genericType.Length > fullStringLength + 5 && genericType[fullStringLength] == '[' && genericType.StartsWith(odDataEntry))
          {
            isObjectDataEntry = true;
            break;
          }
        }

        baseType = baseType.BaseType;
      }
      while (baseType != null);

      return isObjectDataEntry;
    }

    private void OnCheckCommand(object sender)
    {
      if (sender is PnDKeyValuePair pnDKeyValue)
      {
        if (PropertiesType.AutoRefresh.GetDescription() == pnDKeyValue.Key)
        {
          // The comparison ignores case, so a value that differs from the current flag only in
          // letter case causes no write.
          if (ModuleEntry.AutoRefresh.ToString().ToUpper(CultureInfo.InvariantCulture) != pnDKeyValue.Value.ToUpper(CultureInfo.InvariantCulture))
          {
            // Only the exact text "True" switches auto-refresh on. Any other text switches it off.
            ModuleEntry.AutoRefresh = (pnDKeyValue.Value == "True" ? true : false);
            // First throws if the module entry has no AutoRefresh property, so that entry must
            // exist before this command fires.
            ModuleEntry.Properties.First((el) => el.Key == PropertiesType.AutoRefresh.GetDescription()).Value = pnDKeyValue.Value;
          }
        }
        else if (PropertiesType.IsListRange.GetDescription() == pnDKeyValue.Key)
        {
          (ModuleEntry.DataEntry as ObjectDictionaryColorRangeDataEntry).IsListRange = pnDKeyValue.Value == "True" ? true : false;
          // First throws if the module entry has no IsListRange property.
          ModuleEntry.Properties.First((PnDKeyValuePair el) => el.Key == PropertiesType.IsListRange.GetDescription()).Value = pnDKeyValue.Value;
        }
      }
    }

    private void OnComboBoxSelectionChanged(object sender)
    {
      if (sender is PnDKeyValuePair selItem)
      {
        // Only a format pair (ODFormat, or OD_Format as the properties list keys it) is parsed as a
        // format. The format is stored on the module entry only when the key is ODFormat.
        if (selItem.Key == PropertiesType.ODFormat.GetDescription() || selItem.Key == PropertiesType.OD_Format.GetDescription())
        {
          ParseODFormat(selItem.Value);
        }

        if (selItem.Key == PropertiesType.ODFormat.GetDescription())
        {
          ModuleEntry.ODFormat = selItem.Value;
        }

        // The same pair is then handled as a cell change, so a selection is processed like an
        // edited cell.
        OnCurrentCellChanged(sender);
      }
    }

    private void OnUserControlClick()
    {
      // Properties are taken from the module entry first, so the dialog shows current values.
      this.Properties = ModuleEntry.Properties;
      OnPropertyChanged(nameof(IsPropertyEnabled));

      // The help topic is sent only when help auto-refresh is on.
      ModelessDialogService.Show(this, false, true, true);

      if (IocHandler.Instance.ServiceProvider.GetRequiredService<IHelpService>().AutoRefreshHelp)
      {
        WeakReferenceMessenger.Default.Send<NotificationMessage<string>>(new NotificationMessage<string>(ModuleEntry.HelpTopicIndex, "ShowHelpByIndex"));
      }

      // to activate the autorefresh read
      WeakReferenceMessenger.Default.Send(new ChangePropertiesMessage(this, false));
    }

    private void OnControlPropertiesCommand()
    {
      this.Properties = ModuleEntry.Properties;
      OnPropertyChanged(nameof(IsPropertyEnabled));

      // to activate the autorefresh read
      WeakReferenceMessenger.Default.Send(new ChangePropertiesMessage(this, true));
    }

    private void OnCopyControlCommand()
    {
      // Copying is ignored while the context menu is disabled.
      if (!IsContextMenuEnabled())
      {
        return;
      }

      _clipboard.CopyModuleEntry(ModuleEntry);
      UIControlService.ClipboardChanged = true;

      WeakReferenceMessenger.Default.Send(new NotificationMessage("CopySimpleControlMessage"));
    }

    /// <inheritdoc />
    protected override void OnModuleEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.OnModuleEntryPropertyChanged(sender, e);

      if (e.PropertyName == nameof(DataEntry))
      {
        // IsSafeValue reads through DataEntry, so swapping the entry must refresh it.
        OnPropertyChanged(nameof(IsSafeValue));
      }
    }

    /// <inheritdoc />
    protected override void OnDataEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.OnDataEntryPropertyChanged(sender, e);

      switch (e.PropertyName)
      {
        case nameof(DataEntry<object>.Value):
          OnPropertyChanged(nameof(ConvertedValue));
          break;

        case nameof(DataEntryBase.HasErrors):
          OnPropertyChanged(nameof(ErrorToolTipMessage));
          OnPropertyChanged(nameof(IsEditable));
          OnPropertyChanged(nameof(IsSendEnabled));
          break;

        case nameof(DataEntryBase.HasWarnings):
          OnPropertyChanged(nameof(IsSafeValue));
          OnPropertyChanged(nameof(IsSendEnabled));
          OnPropertyChanged(nameof(IsSafeValueEnabled));
          OnPropertyChanged(nameof(ErrorToolTipMessage));
          OnPropertyChanged(nameof(IsEditable));
          break;

        default:
          // An access change only affects IsEnabled, and only for object-dictionary elements.
          if (DataEntry is IObjectDictionaryElement && e.PropertyName == nameof(IObjectDictionaryElement.Access))
          {
            OnPropertyChanged(nameof(IsEnabled));
          }

          break;
      }
    }

    /// <summary>
    /// Gets the show help command.
    /// </summary>
    /// <value>
    /// The show help command.
    /// </value>
    public virtual RelayCommand ShowHelpCommand => new RelayCommand(OnShowHelpCommand);

    private void OnShowHelpCommand()
    {
      WeakReferenceMessenger.Default.Send<NotificationMessage<string>>(new NotificationMessage<string>(ModuleEntry.HelpTopicIndex, "ShowHelpByIndex"));
      WeakReferenceMessenger.Default.Send<NotificationMessage<bool>>(new NotificationMessage<bool>(true, "TabHelpIsSelected"));
    }

    private void CheckIsCurrentElementShowInHelp(HelpInfo helpinfo)
    {
      if (DataEntry is IObjectDictionaryElement element)
      {
        // Both index and subindex must match. Entries that are not object-dictionary elements keep
        // their previous highlight state.
        IsCurrentHelpIndexShown = element.Index == helpinfo.OdIndex && element.SubIndex == helpinfo.OdSubIndex;
      }
    }

    /// <summary>
    /// Returns the caption string for the case, that illegal values inserted.
    /// </summary>
    /// <returns>Saved illegal value.</returns>
    public string GetIllegalValueTooltip()
    {
      // Requires an object-dictionary element as the data entry.
      var illegalValue = (DataEntry as IObjectDictionaryElement).GetValueAsString();
      return $"{Resources.ucDropDown_help_tooltip_prefix} '{illegalValue}'. {Resources.ucDropDown_help_tooltip_suffix}.";
    }

    /// <summary>
    /// Returns the ObjectFormatKey of the actual value for Drop down menu.
    /// </summary>
    /// <returns>KeyValuePair of the actual value.</returns>
    public PnDKeyValuePair FindActualValueFromList()
    {
      DataEntryBase baseType = DataEntry;

      if (baseType is ObjectDictionaryListDataEntry odListDataEntry)
      {
        // Numeric types are compared as parsed integers rather than as text.
        if (odListDataEntry.ValueType.IsNumericDataType())
        {
          return FindActualValueFromListNumeric(odListDataEntry);
        }
        else
        {
          // Non-numeric types match the last read value by exact, case-sensitive string equality.
          return odListDataEntry.ListItems.FirstOrDefault(x => x.Key.Equals(odListDataEntry.LastReadValueAsString));
        }
      }

      return null;
    }

    private PnDKeyValuePair FindActualValueFromListNumeric(ObjectDictionaryListDataEntry odListDataEntry)
    {
      string entryValue = odListDataEntry.GetValueAsString();

      foreach (var item in odListDataEntry.ListItems)
      {
        // Empty keys are skipped, so they can never be selected as the current value.
        if (!string.IsNullOrEmpty(item.Key))
        {
          try
          {
            var value = ParseCompareValue(item.Key, odListDataEntry);
            // Failures from parsing either the item key or the current value are caught for each
            // item. An unparsable current value therefore logs one warning per item and then ends
            // in null.
            if (int.Parse(entryValue) == value)
            {
              return item;
            }
          }
          catch (Exception ex)
          {
            // if value is in illegal format we write log message and try it with next item
            Log.Warning(ex, "Error while parsing compare value in FindActualValueFromListNumeric");
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Returns the ObjectFormatKey of the actual value for Drop down menu.
    /// </summary>
    /// <returns>KeyValuePair of the actual value.</returns>
    public ColorRangeProperty FindValueFromColorRangeList()
    {
      DataEntryBase baseType = DataEntry;

      if (baseType is ObjectDictionaryColorRangeDataEntry odColorRangeDataEntry)
      {
        if (odColorRangeDataEntry.IsListRange)
        {
          int ActualValue = odColorRangeDataEntry.LastReadValue;
          // Both bounds are inclusive, and a null bound leaves that side open. A comparison
          // against a null bound is false, so an item with both bounds null never matches. When
          // ranges overlap, the first item in list order wins.
          return odColorRangeDataEntry.ListItems.FirstOrDefault(x => (x.MinRange <= ActualValue && ActualValue <= x.MaxRange) || (x.MinRange == null && ActualValue <= x.MaxRange) || (x.MinRange <= ActualValue && x.MaxRange == null));
        }
        else
        {
          if (odColorRangeDataEntry.ValueType.IsNumericDataType())
          {
            string entryValue = odColorRangeDataEntry.GetValueAsString();

            foreach (var item in odColorRangeDataEntry.ListItems)
            {
              if (!string.IsNullOrEmpty(item.EntryValue))
              {
                try
                {
                  var value = ParseCompareValue(item.EntryValue, odColorRangeDataEntry);
                  // Same per-item matching as the drop-down lookup, but failures here are
                  // swallowed without logging.
                  if (int.Parse(entryValue) == value)
                  {
                    return item;
                  }
                }
                catch (Exception)
                {
                  // if value is in illegal format we try it with next item
                }
              }
            }
          }
          else
          {
            // Non-numeric types match the last read value by exact, case-sensitive string
            // equality.
            return odColorRangeDataEntry.ListItems.FirstOrDefault(x => x.EntryValue.Equals(odColorRangeDataEntry.LastReadValueAsString));
          }
        }
      }

      return null;
    }
    #endregion Public Methods
  }
}
