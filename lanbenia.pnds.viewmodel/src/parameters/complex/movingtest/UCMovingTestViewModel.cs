using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.core;
using lanbenia.pnds.model;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.od;
using lanbenia.pnds.service.help;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.project.comm;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.application.visibility;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;
using lanbenia.services.nanolib;
using lanbenia.services.nanolib.service.iface;
using lanbenia.techbase.threading;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;
using lanbenia.wpfbase.utils;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.service;

namespace lanbenia.pnds.viewmodel.parameters.complex.movingtest
{
  /// <summary>
  /// ViewModel for MovingTest
  /// </summary>
  public class UCMovingTestViewModel : UCBaseViewModel
  {
    /// <summary>
    /// Makes the radio-button group names unique to this instance, so mode and loop buttons on two
    /// open copies of the screen do not share one WPF group.
    /// </summary>
    private readonly string randomPartName;
    private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
    private bool onceLoop = true;
    private bool absolutePosition = true;
    private bool positioningModeVisible = true;
    private string _setPositionStr = "0";
    private bool _isValidPositionValue = true;
    private readonly MovingTestEditabilityContext movingTestEditabilityContext;

    private readonly CommObjectEntryCollection _commEntriesMotionTestUC;

    private bool _isModeSelectedOnce = false;

    private MovingTestLoopType loopType;
    private MovingTestType testType;

    /// <summary>
    /// Initializes a new instance of the <see cref="UCMovingTestViewModel"/> class.
    /// </summary>
    /// <param name="moduleEntry">The moving test module entry.</param>
    /// <param name="parentViewModel">The parent tree view model.</param>
    public UCMovingTestViewModel(MovingTestModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) : base(moduleEntry, parentViewModel)
    {
      // Copies the stored cycle count into the field directly; going through NumOfCycles would
      // mark the project as changed.
      numOfCycles = (uint)MovingModuleEntry.NumOfCycles;
      DataEntries = new ObservableCollection<MovingTestDataEntryBase>(MovingModuleEntry.DataEntries.OfType<MovingTestDataEntryBase>());
      PositioningDataEntries = new ObservableCollection<MovingTestPositioningModeDataEntry>(MovingModuleEntry.PositioningModeDataEntries);
      VelocityDataEntries = new ObservableCollection<MovingTestVelocityModeDataEntry>(MovingModuleEntry.VelocityModeDataEntries);
      TorqueDataEntries = new ObservableCollection<MovingTestTorqueModeDataEntry>(MovingModuleEntry.TorqueModeDataEntries);

      // The collection key includes the module ID, so each motion test module gets its own polled
      // collection. Detach removes it by the same key.
      _commEntriesMotionTestUC = GlobalCurrentValueCommObjectEntryCollection.Instance.
        GetCollectionFromId("MotionTestUC-" + ModuleEntry.ID);

      // Whatever the payload, a "CloseEverything" notification joins the test thread before the
      // application closes.
      WeakReferenceMessenger.Default.Register<NotificationMessage<bool>>(this, (recipient, message) =>
      {
        if (message.Notification == "CloseEverything")
        {
          StopThreadAndWait();
        }
      });

      MovingModuleEntry.OnEmergencyStopActivated += OnStopMovingTest;
      _commEntriesMotionTestUC.OnOperationCompleted += OnValueUpdated;

      pndSystem = MovingModuleEntry.GetPnDSystem();
      if (pndSystem.SystemDevice != null)
      {
        // Read order matters: OnValueUpdated takes position from entry 0 and velocity from entry
        // 1, so these two lines must stay in this order.
        _commEntriesMotionTestUC.AddSimpleReadCommand(pndSystem.SystemDevice.DeviceDictionary.GetObject(OdAddress.PositionActualValue_x6064_x00.Index, OdAddress.PositionActualValue_x6064_x00.SubIndex));
        _commEntriesMotionTestUC.AddSimpleReadCommand(pndSystem.SystemDevice.DeviceDictionary.GetObject(OdAddress.VelocityActualValue_x606C_x00.Index, OdAddress.VelocityActualValue_x606C_x00.SubIndex));
        pndSystem.SystemDevice.PropertyChanged += OnCommServicePropertyChanged;
      }

      randomPartName = AppConfig.Global4DigitRandom.ToString(CultureInfo.InvariantCulture);

      movingTestEditabilityContext = new MovingTestEditabilityContext(MovingModuleEntry, UIControlService);
      movingTestEditabilityContext.SetEditabilityStrategy(new StandardMovingTestEditabilityStrategy());

      // Loop and mode are restored before SelectedMode and SelectedLoopMode are set. While these
      // calls run, suspendProjectChangeIndicator is true, so restoring saved state does not mark
      // the project as changed.
      DetermineLoopType();
      DetermineModeType();
      SetMovingTestType();
      SetEdivabilityAndVisibility();
      OnSystemDeviceIsConnectedChanged();

      // These setters run the mode and loop handlers a second time, again with suppression, so
      // opening the view does not mark the project as changed. A stored Defined loop also resets
      // CycleNo. The restored mode counts as the first selection, so every later one marks the
      // project as changed.
      suspendProjectChangeIndicator = true;
      SelectedMode = MovingModuleEntry.ModeType;
      SelectedLoopMode = MovingModuleEntry.LoopType;
      suspendProjectChangeIndicator = false;
      _isModeSelectedOnce = true;

      // Unsubscribing first makes sure the handler is registered only once for this instance.
      ProjectService.ConnectionStateChanged -= ProjectService_ConnectionStateChanged;
      ProjectService.ConnectionStateChanged += ProjectService_ConnectionStateChanged;
      ProjectService.SystemChanged -= ProjectService_SystemChanged;
      ProjectService.SystemChanged += ProjectService_SystemChanged;
    }

    private void ProjectService_SystemChanged(PnDSystem system)
    {
      EnableDisableUserInput();
    }

    /// <summary>
    /// Handles Project Connection Status Changed event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ProjectService_ConnectionStateChanged(object sender, SystemConnectionChangedEventArgs e)
    {
      EnableDisableUserInput();
    }

    /// <summary>
    /// Enables or disables user input based on the connection status and profinet controller state.
    /// </summary>
    private void EnableDisableUserInput()
    {
      OnPropertyChanged(nameof(IsMovingTestAvailable));
      OnSystemDeviceIsConnectedChanged();
    }

    /// <summary>
    /// Gets a boolean indicating whether the moving test is available based on the connection status and profinet controller state.
    /// </summary>
    public bool IsMovingTestAvailable
    {
      get
      {
        // Without a connected system the test counts as available. Once connected, it is blocked
        // while the Profinet controller is enabled.
        if (ProjectService == null || !ProjectService.IsCurrentSystemConnected)
        {
          return true;
        }

        return !ProjectService.CurrentSystem.SystemDevice.IsProfinetControllerEnabled;
      }
    }

    private bool isDataGridRunButtonsEnabled;
    private bool _isTestRunning;
    private bool _isConnected;
    private bool _breakMovingTestCycle;

    /// <summary>
    /// The collection of available movement modes.
    /// </summary>
    private ObservableCollection<KeyValuePair<MovingTestType, string>> _availableModes { get; set; } = new()
    {
      new KeyValuePair<MovingTestType, string>(MovingTestType.PositionAbsolute, lanbenia.pnds.viewmodel.Properties.Resources.ucMovingTest_ModePosAbs),
      new KeyValuePair<MovingTestType, string>(MovingTestType.PositionRelative, lanbenia.pnds.viewmodel.Properties.Resources.ucMovingTest_ModePosRel),
      new KeyValuePair<MovingTestType, string>(MovingTestType.Velocity, lanbenia.pnds.viewmodel.Properties.Resources.ucMovingTest_ModeVelocity),
      new KeyValuePair<MovingTestType, string>(MovingTestType.Torque, lanbenia.pnds.viewmodel.Properties.Resources.ucMovingTest_ModeTorque)
    };

    /// <summary>
    /// Gets the collection of available movement modes, filtered based on editability conditions.
    /// </summary>
    public ObservableCollection<KeyValuePair<MovingTestType, string>> AvailableModes
    {
      get
      {
        // Builds a new collection on every read, so the list reflects the editability rules at the
        // moment the binding asks.
        ObservableCollection<KeyValuePair<MovingTestType, string>> filteredCollection = new();

        foreach (KeyValuePair<MovingTestType, string> item in _availableModes)
        {
          switch (item.Key)
          {
            case MovingTestType.PositionAbsolute:
              if (movingTestEditabilityContext.CheckPositionAbsoluteRadioButtonEditability())
              {
                filteredCollection.Add(item);
              }
              break;

            case MovingTestType.PositionRelative:
              if (movingTestEditabilityContext.CheckPositionRelativeRadioButtonEditability())
              {
                filteredCollection.Add(item);
              }
              break;

            case MovingTestType.Torque:
              if (movingTestEditabilityContext.CheckTorqRadioButtonEditability())
              {
                filteredCollection.Add(item);
              }
              break;

            case MovingTestType.Velocity:
              if (movingTestEditabilityContext.CheckVelocityRadioButtonEditability())
              {
                filteredCollection.Add(item);
              }
              break;
          }
        }
        return filteredCollection;
      }
    }

    private MovingTestType _selectedMode { get; set; }

    /// <summary>
    /// Gets or sets the selected movement mode, ensuring that switching between them respects editability and visibility rules.
    /// </summary>
    public MovingTestType SelectedMode
    {
      get
      {
        return _selectedMode;
      }
      set
      {
        // Each assignment, including the one made from the constructor, runs the mode handler,
        // which renumbers the active grid and may set ProjectService.HasChanged.
        _selectedMode = value;

        switch (_selectedMode)
        {
          case MovingTestType.PositionAbsolute:
            OnAbsolutePositioning();
            break;
          case MovingTestType.PositionRelative:
            OnRelativePositioning();
            break;
          case MovingTestType.Torque:
            OnTorqMovingTest();
            break;
          case MovingTestType.Velocity:
            OnVelocityMovingTest();
            break;
        }

        OnPropertyChanged(nameof(SelectedMode));
        OnPropertyChanged(nameof(IsModePositioning));
      }
    }

    /// <summary>
    /// Gets a boolean indicating whether the selected mode is PositionAbsolute.
    /// </summary>
    public bool IsModePositioning
    {
      get
      {
        if (_selectedMode == MovingTestType.PositionAbsolute) { return true; }
        return false;
      }
    }

    private ObservableCollection<KeyValuePair<MovingTestLoopType, string>> _availableLoopModes { get; set; } = new()
    {
      new KeyValuePair<MovingTestLoopType, string>(MovingTestLoopType.Once, lanbenia.pnds.viewmodel.Properties.Resources.ucMovingTest_LoopOnce),
      new KeyValuePair<MovingTestLoopType, string>(MovingTestLoopType.Endless, lanbenia.pnds.viewmodel.Properties.Resources.ucMovingTest_LoopEndless),
      new KeyValuePair<MovingTestLoopType, string>(MovingTestLoopType.Defined, lanbenia.pnds.viewmodel.Properties.Resources.ucMovingTest_LoopCycles)
    };


    /// <summary>
    /// Gets the collection of available loop types.
    /// </summary>
    public ObservableCollection<KeyValuePair<MovingTestLoopType, string>> AvailableLoopModes
    {
      get
      {
        return _availableLoopModes;
      }
    }

    private MovingTestLoopType _selectedLoopMode { get; set; }

    /// <summary>
    /// Gets or sets the selected loop mode, ensuring that switching between them respects condition logic.
    /// </summary>
    public MovingTestLoopType SelectedLoopMode
    {
      get
      {
        return _selectedLoopMode;
      }

      set
      {
        _selectedLoopMode = value;

        switch (_selectedLoopMode)
        {
          case MovingTestLoopType.Once:
            OnCycleOnce();
            break;

          case MovingTestLoopType.Endless:
            OnCycleEndless();
            break;

          case MovingTestLoopType.Defined:
            // Choosing a defined number of cycles resets the shown cycle counter to 0.
            CycleNo = 0;
            OnCycleDefinedNumber();
            break;
        }

        OnPropertyChanged(nameof(SelectedLoopMode));
        OnPropertyChanged(nameof(IsNumberOfCyclesSelected));
      }
    }

    /// <summary>
    /// Gets a boolean indicating whether the selected loop mode is for number of cycles.
    /// </summary>
    public bool IsNumberOfCyclesSelected
    {
      get
      {
        return SelectedLoopMode == MovingTestLoopType.Defined;
      }
    }
    /// <summary>
    /// Detaches this object from the underlying project. 
    /// </summary>
    public override void Detach()
    {
      StopThreadAndWait();

      if (MovingModuleEntry != null)
      {
        MovingModuleEntry.OnEmergencyStopActivated -= OnStopMovingTest;
      }

      if (_commEntriesMotionTestUC != null)
      {
        _commEntriesMotionTestUC.OnOperationCompleted -= OnValueUpdated;
      }
      if (ProjectService != null)
      {
        ProjectService.SystemChanged -= ProjectService_SystemChanged;
        ProjectService.ConnectionStateChanged -= ProjectService_ConnectionStateChanged;
      }

      if (pndSystem is { SystemDevice: not null })
      {
        pndSystem.SystemDevice.PropertyChanged -= OnCommServicePropertyChanged;
        StopCommEntryPolling();
      }

      GlobalCurrentValueCommObjectEntryCollection.Instance.
        RemoveCollectionById("MotionTestUC-" + ModuleEntry.ID);

      base.Detach();
    }

    private bool hasError;

    /// <summary>
    /// Indicates if an error occurred.
    /// </summary>
    public bool HasError
    {
      get { return hasError; }
      set
      {
        hasError = value;
        OnPropertyChanged(nameof(HasError));
      }
    }

    private readonly PnDSystem pndSystem;

    private bool _isPositionTextBoxEnabled;

    /// <summary>
    /// Gets or sets a boolean indicating whether the position text box is enabled.
    /// </summary>
    public bool IsPositionTextBoxEnabled
    {
      get { return _isPositionTextBoxEnabled; }
      set
      {
        _isPositionTextBoxEnabled = value;
        OnPropertyChanged(nameof(IsPositionTextBoxEnabled));
        OnPropertyChanged(nameof(PositionLabel));
        OnPropertyChanged(nameof(PositionButtonIcon));
        OnPropertyChanged(nameof(PositionValue));
      }
    }

    /// <summary>
    /// Gets the label for the position.
    /// </summary>
    public string PositionLabel
    {
      get
      {
        return lanbenia.pnds.viewmodel.Properties.Resources.ucMovingTest_SetPosition;
      }
    }

    /// <summary>
    /// Gets the icon for the position button.
    /// </summary>
    public string PositionButtonIcon
    {
      get
      {
        if (!IsPositionTextBoxEnabled)
        {
          return "Pencil";
        }
        else
        {
          return "Check";
        }
      }
    }

    /// <summary>
    /// Gets the position button.
    /// </summary>
    public ICommand PositionButtonCommand
    {
      get
      {
        // Returns a new command on every read. It either commits the typed home position or
        // unlocks the text box.
        return new RelayCommand(OnPositionButton);
      }
    }
    private void OnPositionButton()
    {
      // In commit mode an invalid entry does nothing and the box stays open. A valid entry stops
      // any running test before the device is written.
      if (IsPositionTextBoxEnabled)
      {
        if (!IsValidPositionValue)
        {
          return;
        }

        // The test thread is joined here, not only in the background stop, so the writes below
        // never run while it still drives the motor.
        StopThreadAndWait();
        OnStopMovingTest();
        OnSetPosition();

        IsPositionTextBoxEnabled = false;
        // Resets the text to "0" after committing. Through SetPositionStr this also sets
        // SetPosition to 0 and marks the project as changed.
        SetPositionStr = 0.ToString();

        return;
      }

      // Unlocking only happens when the editability strategy allows the set-position text box.
      IsPositionTextBoxEnabled = movingTestEditabilityContext.CheckSetPositionTextBoxEditability();
    }

    /// <summary>
    /// Gets the tooltip for the edit current position button.
    /// </summary>
    public string EditCurrentPositionTooltip
    {
      get
      {
        if (!IsConnected)
        {
          return lanbenia.pnds.core.Properties.Resources.common_No_device_connected;
        }
        if (!IsPositionTextBoxEnabled)
        {
          return lanbenia.pnds.viewmodel.Properties.Resources.UCMotionTest_EditPositionTooltip;
        }
        else
        {
          return lanbenia.pnds.viewmodel.Properties.Resources.UCMotionTest_SetPositionTooltip;
        }
      }
    }

    /// <summary>
    /// Gets the tooltip for the start button.
    /// </summary>
    public string StartButtonTooltip
    {
      get
      {
        if (!IsConnected)
        {
          return lanbenia.pnds.core.Properties.Resources.common_No_device_connected;
        }
        else
        {
          return lanbenia.pnds.viewmodel.Properties.Resources.UCMotionTest_StartButtonTooltip;
        }
      }
    }

    /// <summary>
    /// Gets the tooltip for the stop button.
    /// </summary>
    public string StopButtonTooltip
    {
      get
      {
        if (!IsStopButtonEnabled)
        {
          return lanbenia.pnds.viewmodel.Properties.Resources.UCMotionTest_StopButtonDisabledTooltip;
        }
        else
        {
          return lanbenia.pnds.viewmodel.Properties.Resources.UCMotionTest_StopButtonTooltip;
        }
      }
    }

    /// <summary>
    /// Gets the tooltip for the run button.
    /// </summary>
    public string RunButtonTooltip
    {
      get
      {
        if (!IsConnected)
        {
          return lanbenia.pnds.core.Properties.Resources.common_No_device_connected;
        }
        else
        {
          return lanbenia.pnds.core.Properties.Resources.common_Run;
        }
      }
    }

    /// <summary>
    /// Gets the tooltip for the add row button.
    /// </summary>
    public string AddRowButtonTooltip
    {
      get
      {
        if (!IsContextMenuEditable)
        {
          return lanbenia.pnds.viewmodel.Properties.Resources.UCMotionTest_MotionTestInProgress;
        }
        else
        {
          return lanbenia.pnds.viewmodel.Properties.Resources.contextMenu_DataGrid_AddMotionTest;
        }
      }
    }

    /// <summary>
    /// Gets the tooltip for the delete row button.
    /// </summary>
    public string DeleteRowButtonTooltip
    {
      get
      {
        if (!IsDeleteRowAllowed)
        {
          return lanbenia.pnds.viewmodel.Properties.Resources.UCMotionTest_MotionTestInProgress;
        }
        else
        {
          return lanbenia.pnds.viewmodel.Properties.Resources.contextMenu_DataGrid_DeleteMotionTest;
        }
      }
    }


    /// <summary>
    /// Gets the command to add a new movement data entry of the same type as the existing ones related to the selected mode.
    /// </summary>
    public ICommand AddMovingTestEntries
    {
      get
      {
        return new RelayCommand(OnAddDataEntries);
      }
    }

    /// <summary>
    /// Gets the command to delete the selected movement data entry that corresponds to the selected mode (Positioning, velocity, or torque).
    /// </summary>
    public ICommand DeleteMovingTestEntry
    {
      get
      {
        return new RelayCommand(OnDeleteDataEntry);
      }
    }

    /// <summary>
    /// Gets the command to execute a motion step.
    /// </summary>
    public ICommand ExecuteMovingStep
    {
      get
      {
        return new RelayCommand<string>(OnExecuteMovingStep);
      }
    }


    /// <summary>
    /// Gets the command to start the motion test.
    /// </summary>
    public ICommand StartMovingTest
    {
      get
      {
        return new RelayCommand(OnStartMovingTest);
      }
    }

    /// <summary>
    /// Gets the command to stop the motion test.
    /// </summary>
    public ICommand StopMovingTest
    {
      get
      {
        return new RelayCommand(OnStopMovingTest);
      }
    }

    /// <summary>
    /// Gets the command to go to the position that was typed in the IsPositionTextBox and doesn't affect the rest of the project.
    /// </summary>
    public ICommand GoToPosition
    {
      get
      {
        return new RelayCommand(OnSetPosition);
      }
    }

    /// <summary>
    /// Gets the command to set the cycle loop to only once.
    /// </summary>
    public ICommand CycleOnce
    {
      get
      {
        return new RelayCommand(OnCycleOnce);
      }
    }

    /// <summary>
    /// Gets the command to set the cycle loop to endless.
    /// </summary>
    public ICommand CycleEndless
    {
      get { return new RelayCommand(OnCycleEndless); }
    }

    /// <summary>
    /// Gets the command to set the cycle loop to the defined number of cycles.
    /// </summary>
    public ICommand CycleDefinedNumber
    {
      get
      {
        return new RelayCommand(OnCycleDefinedNumber);
      }
    }

    /// <summary>
    /// Gets the command to set the mode to absolute positioning.
    /// </summary>
    public ICommand AbsolutePositioning
    {
      get
      {
        return new RelayCommand(OnAbsolutePositioning);
      }
    }

    /// <summary>
    /// Gets the command to set the mode to relative positioning.
    /// </summary>
    public ICommand RelativePositioning
    {
      get
      {
        return new RelayCommand(OnRelativePositioning);
      }
    }

    /// <summary>
    /// Gets the command to set the mode to velocity mode for the movement test.
    /// </summary>
    public ICommand VelocityMovingTest
    {
      get
      {
        return new RelayCommand(OnVelocityMovingTest);
      }
    }

    /// <summary>
    /// Gets the command to set the mode to torque mode for the movement test.
    /// </summary>
    public ICommand TorqMovingTest
    {
      get
      {
        return new RelayCommand(OnTorqMovingTest);
      }
    }

    /// <summary>
    /// Gets the command to add a new data entry based on the current active collection.
    /// </summary>
    public ICommand PositioningKeyPressed
    {
      get
      {
        return new RelayCommand(OnPositioningKeyPressed);
      }
    }

    /// <summary>
    /// Gets or sets whether the movement setting for the positioning mode is visible.
    /// </summary>
    public bool PositioningModeVisible
    {
      get
      {
        return positioningModeVisible;
      }
      set
      {
        positioningModeVisible = value;
        OnPropertyChanged(nameof(PositioningModeVisible));
      }
    }

    private bool velocityModeVisible;

    /// <summary>
    /// Gets or sets whether the movement setting for the velocity mode is visible.
    /// </summary>
    public bool VelocityModeVisible
    {
      get
      {
        return velocityModeVisible;
      }
      set
      {
        velocityModeVisible = value;
        OnPropertyChanged(nameof(VelocityModeVisible));
      }
    }

    private bool torqModeVisible;

    /// <summary>
    /// Gets or sets whether the movement setting for the torque mode is visible.
    /// </summary>
    public bool TorqModeVisible
    {
      get
      {
        return torqModeVisible;
      }
      set
      {
        torqModeVisible = value;
        OnPropertyChanged(nameof(TorqModeVisible));
      }
    }

    /// <summary>
    /// Gets the radio button group name for loop settings, random part added.
    /// </summary>
    public string LoopGroupName
    {
      get { return lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_LoopGroupName_Loop_ + randomPartName; }
    }

    /// <summary>
    /// Gets the radio button group name for motion modes, random part added. 
    /// </summary>
    public string ModeGroupName
    {
      get { return lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_ModeGroupName_Mode_ + randomPartName; }
    }

    /// <summary>
    /// Gets or sets if the system is connected
    /// </summary>
    public bool IsConnected
    {
      get
      {
        return _isConnected;
      }
      private set
      {
        _isConnected = value;
        OnPropertyChanged(nameof(IsConnected));
        OnPropertyChanged(nameof(IsStartButtonEnabled));
        OnPropertyChanged(nameof(IsStopButtonEnabled));
      }
    }

    /// <summary>
    /// Gets or sets whether the buttons on each row of the data grids are enabled for editing.
    /// </summary>
    public bool IsDataGridRunButtonsEnabled
    {
      get
      {
        return isDataGridRunButtonsEnabled;
      }
      set
      {
        isDataGridRunButtonsEnabled = value;
        OnPropertyChanged(nameof(IsDataGridRunButtonsEnabled));
        OnPropertyChanged(nameof(IsStopButtonEnabled));
      }
    }

    private bool isRadioButtonsEnabled;

    /// <summary>
    /// Gets or sets whether the radio buttons responsible for setting the loops and number of cycles are enabled for editing.
    /// </summary>
    public bool IsRadioButtonsEnabled
    {
      get
      {
        return isRadioButtonsEnabled;
      }
      set
      {
        isRadioButtonsEnabled = value;
        OnPropertyChanged(nameof(IsRadioButtonsEnabled));
      }
    }

    private bool isPositioningEnabled;

    /// <summary>
    /// Gets or sets whether the positioning mode is enabled for editing.
    /// </summary>
    public bool IsPositioningEnabled
    {
      get
      {
        return isPositioningEnabled;
      }
      set
      {
        isPositioningEnabled = value;
        OnPropertyChanged(nameof(IsPositioningEnabled));
      }
    }


    private bool isVelocityEnabled;

    /// <summary>
    /// Gets or sets whether the velocity mode is enabled for editing.
    /// </summary>
    public bool IsVelocityEnabled
    {
      get
      {
        return isVelocityEnabled;
      }
      set
      {
        isVelocityEnabled = value;
        OnPropertyChanged(nameof(IsVelocityEnabled));
      }
    }

    private bool isTorqEnabled;

    /// <summary>
    /// Gets or sets whether the torque mode is enabled for editing.
    /// </summary>
    public bool IsTorqEnabled
    {
      get
      {
        return isTorqEnabled;
      }
      set
      {
        isTorqEnabled = value;
        OnPropertyChanged(nameof(IsTorqEnabled));
      }
    }

    private bool _startingStopping;
    public bool StartingStopping
    {
      get
      {
        return _startingStopping;
      }
      set
      {
        _startingStopping = value;
        // StartingStopping is set from Task.Run threads, so change notifications are marshalled to
        // the UI thread.
        WpfApplicationInvoker.Invoke(() =>
        {
          OnPropertyChanged(nameof(StartingStopping));
          OnPropertyChanged(nameof(IsStartButtonEnabled));
          OnPropertyChanged(nameof(IsStopButtonEnabled));
        });
      }
    }

    /// <summary>
    /// Shows if start motion test button is enabled
    /// </summary>
    public bool IsStartButtonEnabled
    {
      get
      {
        // Start also stays disabled while a NanoJ program is running on the module, and while a
        // start or stop is still in progress.
        return IsConnected && !IsTestRunning && !StartingStopping && !StandardMovingTestEditabilityStrategy.IsModuleEntryNanoJProgramRunning(ModuleEntry);
      }
    }

    /// <summary>
    /// Shows if stop motion test button is enabled
    /// </summary>
    public bool IsStopButtonEnabled
    {
      get
      {
        return IsConnected && IsTestRunning && !StartingStopping;
      }
    }


    private bool isSetPositionTextBoxEnabled;

    /// <summary>
    /// Gets or sets whether the set position text box is enabled.
    /// </summary>
    public bool IsSetPositionTextBoxEnabled
    {
      get
      {
        return isSetPositionTextBoxEnabled;
      }
      set
      {
        isSetPositionTextBoxEnabled = value;
        OnPropertyChanged(nameof(IsSetPositionTextBoxEnabled));
      }
    }

    private bool isDataGridEnabled;

    /// <summary>
    /// Gets or sets whether the data grids are enabled for checking select the rows executed within the movement.
    /// </summary>
    public bool IsDataGridEnabled
    {
      get
      {
        return isDataGridEnabled;
      }
      set
      {
        isDataGridEnabled = value;
        OnPropertyChanged(nameof(IsDataGridEnabled));
      }
    }

    private bool isEditingEnabled;

    /// <summary>
    /// Gets or sets whether the user can edit the data within the rows.
    /// </summary>
    public bool IsEditingEnabled
    {
      get
      {
        return isEditingEnabled;
      }
      set
      {
        isEditingEnabled = value;
        OnPropertyChanged(nameof(IsEditingEnabled));
      }
    }

    private bool isNumOfCyclesEnabled;

    /// <summary>
    /// Gets or sets whether the number of cycles setting is enabled for editing.
    /// </summary>
    public bool IsNumOfCyclesEnabled
    {
      get
      {
        return isNumOfCyclesEnabled;
      }
      set
      {
        isNumOfCyclesEnabled = value;
        OnPropertyChanged(nameof(IsNumOfCyclesEnabled));
        OnPropertyChanged(nameof(IsStartButtonEnabled));
      }
    }

    private bool isContextMenuEditable;

    /// <summary>
    /// Gets or sets whether to the user can add new rows to the data grid.
    /// </summary>
    public bool IsContextMenuEditable
    {
      get
      {
        return isContextMenuEditable;
      }
      set
      {
        isContextMenuEditable = value;
        OnPropertyChanged(nameof(IsContextMenuEditable));
      }
    }

    private bool isDeleteRowAllowed;


    /// <summary>
    /// Gets or sets whether the user can delete a row from the data grid.
    /// </summary>
    public bool IsDeleteRowAllowed
    {
      get
      {
        return isDeleteRowAllowed;
      }
      set
      {
        isDeleteRowAllowed = value;
        OnPropertyChanged(nameof(IsDeleteRowAllowed));
      }
    }

    private bool isEnabledNumOfCycles;

    /// <summary>
    /// Gets or sets whether the number of cycles can be modified based on the selected loop mode.
    /// </summary>
    public bool IsEnabledNumOfCycles
    {
      get
      {
        return isEnabledNumOfCycles;
      }
      set
      {
        isEnabledNumOfCycles = value;
        OnPropertyChanged(nameof(IsEnabledNumOfCycles));
      }
    }

    public bool IsTestRunning
    {
      get
      {
        return _isTestRunning;
      }
      set
      {
        _isTestRunning = value;
        OnPropertyChanged(nameof(IsTestRunning));
        OnPropertyChanged(nameof(PositionValue));
        OnPropertyChanged(nameof(IsStartButtonEnabled));
        OnPropertyChanged(nameof(IsStopButtonEnabled));
      }
    }

    /// <summary>
    /// Gets or sets if the checkbox is checked for the loop that triggers the test once.
    /// </summary>
    public bool OnceLoop
    {
      get
      {
        return onceLoop;
      }
      set
      {
        onceLoop = value;
        OnPropertyChanged(nameof(OnceLoop));

      }
    }

    private bool endlessLoops;

    /// <summary>
    /// Gets or sets if the checkbox is checked for the loop that triggers the test endlessly.
    /// </summary>
    public bool EndlessLoops
    {
      get
      {
        return endlessLoops;
      }
      set
      {
        endlessLoops = value;
        OnPropertyChanged(nameof(EndlessLoops));

      }
    }

    private bool numberLoops;

    /// <summary>
    /// Gets or sets if the checkbox is checked for the loop that triggers the test until a specified number of cycles is reached.
    /// </summary>
    public bool NumberLoops
    {
      get
      {
        return numberLoops;
      }
      set
      {
        numberLoops = value;
        OnPropertyChanged(nameof(NumberLoops));

      }
    }

    /// <summary>
    /// Gets or sets if the checkbox is checked for the mode that executes the steps with an absolute position.
    /// </summary>
    public bool AbsolutePosition
    {
      get
      {
        return absolutePosition;
      }
      set
      {
        absolutePosition = value;
        OnPropertyChanged(nameof(AbsolutePosition));
      }
    }

    private bool relativePosition;


    /// <summary>
    /// Gets or sets if the checkbox is checked for the mode that executes the steps with a positionADDED to the current position.
    /// </summary>
    public bool RelativePosition
    {
      get
      {
        return relativePosition;
      }
      set
      {
        relativePosition = value;
        OnPropertyChanged(nameof(RelativePosition));
      }
    }

    private bool velocityMode;

    /// <summary>
    /// Gets or sets if the checkbox is checked for the mode that executes the steps in a velocity mode.
    /// </summary>
    public bool VelocityMode
    {
      get
      {
        return velocityMode;
      }
      set
      {
        velocityMode = value;
        OnPropertyChanged(nameof(VelocityMode));
      }
    }

    private bool torqMode;


    /// <summary>
    /// Gets or sets if the checkbox is checked for the mode that executes the steps in torque mode.
    /// </summary>
    public bool TorqMode
    {
      get
      {
        return torqMode;
      }
      set
      {
        torqMode = value;
        OnPropertyChanged(nameof(TorqMode));
      }
    }

    private uint numOfCycles;

    /// <summary>
    /// Gets or sets the number of cycles for the loop defined cycles.
    /// </summary>
    public uint NumOfCycles
    {
      get
      {
        return numOfCycles;
      }
      set
      {
        // Values above 999 are ignored without notice: the field, the module entry and the project
        // change flag all stay unchanged.
        if (value <= 999)
        {
          numOfCycles = value;

          ProjectService.HasChanged = true;

          // The cast to int is lossless because the value is at most 999.
          MovingModuleEntry.NumOfCycles = (int)numOfCycles;
          OnPropertyChanged(nameof(NumOfCycles));
        }

      }
    }

    private uint stepNo;

    /// <summary>
    /// Gets or sets the current step number for the executed steps.
    /// </summary>
    public uint StepNo
    {
      get
      {
        return stepNo;
      }
      set
      {
        stepNo = value;
        OnPropertyChanged(nameof(StepNo));
      }
    }

    /// <summary>
    /// Gets the number of the cycles as formatted as string for the Current cycle /.
    /// </summary>
    public string CycleNoString
    {
      get
      {
        return $"{CycleNo} / ";
      }
    }

    private uint cycleNo;

    /// <summary>
    /// Gets or sets the current cycle number.
    /// </summary>
    public uint CycleNo
    {
      get
      {
        return cycleNo;
      }
      set
      {
        cycleNo = value;
        OnPropertyChanged(nameof(CycleNo));
        OnPropertyChanged(nameof(CycleNoString));
      }
    }

    private int _currentPosition;

    /// <summary>
    /// Gets or sets the current position of the device.
    /// </summary>
    public int CurrentPosition
    {
      get
      {
        return _currentPosition;
      }
      set
      {
        _currentPosition = value;
        OnPropertyChanged(nameof(CurrentPosition));
        OnPropertyChanged(nameof(PositionValue));
      }
    }

    private int targetPosition;

    /// <summary>
    /// Gets or sets the target position of the device computed based on the previous position and the target set in the schema.
    /// </summary>
    public int TargetPosition
    {
      get
      {
        return targetPosition;
      }
      set
      {
        targetPosition = value;
        OnPropertyChanged(nameof(TargetPosition));
      }
    }

    private volatile bool targetPositionReached;

    private bool suspendProjectChangeIndicator;

    private int targetVelocity;

    /// <summary>
    /// Gets or sets the current velocity of the device.
    /// </summary>
    public int TargetVelocity
    {
      get
      {
        return targetVelocity;
      }
      set
      {
        targetVelocity = value;
        OnPropertyChanged(nameof(TargetVelocity));
      }
    }

    private int _currentVelocity;

    private int _setPosition;

    /// <summary>
    /// Gets or sets the set position after a go to position action.
    /// </summary>
    public int SetPosition
    {
      get
      {
        return _setPosition;
      }
      set
      {
        _setPosition = value;

        // Every assignment marks the project as changed, including resets to 0 and restores after
        // a failed home write.
        ProjectService.HasChanged = true;

        OnPropertyChanged(nameof(SetPosition));
        OnPropertyChanged(nameof(PositionValue));
      }
    }

    public string SetPositionStr
    {
      get
      {
        return _setPositionStr;
      }
      set
      {
        _setPositionStr = value;
        try
        {
          // int.Parse uses the current culture and throws on empty, non-numeric or out-of-range
          // text. In that case SetPosition keeps its previous value and only the validity flag
          // drops.
          SetPosition = int.Parse(SetPositionStr);
          IsValidPositionValue = true;
        }
        catch (Exception)
        {
          IsValidPositionValue = false;
        }

        OnPropertyChanged(nameof(SetPositionStr));
      }
    }

    /// <summary>
    /// Gets or sets whether the position value is valid.
    /// </summary>
    public bool IsValidPositionValue
    {
      get
      {
        return _isValidPositionValue;
      }
      set
      {
        _isValidPositionValue = value;
        OnPropertyChanged(nameof(IsValidPositionValue));
      }
    }

    /// <summary>
    /// Gets or sets the position value based on the running state.
    /// </summary>
    public string PositionValue
    {
      get
      {
        // Always returns the typed text, whatever the running state.
        return SetPositionStr;
      }
      set
      {
        SetPositionStr = value;
        OnPropertyChanged(nameof(PositionValue));
      }
    }

    private int activeGridEntriesCount;

    /// <summary>
    /// Gets or sets the count of all the checked entries from all the grids.
    /// </summary>
    public int ActiveGridEntriesCount
    {
      get
      {
        return activeGridEntriesCount;
      }
      set
      {
        activeGridEntriesCount = value;
        OnPropertyChanged(nameof(ActiveGridEntriesCount));
      }
    }


    /// <summary>
    /// The selected positioning mode data entry.
    /// </summary>
    public MovingTestPositioningModeDataEntry SelectedEntryPositioning { get; set; }

    /// <summary>
    /// The selected velocity mode data entry.
    /// </summary>
    public MovingTestVelocityModeDataEntry SelectedEntryVelocity { get; set; }

    /// <summary>
    /// The selected torque mode data entry.
    /// </summary>
    public MovingTestTorqueModeDataEntry SelectedEntryTorque { get; set; }

    /// <summary>
    /// Gets or sets data entry. 
    /// </summary>
    public MovingTestModuleEntry MovingModuleEntry
    {
      get { return ModuleEntry as MovingTestModuleEntry; }
      set
      {
        ModuleEntry = value;
        OnPropertyChanged(nameof(MovingModuleEntry));
      }
    }


    private ObservableCollection<MovingTestDataEntryBase> dataEntries;

    /// <summary>
    /// Gets or sets the collection of data entries for each mode.
    /// </summary>
    public ObservableCollection<MovingTestDataEntryBase> DataEntries
    {
      get { return dataEntries; }
      set
      {
        dataEntries = value;
        OnPropertyChanged(nameof(DataEntries));
      }
    }

    private ObservableCollection<MovingTestPositioningModeDataEntry> positioningDataEntries;

    /// <summary>
    /// Gets or sets the collection of positioning support data entries.
    /// </summary>
    public ObservableCollection<MovingTestPositioningModeDataEntry> PositioningDataEntries
    {
      get { return positioningDataEntries; }
      set
      {
        positioningDataEntries = value;
        OnPropertyChanged(nameof(PositioningDataEntries));
      }
    }

    private ObservableCollection<MovingTestVelocityModeDataEntry> velocityDataEntries;

    /// <summary>
    /// Gets or sets the collection of velocity mode support data entries.
    /// </summary>
    public ObservableCollection<MovingTestVelocityModeDataEntry> VelocityDataEntries
    {
      get { return velocityDataEntries; }
      set
      {
        velocityDataEntries = value;
        OnPropertyChanged(nameof(VelocityDataEntries));
      }
    }

    private ObservableCollection<MovingTestTorqueModeDataEntry> torqueDataEntries;

    /// <summary>
    /// Gets or sets the collection of torque mode support data entries.
    /// </summary>
    public ObservableCollection<MovingTestTorqueModeDataEntry> TorqueDataEntries
    {
      get { return torqueDataEntries; }
      set
      {
        torqueDataEntries = value;
        OnPropertyChanged(nameof(TorqueDataEntries));
      }
    }


    /// <inheritdoc/>
    public override void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e)
    {
      SetEdivabilityAndVisibility();

      OnPropertyChanged(nameof(IsStartButtonEnabled));
      base.SetEnableDisableControlsState(sender, e);
    }

    /// <summary>
    /// Sets the enability and visibility of various controls based on the current state of the system.
    /// </summary>
    private void SetEdivabilityAndVisibility()
    {
      IsRadioButtonsEnabled = movingTestEditabilityContext.CheckOnceRadioButtonEditability();
      IsPositioningEnabled = movingTestEditabilityContext.CheckPositionAbsoluteRadioButtonEditability();
      IsVelocityEnabled = movingTestEditabilityContext.CheckVelocityRadioButtonEditability();
      IsTorqEnabled = movingTestEditabilityContext.CheckTorqRadioButtonEditability();
      IsEnabledNumOfCycles = movingTestEditabilityContext.CheckCyclesTextBoxEditability();
      IsDataGridRunButtonsEnabled = movingTestEditabilityContext.CheckDataGridRunButonsEditability();
      IsEditingEnabled = movingTestEditabilityContext.CheckIfUserCanEdit();
      IsNumOfCyclesEnabled = movingTestEditabilityContext.CheckSetPositionTextBoxEditability();
      IsSetPositionTextBoxEnabled = movingTestEditabilityContext.CheckSetPositionTextBoxEditability();
      IsDataGridEnabled = movingTestEditabilityContext.CheckDataGridEditability();
      IsContextMenuEditable = movingTestEditabilityContext.CheckContextMenuEditability();
      // Deleting needs at least two rows in the active grid, so every mode keeps one row.
      IsDeleteRowAllowed = movingTestEditabilityContext.CheckContextMenuEditability() && ActiveGridEntriesCount > 1;
    }

    /// <summary>
    /// Add default movement entries of the same type as the existing ones in the corresponding collection related to the selected mode.
    /// If the collection is empty, the entry will contain default values.
    /// </summary>
    private void OnAddDataEntries()
    {
      //return if the system state shows that a motion test is running
      if (MovingModuleEntry.GetPnDSystem().State == SystemState.Running)
      {
        // Rows cannot be added while the system state shows a motion step test, because the
        // running thread indexes into these collections.
        _dialogMessageService.ShowInfo(lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_OnAddDataEntries_Cannot_add_row_while_executing_Motion_Test_, "Add item");

        return;
      }

      MovingTestDataEntryBase dataEntry = null;

      // Exactly one mode flag is true after SetMode, so only one grid receives the new row. The
      // defaults below are fixed starting values.
      if (AbsolutePosition || RelativePosition)
      {

        // The name number comes from the count of all modes together. Example: 3 entries in total
        // gives "Move 4" style text, whichever grid the row goes into.
        dataEntry = new MovingTestPositioningModeDataEntry
        {
          Name = string.Format(lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_OnAddDataEntries_Move__0_, DataEntries.Count + 1),
          IsChecked = true,
          Position = 500,
          Velocity = 50,
          Acceleration = 200,
          Deceleration = 200,
          Pause = 1000
        };

        // With no selected row, IndexOf returns -1, so the new row is inserted at index 0.
        var currentPositioningIndex = PositioningDataEntries.IndexOf(SelectedEntryPositioning);
        PositioningDataEntries.Insert(currentPositioningIndex + 1, dataEntry as MovingTestPositioningModeDataEntry);
        // Renumbers only rows whose step number no longer matches its position, which is needed
        // after an insert in the middle.
        SetActiveDataCollection(PositioningDataEntries, true, false);
      }
      else if (VelocityMode)
      {
        dataEntry = new MovingTestVelocityModeDataEntry
        {
          Name = string.Format(lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_OnAddDataEntries_Move__0_, DataEntries.Count + 1),
          IsChecked = true,
          Velocity = 50,
          Acceleration = 200,
          Deceleration = 200,
          Pause = 1000
        };

        VelocityDataEntries.Add(dataEntry as MovingTestVelocityModeDataEntry);
        SetActiveDataCollection(VelocityDataEntries, true, false);
      }
      else if (TorqMode)
      {
        dataEntry = new MovingTestTorqueModeDataEntry
        {
          Name = string.Format(lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_OnAddDataEntries_Move__0_, DataEntries.Count + 1),
          IsChecked = true,
          TargetTorque = 500,
          MaxTorque = 1000,
          TorqueSlope = 200,
          Pause = 1000
        };

        TorqueDataEntries.Add(dataEntry as MovingTestTorqueModeDataEntry);
        SetActiveDataCollection(TorqueDataEntries, true, false);
      }

      ProjectService.HasChanged = true;

      // The entry goes to the module entry and to the combined DataEntries list. If no mode flag
      // were true, dataEntry would still be null here.
      MovingModuleEntry.AddDataEntry(dataEntry, null);
      DataEntries.Add(dataEntry);

      SetEdivabilityAndVisibility();
    }


    /// <summary>
    /// Delete the selected entry in the corresponding collection related to the selected mode.
    /// If the collection contain one entry, the delete button will be disabled and the entry canot be deleted.
    /// </summary>
    private void OnDeleteDataEntry()
    {
      // Delete is refused when the active grid has one row or fewer, matching IsDeleteRowAllowed.
      if (ActiveGridEntriesCount > 1)
      {
        //return if the system state shows that a motion test is running
        if (MovingModuleEntry.GetPnDSystem().State == SystemState.Running)
        {
          _dialogMessageService.ShowInfo(lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_OnDeleteDataEntry_Cannot_delete_row_while_executing_Motion_Test_, "Delete item");

          return;
        }

        if (AbsolutePosition || RelativePosition)
        {
          // The row is removed from the module, the combined list and the mode grid. The remaining
          // rows are renumbered from 1, and the mode list is written back to the module.
          MovingModuleEntry.RemoveDataEntry(SelectedEntryPositioning);
          DataEntries.Remove(SelectedEntryPositioning);
          PositioningDataEntries.Remove(SelectedEntryPositioning);
          SetActiveDataCollection(PositioningDataEntries);
          MovingModuleEntry.PositioningModeDataEntries = PositioningDataEntries.ToList();
        }
        else if (VelocityMode)
        {
          MovingModuleEntry.RemoveDataEntry(SelectedEntryVelocity);
          DataEntries.Remove(SelectedEntryVelocity);
          VelocityDataEntries.Remove(SelectedEntryVelocity);
          SetActiveDataCollection(VelocityDataEntries);
          MovingModuleEntry.VelocityModeDataEntries = VelocityDataEntries.ToList();
        }
        else if (TorqMode)
        {
          MovingModuleEntry.RemoveDataEntry(SelectedEntryTorque);
          DataEntries.Remove(SelectedEntryTorque);
          TorqueDataEntries.Remove(SelectedEntryTorque);
          SetActiveDataCollection(TorqueDataEntries);
          MovingModuleEntry.TorqueModeDataEntries = TorqueDataEntries.ToList();
        }

        SetEdivabilityAndVisibility();
      }
      else
      {
        _dialogMessageService.ShowInfo(lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_OnDeleteDataEntry_Motion_Test_should_contains_at_least_one_row_, "Delete item");
      }
    }

    private Thread movingTestThread = null;

    /// <summary>
    /// Executes a single motion step for the specified movement type.
    /// </summary>
    /// <param name="type">Specifies the movement type; expected values: "Velocity", "Positioning" or "Torque".</param>
    private void OnExecuteMovingStep(string type)
    {
      // Clearing _threadStart keeps a reconnect in OnSystemDeviceIsConnectedChanged from
      // restarting a single step as an endless test.
      _threadStart = null; // ignore button's command all the time
      // Any running test thread is joined before the new one starts, so only one thread drives the
      // motor.
      StopThreadAndWait();
      MovingModuleEntry.GetPnDSystem().SetSystemState(MovingModuleEntry, SystemState.Running);
      IsTestRunning = true;
      _breakMovingTestCycle = false;
      if (type == "Velocity")
      {
        testType = MovingTestType.VelocityProfile;
        movingTestThread = SafeCallThread.Create(VelocityMoveThread);
        movingTestThread.Run();
      }
      else if (type == "Positioning")
      {
        // The single positioning step reads AbsolutePosition at click time to choose between
        // absolute and relative.
        testType = AbsolutePosition ? MovingTestType.OneStepPositionAbsolute : MovingTestType.OneStepPositionRelative;
        movingTestThread = SafeCallThread.Create(PositionMoveThread);
        movingTestThread.Run();
      }
      else if (type == "Torque")
      {
        testType = MovingTestType.TorqueMode;
        movingTestThread = SafeCallThread.Create(TorqueMoveThread);
        movingTestThread.Run();
      }
    }

    /// <summary>
    /// Executes a single step thread operation for a specified data entry using provided actions.
    /// </summary>
    /// <remarks>
    /// This method coordinates motor movement, state setup, and cleanup before, during, and after the step 
    /// execution. It ensures proper exception handling, logging, and state cleanup of the device.
    /// </remarks>
    /// <typeparam name="TEntry">
    /// The type of the data entry containing movement info. Must derive from <c>MovingTestDataEntryBase</c>.
    /// </typeparam>
    /// <param name="selectedEntry">
    /// The specific data entry encapsulating step parameters (e.g., velocity, torque, position); may be null.
    /// </param>
    /// <param name="moveAction">
    /// The operation to execute the movement (velocity/torque/position)—must not be null.
    /// </param>
    /// <param name="shouldStopMotor">
    /// A delegate used to determine if the motor should be stopped after the move—must not be null.
    /// </param>
    private void RunOneStepThread<TEntry>(TEntry selectedEntry, Action<TEntry> moveAction, Func<bool> shouldStopMotor) where TEntry : MovingTestDataEntryBase
    {
      try
      {
        // Quick stop, then wait until operation is no longer enabled, so the step starts from a
        // halted drive.
        MovingModuleEntry.GetPnDSystem().SystemDevice.MotorQuickStop();
        WaitMotorStop();

        if (selectedEntry is not null)
        {
          // Get the StepNumber property if available for mode-specific handling.
          PropertyInfo stepNumberProperty = typeof(TEntry).GetProperty("StepNumber");
          if (stepNumberProperty != null)
          {
            uint stepNumberValue = (uint)stepNumberProperty.GetValue(selectedEntry);
            SignalActiveMotionTestStepOnDevice(stepNumberValue);
          }
          try
          {
            moveAction(selectedEntry);
            if (shouldStopMotor())
            {
              MovingModuleEntry.GetPnDSystem().SystemDevice.MotorStop();
            }
            WaitMotorStop();
          }
          catch (Exception ex)
          {
            Serilog.Log.Error(ex, lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_MovingTest_Motion_Test_error_);
          }
          finally
          {
            // Clears the active-step signal on the device (value 0) even when the move throws.
            SignalActiveMotionTestStepOnDevice();
          }
        }
      }
      catch (Exception ex)
      {
        Serilog.Log.Error(ex, lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_MovingTest_Motion_Test_error_);
      }
      finally
      {
        // In an endless loop, a velocity single step ends without a final MotorStop, so the motor
        // keeps running. Every other case stops it.
        if (loopType == MovingTestLoopType.Endless)
        {
          switch (testType)
          {
            case MovingTestType.Velocity:
            case MovingTestType.VelocityProfile:
              DoOnMoveThreadEnd(false);
              break;
            default:
              DoOnMoveThreadEnd(true);
              break;
          }
        }
        else
        {
          DoOnMoveThreadEnd(true);
        }
      }
    }

    /// <summary>
    /// Executes the velocity move thread for a single step.
    /// </summary>
    private void VelocityMoveThread()
    {
      RunOneStepThread(
      SelectedEntryVelocity,
      entry =>
      {
        MovingModuleEntry.GetPnDSystem().SystemDevice.SetModeProfileVelocity();
        MoveMotorVelocity(entry.Velocity, entry.Pause, entry.Acceleration, entry.Deceleration, true);
      },
      () => MovingModuleEntry.LoopType != MovingTestLoopType.Endless
      );
    }

    /// <summary>
    /// Executes the torque move thread for a single step.
    /// </summary>
    private void TorqueMoveThread()
    {
      RunOneStepThread(
      SelectedEntryTorque,
      entry =>
      {
        MoveMotorTorque(entry.TargetTorque, entry.Pause, entry.MaxTorque, entry.TorqueSlope);
      },
      () => MovingModuleEntry.LoopType != MovingTestLoopType.Endless
      );
    }

    /// <summary>
    /// Executes the position move thread for a single step.
    /// </summary>
    private void PositionMoveThread()
    {
      RunOneStepThread(
      SelectedEntryPositioning,
      entry =>
      {
        if (MovingModuleEntry.GetPnDSystem().SystemDevice.MoveToPosition(entry.Position, entry.Velocity, entry.Acceleration,
            entry.Deceleration, testType == MovingTestType.PositionRelative || testType == MovingTestType.OneStepPositionRelative))
        {
          // Polls every 10 ms until the target is reached, a read fails, the test is aborted, or
          // the drive leaves operation enabled.
          while (UpdateTargetPositionReached() && !targetPositionReached)
          {
            Thread.Sleep(10);
          }
        }
      },
      () => loopType != MovingTestLoopType.Endless
      );
    }

    /// <summary>
    /// Handles the end of the motion thread. Optionally stops the motor, resets the test running flag,
    /// refreshes the mode based on the current movement test type, and updates the system state.
    /// </summary>
    private void DoOnMoveThreadEnd(bool stopMotor)
    {
      // Called from the worker thread. UI-bound properties and the system state are updated on the
      // dispatcher at Send priority.
      Thread endedThread = Thread.CurrentThread;
      Application.Current.Dispatcher.BeginInvoke(new Action
      (() =>
      {
        // A test thread started after this one was joined owns the motor and the state by now.
        if (movingTestThread != null && movingTestThread != endedThread)
        {
          return;
        }
        ISystemDevice connectedDevice = GetConnectedDevice();
        if (stopMotor)
        {
          connectedDevice?.MotorStop();
        }
        IsTestRunning = false;
        SetMovingTestType();
        //set the system state
        MovingModuleEntry.GetPnDSystem().SetSystemState(MovingModuleEntry, connectedDevice is not null ? SystemState.TestModus : SystemState.Undefined);
      }
      ), DispatcherPriority.Send);
    }

    /// <summary>
    /// Updates the target position reached status by reading the device's statusword.
    /// Returns false on communication failure or when the test should end to prevent
    /// tight polling loops that flood the communication channel.
    /// </summary>
    private bool UpdateTargetPositionReached()
    {
      ISystemDevice device = MovingModuleEntry.GetPnDSystem().SystemDevice;
      ushort statusword;
      try
      {
        // Reads the statusword directly instead of the polled copy, so each check sees the current
        // value.
        statusword = (ushort)device.ReadObject(OdAddress.Statusword_x6041_x00.Index, OdAddress.Statusword_x6041_x00.SubIndex);
      }
      catch (PnDCommException ex)
      {
        Serilog.Log.Warning(ex, "Motion Test: statusword read for target position reached confirmation.");
        return false;
      }
      // Note: Bit 10 in nanoPower statusword is Quick-Stop, which ignores Halt.
      // Target position reached (Bit 10) is computed in software in nanoJ.
      targetPositionReached = (statusword & (1 << 10)) != 0;

      // Returns false on abort or when the drive is no longer operation enabled, so the caller's
      // wait loop ends even if the target is never reached.
      if (_breakMovingTestCycle || !ValidateOperationEnabled(statusword, true))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Executes the stop command in background.
    /// </summary>
    private void OnStopMovingTest()
    {
      _threadStart = null; // ignore button's command all the time

      // Stopping runs in the background because StopThreadAndWait joins the test thread, which can
      // block for a whole pause interval.
      Task.Run(() =>
      {
        StartingStopping = true;
        if (movingTestThread != null)
        {
          StopThreadAndWait();
          MovingModuleEntry.GetPnDSystem().SystemDevice.MotorQuickStop();
        }
        else
        {
          MovingModuleEntry.GetPnDSystem().SystemDevice.MotorQuickStop();
        }
        // Called from a pool thread, so the property notifications raised inside run off the UI
        // thread.
        SetEdivabilityAndVisibility();

        StartingStopping = false;
      });
    }

    /// <summary>
    /// Executes the movement according to the current active settings.
    /// </summary>
    private void OnStartMovingTest()
    {
      Task.Run(() =>
      {
        StartingStopping = true;

        StopThreadAndWait();
        IsTestRunning = true;
        MovingModuleEntry.GetPnDSystem().SetSystemState(MovingModuleEntry, SystemState.Running);
        _breakMovingTestCycle = false;

        // _threadStart is kept so that a reconnect during an endless loop can restart the same
        // test.
        _threadStart = OnMovingTest;

        movingTestThread = SafeCallThread.Create(_threadStart);
        movingTestThread.Run();

        StartingStopping = false;
      });
    }

    /// <summary>
    /// Sets the loop type along with its associated flags, updates the underlying module entry, and triggers
    /// project change tracking if required.
    /// </summary>
    /// <param name="type">The loop type to set (e.g., Once, Endless, or Defined).</param>
    /// <param name="once">Flag indicating whether the loop should execute once.</param>
    /// <param name="endless">Flag indicating whether the loop should run endlessly.</param>
    /// <param name="number">Flag indicating whether a defined number of cycles should be executed.</param>
    private void SetLoopType(MovingTestLoopType type, bool once, bool endless, bool number)
    {
      loopType = type;
      OnceLoop = once;
      EndlessLoops = endless;
      NumberLoops = number;
      MovingModuleEntry.LoopType = type;

      // Saved loop settings restored during loading are not counted as user changes.
      if (!suspendProjectChangeIndicator)
      {
        ProjectService.HasChanged = true;
      }
    }

    /// <summary>
    /// Executes the movement cycle once.
    /// </summary>
    private void OnCycleOnce()
    {
      SetLoopType(MovingTestLoopType.Once, true, false, false);
    }

    /// <summary>
    /// Executes the movement cycle endlessly.
    /// </summary>
    private void OnCycleEndless()
    {
      SetLoopType(MovingTestLoopType.Endless, false, true, false);
    }

    /// <summary>
    /// Executes the movement according with the specified number of cycles.
    /// </summary>
    private void OnCycleDefinedNumber()
    {
      SetLoopType(MovingTestLoopType.Defined, false, false, true);
    }

    /// <summary>
    /// Sets the mode properties and parameters for configuring the moving test.
    /// </summary>
    /// <param name="absolute">Indicates if the test uses an absolute positioning approach.</param>
    /// <param name="relative">Indicates if the test uses a relative positioning approach.</param>
    /// <param name="velocity">Indicates if the test runs in velocity mode.</param>
    /// <param name="torque">Indicates if the test runs in torque mode.</param>
    /// <param name="positioningVisible">Determines whether the positioning mode is visible in the UI.</param>
    /// <param name="velocityVisible">Determines whether the velocity mode is visible in the UI.</param>
    /// <param name="torqueVisible">Determines whether the torque mode is visible in the UI.</param>
    /// <param name="type">The movement test type to be recorded in the project.</param>
    private void SetMode(bool absolute, bool relative, bool velocity, bool torque,
                         bool positioningVisible, bool velocityVisible, bool torqueVisible,
                         MovingTestType type, IEnumerable<MovingTestDataEntryBase> activeCollection)
    {

      AbsolutePosition = absolute;
      RelativePosition = relative;
      VelocityMode = velocity;
      TorqMode = torque;

      PositioningModeVisible = positioningVisible;
      VelocityModeVisible = velocityVisible;
      TorqModeVisible = torqueVisible;
      testType = type;

      SetActiveDataCollection(activeCollection);
      MovingModuleEntry.ModeType = type;
      SetEdivabilityAndVisibility();
      if (!suspendProjectChangeIndicator)
      {
        // The constructor sets _isModeSelectedOnce once the stored mode is restored, so from then
        // on every selection marks the project as changed.
        if (_isModeSelectedOnce || type != MovingTestType.PositionAbsolute)
        {
          ProjectService.HasChanged = true;
        }
        else
        {
          _isModeSelectedOnce = true;
        }
      }
    }


    /// <summary>
    /// Sets the mode to absolute positioning.
    /// </summary>
    private void OnAbsolutePositioning()
    {
      SetMode(absolute: true, relative: false, velocity: false, torque: false,
      positioningVisible: true, velocityVisible: false, torqueVisible: false,
      type: MovingTestType.PositionAbsolute, activeCollection: PositioningDataEntries);
    }

    /// <summary>
    /// Sets the mode to relative positioning.
    /// </summary>
    private void OnRelativePositioning()
    {
      SetMode(absolute: false, relative: true, velocity: false, torque: false,
      positioningVisible: true, velocityVisible: false, torqueVisible: false,
      type: MovingTestType.PositionRelative, activeCollection: PositioningDataEntries);
    }

    /// <summary>
    /// Sets the mode to velocity.
    /// </summary>
    private void OnVelocityMovingTest()
    {
      SetMode(absolute: false, relative: false, velocity: true, torque: false,
      positioningVisible: false, velocityVisible: true, torqueVisible: false,
      type: MovingTestType.Velocity, activeCollection: VelocityDataEntries);
    }

    /// <summary>
    /// Sets the mode to Torque.
    /// </summary>
    private void OnTorqMovingTest()
    {
      SetMode(absolute: false, relative: false, velocity: false, torque: true,
      positioningVisible: false, velocityVisible: false, torqueVisible: true,
      type: MovingTestType.Torque, activeCollection: TorqueDataEntries);
    }

    private void StopThreadAndWait()
    {
      if (movingTestThread != null)
      {
        // Join returns only after the thread has seen the break flag. The flag is checked between
        // steps and inside pauses and polls, so the wait can last as long as one blocking device
        // call.
        _breakMovingTestCycle = true;
        movingTestThread.Join();
        movingTestThread = null;
      }
    }

    private void OnSystemDeviceIsConnectedChanged()
    {
      int supportedModes;

      // An Unknown state counts as disconnected: the test thread is stopped and polling of this
      // module's values ends.
      if (ProjectService.CurrentSystem.State == SystemState.Undefined)
      {
        StopThreadAndWait();
        StopCommEntryPolling();
      }
      else
      {
        supportedModes = MovingModuleEntry.GetPnDSystem().SystemDevice.SupportedModes;
        IsPositioningEnabled = ((supportedModes & 1) != 0);
        IsVelocityEnabled = ((supportedModes & 4) != 0);
        StartCommEntryPolling();
        // After a reconnect, an endless test started with the start button is restarted
        // automatically. Single steps and finite loops are not restarted.
        if (_threadStart != null && loopType == MovingTestLoopType.Endless)
        {
          StopThreadAndWait();
          IsTestRunning = true;
          MovingModuleEntry.GetPnDSystem().SetSystemState(MovingModuleEntry, SystemState.Running);
          _breakMovingTestCycle = false;
          movingTestThread = SafeCallThread.Create(_threadStart);
          movingTestThread.Run();

          StartingStopping = false;
        }
      }
      IsConnected = ProjectService.IsCurrentSystemConnected;
      OnPropertyChanged(nameof(PropertyChanged));
    }

    private void StartCommEntryPolling()
    {
      // The module's values are polled only while the device's own status polling is active, and
      // at the same interval.
      if (pndSystem.SystemDevice.StatusPollingActive)
      {
        pndSystem.SystemDevice.AddCommObjectEntryCollection(_commEntriesMotionTestUC,
          pndSystem.SystemDevice.PollingInterval);
      }
    }

    private void StopCommEntryPolling()
    {
      pndSystem.SystemDevice.RemoveCommObjectEntryCollection(_commEntriesMotionTestUC);
    }

    private void OnCommServicePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "StatusPollingActive")
      {
        if (ProjectService?.CurrentSystem?.SystemDevice?.StatusPollingActive == true)
        {
          StartCommEntryPolling();
        }
        else
        {
          StopCommEntryPolling();
        }
      }
      else
      {
        if (e.PropertyName == "IsConnectedAny" || e.PropertyName == "IsAdapterConnected")
        {
          OnSystemDeviceIsConnectedChanged();
        }
        else if (e.PropertyName == "SystemConnectionState")
        {
          IsConnected = ProjectService?.CurrentSystem?.State != SystemState.Undefined;
          OnPropertyChanged(nameof(StartButtonTooltip));
          OnPropertyChanged(nameof(RunButtonTooltip));
          OnPropertyChanged(nameof(EditCurrentPositionTooltip));
        }
      }
    }

    private void OnPositioningKeyPressed()
    {
      OnAddDataEntries();
    }


    /// <summary>
    /// Executes a timed delay for movement operations while monitoring the system device state.
    /// </summary>
    /// <param name="interval">The delay duration in milliseconds.</param>
    /// <returns>
    /// True if the delay completes successfully and the operation remains enabled; false if the test is aborted or the status word validation fails.
    /// </returns>
    private bool DoMovingPause(int interval)
    {
      // Returns false on an abort, a failed statusword read, or the drive leaving operation
      // enabled. The sequence then stops.
      if (_breakMovingTestCycle)
      {
        return false; // cycle is aborted because of an user action
      }
      Stopwatch stopWatch = new();
      stopWatch.Start();
      // The wait uses elapsed time instead of loop counts, so a slow statusword read does not
      // stretch the pause. Example: a pause of 1000 runs about 100 iterations of 10 ms.
      while (stopWatch.ElapsedMilliseconds <= interval)
      {
        Thread.Sleep(10);
        ushort statusWord;
        ISystemDevice device = MovingModuleEntry.GetPnDSystem().SystemDevice;
        // Uses the polled statusword when polling is active, to avoid an extra read on the bus.
        if (device.StatusPollingActive)
        {
          statusWord = device.StatusWord;
        }
        else
        {
          try
          {
            statusWord = (ushort)device.ReadObject(OdAddress.Statusword_x6041_x00.Index, OdAddress.Statusword_x6041_x00.SubIndex);
          }
          catch (PnDCommException ex)
          {
            Serilog.Log.Warning(ex, "Motion Test");
            return false;
          }
        }

        if (_breakMovingTestCycle || !ValidateOperationEnabled(statusWord, true))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Waits until the device's status word no longer indicates that the operation is enabled.
    /// Returns false on communication failure to prevent tight polling loops.
    /// </summary>
    /// <remarks>
    /// The helper polls the device status word in 10 ms intervals until the device no longer
    /// reports the operation enabled state. When the break flag is set, the method returns
    /// <c>false</c>; otherwise it returns <c>true</c> once the motor is stopped.
    /// </remarks>
    private bool WaitMotorStop()
    {
      ushort statusWord;
      // The body runs at least once, so the first check happens after 10 ms even if the motor has
      // already stopped.
      do
      {
        Thread.Sleep(10);
        ISystemDevice device = MovingModuleEntry.GetPnDSystem().SystemDevice;
        if (device.StatusPollingActive)
        {
          statusWord = device.StatusWord;
        }
        else
        {
          try
          {
            statusWord = (ushort)device.ReadObject(OdAddress.Statusword_x6041_x00.Index, OdAddress.Statusword_x6041_x00.SubIndex);
          }
          catch (PnDCommException ex)
          {
            Serilog.Log.Warning(ex, "Motion Test");
            return false;
          }
        }
        // The abort check comes before the statusword test, so an abort returns false even if the
        // motor has stopped.
        if (_breakMovingTestCycle)
        {
          return false; // cycle is aborted because of an user action
        }
      }
      // await while the underlying device is not having the motor turned off.
      while (ValidateOperationEnabled(statusWord, false));
      return true;
    }

    /// <summary>
    /// Configures and executes a motor velocity movement with an optional operation enable and subsequent pause.
    /// </summary>
    /// <param name="targetVelocity">The target velocity for the motor.</param>
    /// <param name="intrerval">The pause duration (in milliseconds) after setting the velocity.</param>
    /// <param name="acceleration">The acceleration rate to be applied.</param>
    /// <param name="deceleration">The deceleration rate to be applied.</param>
    /// <param name="operationEnable">If <c>true</c> the device is set to "OperationEnable" state after configuring the velocity.</param>
    /// <returns><c>true</c> if the movement and pause operation complete successfully; otherwise, <c>false</c>.</returns>
    private bool MoveMotorVelocity(int targetVelocity, int intrerval, int acceleration, int deceleration, bool operationEnable)
    {
      bool result = true;
      try
      {
        MovingModuleEntry.GetPnDSystem().
          SystemDevice.SetVelocityParameters(targetVelocity, acceleration, deceleration);
        if (operationEnable)
        {
          MovingModuleEntry.GetPnDSystem().SystemDevice.SetStateOperationEnable();
        }
        result = DoMovingPause(intrerval);

      }
      catch (Exception ex)
      {
        Serilog.Log.Error(ex, lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_MovingTest_Motion_Test_error_);
        result = false;
      }
      return result;
    }

    /// <summary>
    /// Initiates the motor's torque movement.
    /// </summary>
    /// <param name="targetTorque">The target torque</param>
    /// <param name="intrerval">The duration of the operation in milliseconds</param>
    /// <param name="maxTorque">The maximum torque to be used</param>
    /// <param name="torqueSlope">The torque slope for the movement</param>
    /// <returns>True if the torque movement and subsequent pause are executed successfully; otherwise, false</returns>
    private bool MoveMotorTorque(int targetTorque, int intrerval, int maxTorque, int torqueSlope)
    {
      bool result = true;
      try
      {
        MovingModuleEntry.GetPnDSystem().SystemDevice.MoveInTorqueMode(targetTorque, maxTorque, torqueSlope);
        result = DoMovingPause(intrerval);
      }
      catch (Exception ex)
      {
        Serilog.Log.Error(ex, lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_MovingTest_Motion_Test_error_);
        result = false;
      }
      return result;
    }


    /// <summary>
    /// Performs the moving test cycle by initializing, executing, and optionally looping motion steps.
    /// 
    /// This method handles the motion test process by configuring the system device, tracking the current 
    /// cycle and step numbers, and executing motions according to a defined collection of movement setups.
    /// In addition to motion execution, it signals the active motion test step to the device.
    /// The behavior of the test (number of checked items and loop type) is governed by the moving module settings.
    /// Exceptions encountered during the process are logged and trigger cleanup operations.
    /// </summary>
    private void OnMovingTest()
    {
      try
      {
        ISystemDevice deviceConnected = MovingModuleEntry.GetPnDSystem().SystemDevice;
        deviceConnected.MotorQuickStop();
        WaitMotorStop();
        CycleNo = 0;

        // A cycle count of 0 means one pass unless the loop is Defined. Example: Once with 0 gives
        // 1 cycle, while Defined with 0 gives no cycles.
        uint nrCycles = numOfCycles == 0 && loopType != MovingTestLoopType.Defined ? 1 : numOfCycles;

        // Define the operation to execute a single step from the master list.
        Func<int, bool> operationOnCollection = null;
        int count = 0;
        switch (testType)
        {
          case MovingTestType.PositionAbsolute:
          case MovingTestType.PositionRelative:
            count = PositioningDataEntries.Count;
            operationOnCollection = index =>
            {
              MovingTestPositioningModeDataEntry entry = PositioningDataEntries[index];
              if (!entry.IsChecked)
                return true;

              // Each step is signalled on the device before it moves. The 100 ms sleep separates
              // the signal from the motion command.
              SignalActiveMotionTestStepOnDevice(entry.StepNumber);
              Thread.Sleep(100);

              MovingModuleEntry.GetPnDSystem().SystemDevice.MoveToPosition(
                entry.Position, entry.Velocity, entry.Acceleration, entry.Deceleration,
                testType == MovingTestType.PositionRelative || testType == MovingTestType.OneStepPositionRelative
              );
              // Note: Bit 10 in nanoPower statusword is Quick-Stop, which ignores Halt.
              // Target position reached (Bit 10) is computed in software in nanoJ.
              int countReadIsTargetReached = 0;
              // countReadIsTargetReached is counted here but never read.
              while (UpdateTargetPositionReached() && !targetPositionReached)
              {
                Thread.Sleep(10);
                if (_currentVelocity == 0)
                {
                  countReadIsTargetReached++;
                }
              }

              return DoMovingPause(entry.Pause);
            };
            break;

          case MovingTestType.Velocity:
            count = VelocityDataEntries.Count;
            operationOnCollection = index =>
            {
              MovingTestVelocityModeDataEntry entry = VelocityDataEntries[index];
              if (!entry.IsChecked)
                return true;

              SignalActiveMotionTestStepOnDevice(entry.StepNumber);
              Thread.Sleep(100);

              // The velocity profile mode is set only when the step at index 0 runs. If row 0 is
              // unchecked, it returns before this point.
              if (index == 0)
              {
                MovingModuleEntry.GetPnDSystem().SystemDevice.SetModeProfileVelocity();
              }
              if (!MoveMotorVelocity(entry.Velocity, entry.Pause, entry.Acceleration, entry.Deceleration, true))
              {
                return false;
              }
              // Each velocity or torque step ends with a stop and a wait, so the next step starts
              // from a halted motor.
              MovingModuleEntry.GetPnDSystem().SystemDevice.MotorStop();

              return WaitMotorStop();
            };
            break;

          case MovingTestType.Torque:
            count = TorqueDataEntries.Count;
            operationOnCollection = index =>
            {
              MovingTestTorqueModeDataEntry entry = TorqueDataEntries[index];
              if (!entry.IsChecked)
                return true;

              SignalActiveMotionTestStepOnDevice(entry.StepNumber);
              Thread.Sleep(100);

              if (!MoveMotorTorque(entry.TargetTorque, entry.Pause, entry.MaxTorque, entry.TorqueSlope))
              {
                return false;
              }
              MovingModuleEntry.GetPnDSystem().SystemDevice.MotorStop();

              return WaitMotorStop();
            };
            break;
        }

        // Loop through the collection based on number of cycles and loop type.
        for (int currentCycle = 0; currentCycle < nrCycles; currentCycle++)
        {
          // CycleNo counts the cycles started, beginning at 1. In an endless loop it keeps
          // increasing while currentCycle stays the same.
          CycleNo++;
          try
          {
            // Loop through all the operations from the collection.
            for (int stepOperationIndex = 0; stepOperationIndex < count; stepOperationIndex++)
            {
              StepNo = (uint)(stepOperationIndex + 1);

              if (_breakMovingTestCycle)
                return; // End if an abort was requested.

              // Execute the single operation.
              if (operationOnCollection is not null && !operationOnCollection(stepOperationIndex))
              {
                return;
              }
            }
          }
          catch (Exception ex)
          {
            Serilog.Log.Error(ex, lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_MovingTest_Motion_Test_error_);
          }
          finally
          {
            SignalActiveMotionTestStepOnDevice();
          }

          // Handle the loop type logic for repeated cycles.
          switch (loopType)
          {
            case MovingTestLoopType.Once:
              return; // Only execute one cycle.
            case MovingTestLoopType.Endless:
              // Decrementing cancels the loop increment, so currentCycle never reaches nrCycles
              // and only an abort or a failed step ends the loop.
              currentCycle--; // For endless loop, stay on the current cycle.
              break;
            case MovingTestLoopType.Defined:
              // Continue to the next cycle.
              break;
          }
        }
      }
      catch (Exception ex)
      {
        Serilog.Log.Error(ex, lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_MovingTest_Motion_Test_error_);
      }
      finally
      {
        DoOnMoveThreadEnd(true);
      }
    }

    /// <summary>
    /// Validates that the operation status indicates an enabled state.
    /// </summary>
    /// <param name="statusWord">The given status word</param>
    /// <returns>True if the operation enabled bits are set; otherwise, false</returns>
    private bool ValidateOperationEnabled(ushort statusWord, bool showError)
    {
      // The mask 0x6F with expected value 0x27 is the CiA 402 statusword pattern for "operation
      // enabled". Example: 0x0637 & 0x6F = 0x27 passes.
      if ((statusWord & 0x6F) != 0x27)
      {
        if (showError && !_breakMovingTestCycle)
        {
          // The property is read only for the effect of its getter. This happens only when errors
          // are requested and no user abort is active.
          _ = MovingModuleEntry.GetPnDProject().EmergencyStopIsActive;
        }
        return false;
      }
      return true;
    }

    /// <summary>
    /// Handles the "Go to position" action by updating the custom position in the object dictionary.
    /// </summary>
    private void OnSetPosition()
    {
      // The previous value is kept so it can be restored when the device refuses or throws.
      int origPos = SetPosition;
      try
      {
        bool writeCustomPosObjectSupported = MovingModuleEntry.GetPnDSystem().
          SystemDevice.DeviceDictionary.IsObjectExist(OdAddress.PDIInput_x2291_x01.Index, OdAddress.PDIInput_x2291_x01.SubIndex);
        // Without this object the firmware cannot take a custom home position, so the user is
        // warned and nothing is written.
        if (writeCustomPosObjectSupported)
        {
          MovingModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.ModesOfOperation_x6060_x00.Index, OdAddress.ModesOfOperation_x6060_x00.SubIndex, 6);
          MovingModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.PDIInput_x2291_x01.Index, OdAddress.PDIInput_x2291_x01.SubIndex, SetPosition);
          // The fixed 200 ms waits give the device time to process each write before the next
          // write or the result check.
          Thread.Sleep(200);

          MovingModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.PDIInput_x2291_x04.Index, OdAddress.PDIInput_x2291_x04.SubIndex, 0x11);
          Thread.Sleep(200);
          if ((MovingModuleEntry.GetPnDSystem().SystemDevice.ReadObject(OdAddress.PDIOutput_x2292_x01.Index, OdAddress.PDIOutput_x2292_x01.SubIndex) & 0xC000) == 0x4000)
          {
            MovingModuleEntry.GetPnDSystem().SystemDevice.WriteObject(OdAddress.PDIInput_x2291_x04.Index, OdAddress.PDIInput_x2291_x04.SubIndex, 0x01);
            ProjectService.HasChanged = true;
          }
          else
          {
            _dialogMessageService.ShowWarning(lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_OnSetPosition_Setting_new_home_position_fail_, "Set position");
            SetPosition = origPos;
          }
        }
        else
        {
          _dialogMessageService.ShowWarning(lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_OnSetPosition_This_operation_is_not_supported_with_the_current_firmware_, "Set position");
          SetPosition = origPos;
        }
      }
      catch (Exception ex)
      {
        _dialogMessageService.ShowError(lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_OnSetPosition_Setting_new_home_position_fail_, "Set position");
        Serilog.Log.Error(ex, lanbenia.pnds.viewmodel.Properties.Resources.UCMovingTestViewModel_OnSetPosition_Set_position_fail_);
        SetPosition = origPos;
      }
    }

    /// <summary>
    /// Handles the event when a value is updated and sets the Current Position based on the polled object value (0x6064).
    /// </summary>
    private void OnValueUpdated(object sender, CommEventCompletedEventArgs e)
    {
      // Locks on the collection's SyncRoot while reading by index, because the poller can update
      // entries at the same time.
      lock (_commEntriesMotionTestUC.SyncRoot)
      {
        // Values are taken only while the device is online, so stale or empty entries do not
        // overwrite the displayed position.
        if (MovingModuleEntry != null && MovingModuleEntry.GetSystemDeviceConnectionState() == Nlc.DeviceConnectionStateInfo.Connected)
        {
          CurrentPosition = _commEntriesMotionTestUC[0].GetValueAsInt();
          _currentVelocity = _commEntriesMotionTestUC[1].GetValueAsInt();
        }
      }
    }

    /// <summary>
    /// Sets the test type based on the currently active mode on the GUI (IsChecked = true).
    /// </summary>
    private void SetMovingTestType()
    {
      // The priority order matters only if more than one flag is true. SetMode always leaves
      // exactly one flag set.
      if (AbsolutePosition)
      {
        testType = MovingTestType.PositionAbsolute;
      }
      else if (RelativePosition)
      {
        testType = MovingTestType.PositionRelative;
      }
      else if (VelocityMode)
      {
        testType = MovingTestType.Velocity;
      }
      else if (TorqMode)
      {
        testType = MovingTestType.Torque;
      }
    }

    /// <summary>
    /// Determines the current loop type and updates the motion property accordingly by calling the corresponding method.
    /// Executed once if needed, when the view model is being loaded.
    /// </summary>
    private void DetermineLoopType()
    {
      suspendProjectChangeIndicator = true;

      // Get the current loop type
      switch (MovingModuleEntry.LoopType)
      {
        case MovingTestLoopType.Once:
          OnCycleOnce();
          break;
        case MovingTestLoopType.Endless:
          OnCycleEndless();
          break;
        case MovingTestLoopType.Defined:
          OnCycleDefinedNumber();
          break;
      }

      suspendProjectChangeIndicator = false;
    }

    /// <summary>
    /// Determines the current mode type and updates its state accordingly.
    /// Executed once if needed, when the view model is being loaded.
    /// </summary>
    private void DetermineModeType()
    {
      suspendProjectChangeIndicator = true;

      // Get the current mode type
      switch (MovingModuleEntry.ModeType)
      {
        case MovingTestType.PositionAbsolute:
          OnAbsolutePositioning();
          break;
        case MovingTestType.PositionRelative:
          OnRelativePositioning();
          break;
        case MovingTestType.Velocity:
          OnVelocityMovingTest();
          break;
        case MovingTestType.Torque:
          OnTorqMovingTest();
          break;
      }

      suspendProjectChangeIndicator = false;
    }

    private ThreadStart _threadStart;

    /// <summary>
    /// Numerates movement data entries by assigning sequential step numbers.
    /// In full mode, every entry is reset regardless of its current step number, ensuring the list is numbered starting at 1.
    /// In partial mode, only entries with an incorrect step number are updated.
    /// </summary>
    /// <param name="dataEntries">
    /// A collection of movement data entries to be numbered.
    /// </param>
    /// <param name="full">
    /// When true, all entries are renumbered starting at 1; when false, only mismatched numbers are corrected.
    /// </param>
    private void NumerateDataEntries(IEnumerable<MovingTestDataEntryBase> dataEntries, bool full)
    {
      // Takes a snapshot so the step numbers are assigned from a fixed order while the source may
      // raise change notifications.
      List<MovingTestDataEntryBase> entries = dataEntries.ToList();
      uint index = 0;
      foreach (MovingTestDataEntryBase entry in entries)
      {
        index++;
        // Example: rows numbered 1, 3, 4 become 1, 2, 3. In partial mode only the second and third
        // rows are written.
        if (full || entry.StepNumber != index)
        {
          entry.StepNumber = index;
        }
      }
    }

    /// <summary>
    /// Updates the active movement data entries connected to the data grid.
    /// </summary>
    /// <param name="collection">The full collection of movement data entries.</param>
    /// <param name="numerate">Flag indicating whether the entries should be renumbered.</param>
    private void SetActiveDataCollection(IEnumerable<MovingTestDataEntryBase> collection, bool numerate = true, bool numerateFull = true)
    {
      // Numerate data entries
      if (numerate)
      {
        NumerateDataEntries(collection, numerateFull);
      }
      // ActiveGridEntriesCount always reflects the grid passed last, which is what
      // IsDeleteRowAllowed depends on.
      ActiveGridEntriesCount = collection.Count();
    }



    /// <summary>
    /// Without an argument this clears the signal. Steps 1 to 32 map to one bit each, and higher
    /// steps also send 0.
    /// </summary>
    private void SignalActiveMotionTestStepOnDevice(uint stepNumber = 0)
    {
      ISystemDevice iSystemDevice = GetConnectedDevice();
      if (iSystemDevice is null)
      {
        return;
      }

      int valueToSend = 0;
      if (stepNumber > 0 && stepNumber <= 32)
      {
        // Example: step 1 sends 1 and step 3 sends 4 (bit 2 set).
        valueToSend = 1 << (int)(stepNumber - 1);
      }

      ODAddress odAddress = OscilloscopeConstants.MotionTestActiveStepODEntry;
      ushort index = odAddress.Index;
      byte subIndex = odAddress.SubIndex;

      // Reading first avoids writing a value the device already holds.
      int existingValue = (int)iSystemDevice.ReadObject(index, subIndex);
      if (existingValue != valueToSend)
      {
        iSystemDevice.WriteObjectEx(index, subIndex, valueToSend);
      }
    }

    /// <summary>
    /// Get connected device.
    /// </summary>    
    private ISystemDevice GetConnectedDevice()
    {
      // Returns null unless the hardware connectivity is a PnDSystem whose device reports
      // IsConnectedAny. Callers treat null as "skip device work".
      IHardwareConnectivity connectivityInfo = MovingModuleEntry.GetRealHardwareConnectivity();
      if (connectivityInfo is null)
      {
        return null;
      }

      PnDSystem pndSystem = connectivityInfo as PnDSystem;
      if (pndSystem is null)
      {
        return null;
      }

      ISystemDevice systemDevice = pndSystem.SystemDevice;
      if (systemDevice is null)
      {
        return null;
      }

      if (!systemDevice.IsConnectedAny)
      {
        return null;
      }

      return systemDevice;
    }
  }
}
