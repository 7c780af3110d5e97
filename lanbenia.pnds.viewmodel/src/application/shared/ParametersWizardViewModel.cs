/*
 * Runs a dialog wizard where the user picks object dictionary entries and, for parameter types
 * other than OdEntry, a display control for them. ParameterType sets how many pages there are: one
 * for OdEntry, two for every other type. On the first page, Next sends a messenger request whose
 * callback fills DataEntryCollection. It then picks a default ModuleType from the entries' access
 * rights and moves to the next page. On the last page, Next finishes the wizard through
 * FinishCommand, which raises CloseRequested with a positive result, while messenger notifications
 * switch Next on or off or act as a Next click.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.core;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.viewmodel.modules.objectdictionary;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.wpfbase.commands;
using lanbenia.wpfbase.dialogs;
using lanbenia.pnds.viewmodel.modules;
using lanbenia.wpfbase.messages.galasoft;
using System.Windows.Controls;

namespace lanbenia.pnds.viewmodel.application.shared
{
  public class ParametersWizardViewModel : ObservableRecipient, IDialogRequestClose, IDetachable
  {
    /// <summary>
    /// Index of the last page. The ParameterType setter sets it to 1 for OdEntry and to 2
    /// otherwise. OnNextCommand and ChangeNextButtonText compare ActivePage with it to choose
    /// between advancing and finishing.
    /// </summary>
    private int pageNum = 2; // default Max Page
    
    public ParametersWizardViewModel()
    {
      // Activates the ObservableRecipient base so that Detach can later deactivate this recipient
      // through OnDeactivated.
      IsActive = true;

      // The command parameter is ignored; executing the command always asks the dialog to close
      // with a true result.
      FinishCommand = new ActionDlgCommand(p =>
      {
        CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(true));
      });

      // With activePage 1 and pageNum 2 at this point, the caption stays Next until ParameterType
      // changes pageNum.
      ChangeNextButtonText();

      // The weak messenger does not keep this view model alive; every notification is routed to
      // NotificationReceived.
      WeakReferenceMessenger.Default.Register<NotificationMessage>(this, (recipient, message) => NotificationReceived(message));

      // The flag is set through the type, so it is shared rather than per instance; outside admin
      // mode it is left untouched.
      if (AppConfig.IsAdminMode)
      {
        ObjectDictionaryTreeViewModel.AllowPrivateObjects = false;
      }
    }

    public void Detach()
    {
      OnDeactivated();
    }

    /// <summary>
    /// These get-only properties keep their initial values for the object's whole lifetime and
    /// raise no change notifications.
    /// </summary>
    public string ErrorToolTipMessage { get; } = string.Empty;

    public bool HasErrors { get; }

    public string WarningToolTipMessage { get; } = string.Empty;

    public bool HasWarnings { get; }

    public bool IsSafeValue { get; set; } = true;

    public bool IsSafeValueEnabled { get; } = true;

    public bool IsEnabled { get; } = true;

    public bool ShowCurrentValues { get; } = true;

    public bool IsControlVisible { get; } = true;

    public bool IsSendEnabled { get; }
    
    public bool IsEditable { get; }

    public bool IsSystemConnected { get; } = true;

    public bool IsCurrentHelpIndexShown { get; } = true;

    public bool TabControlsVisible { get; }

    public event EventHandler<DialogCloseRequestEventArgs> CloseRequested;

    private ObservableCollection<DataEntryBase> dataEntryCollection = new ObservableCollection<DataEntryBase>();

    /// <summary>
    /// Replacing the collection also notifies ButtonNextEnabled. GetSelectedObjectDictionEntry does
    /// not use this setter; it refills the existing instance instead.
    /// </summary>
    public ObservableCollection<DataEntryBase> DataEntryCollection
    {
      get
      {
        return dataEntryCollection;
      }

      set
      {
        dataEntryCollection = value;
        OnPropertyChanged("DataEntryCollection");
        OnPropertyChanged("ButtonNextEnabled");
      }
    }

    /// <summary>
    /// Returns null when no entry is selected. No change notification is raised for it when the
    /// collection changes.
    /// </summary>
    public DataEntryBase DataEntry
    {
      get
      {
        return DataEntryCollection.FirstOrDefault();
      }
    }

    public bool FormatIsDecimal { get; } = true;

    public int FormatLength { get; } = 1;

    public string EntryName { get; } = string.Empty;

    public string Description { get; } = string.Empty;

    public string TextValueFromList { get; } = string.Empty;

    public string ConvertedValue { get; set; } = string.Empty;

    public string Unit { get; } = string.Empty;

    private string buttonNextButtonCaption = Resources.ParametersWizardViewModel_buttonNextButtonCaption_Next;

    /// <summary>
    /// ChangeNextButtonText switches this caption between Next and Finish; the setter only notifies
    /// when the text actually changes.
    /// </summary>
    public string ButtonNextCaption
    {
      get
      {
        return buttonNextButtonCaption;
      }

      set
      {
        if (value != buttonNextButtonCaption)
        {
          buttonNextButtonCaption = value;
          OnPropertyChanged("ButtonNextCaption");
        }
      }
    }

    private readonly string buttonPreviousButtonCaption = Resources.ParametersWizardViewModel_buttonPreviousButtonCaption_Next;

    public string ButtonPreviousCaption
    {
      get
      {
        return buttonPreviousButtonCaption;
      }
    }

    public string ToggleButtonLabel { get; } = string.Empty;

    public string LastReadValue { get; } = string.Empty;

    private bool _buttonNextEnabled;

    /// <summary>
    /// The OdElementsSelected and OdNoElementsSelected notifications set this value; the setter
    /// notifies even when the value is unchanged.
    /// </summary>
    public bool ButtonNextEnabled
    {
      get
      {
        return _buttonNextEnabled;
      }

      set
      {
        _buttonNextEnabled = value;
        OnPropertyChanged("ButtonNextEnabled");
      }
    }

    /// <summary>
    /// Derived from activePage, so it is false only on page 1; the ActivePage setter raises its
    /// change notification.
    /// </summary>
    public bool ButtonPreviousEnabled
    {
      get
      {
        return activePage > 1;
      }
    }

    private int activePage = 1;

    public int ActivePage
    {
      get
      {
        return activePage;
      }
      set
      {
        if (value != activePage)
        {
          activePage = value;
          OnPropertyChanged("ActivePage");
          OnPropertyChanged("ButtonPreviousEnabled");
        }
      }
    }

    /// <summary>
    /// Each get builds a new command with no can-execute predicate. The page guards therefore live
    /// in OnNextCommand and OnPrevCommand.
    /// </summary>
    public ICommand NextCommand
    {
      get
      {
        return new RelayCommand(OnNextCommand);
      }
    }

    public ICommand PrevCommand
    {
      get
      {
        return new RelayCommand(OnPrevCommand);
      }
    }

    public ICommand FinishCommand { get; }

    public RelayCommand<object> ChangeControlCommand
    {
      get
      {
        return new RelayCommand<object>(OnChangeControlCommand);
      }
    }

    public RelayCommand ControlPropertiesCommand
    {
    get;
  }

    public RelayCommand CopyControlCommand
    {
    get;
  }

    public RelayCommand RemoveWidgetsCommand
    {
    get;
  }

    public RelayCommand ShowHelpCommand
    {
    get;
  }

    public RelayCommand UserControlClick
    {
    get;
  }
    public RelayCommand WriteValueCommand
    {
    get;
  }
    public RelayCommand ToggleBitCommand
    {
    get;
  }

    public bool ToggleBitIsChecked { get; set; }

    public RelayCommand CancelCommand
    {
    get;
  }

    public RelayCommand AddControlCommand
    {
    get;
  }

    public ICommand ControlsListDoubleClickCommand
    {
      get
      {
        return new RelayCommand(OnControlsListDoubleClickCommand);
      }
    }

    public string GroupName { get; internal set; }

    public string WindowCaption
    {
      get
      {
        return GetWindowCaption(ParameterType, GroupName);
      }
    }
    
    /// <summary>
    /// Example: for ActualValue with group "Motor", the group name is formatted into the
    /// add-parameter caption; for OdEntry, the group name is ignored and the select-entry caption
    /// is returned.
    /// </summary>
    internal static string GetWindowCaption(SimpleParametersTypeEnumerator parameterType, string groupName)
    {
      if (parameterType != SimpleParametersTypeEnumerator.OdEntry)
      {
        return string.Format(Resources.ParametersWizardViewModel_WindowCaption_Add_parameter_to_____0___group, groupName);
      }
      else
      {
        return Resources.ParametersWizardViewModel_WindowCaption_Select_object_dictionary_entry;
      }
    }

    private SimpleParametersTypeEnumerator _parameterType = SimpleParametersTypeEnumerator.ActualValue;

    /// <summary>
    /// Setting this property changes pageNum, so it should be set before the user starts paging.
    /// Otherwise ActivePage may already be past the new pageNum, and Next would then neither
    /// advance nor finish.
    /// </summary>
    public SimpleParametersTypeEnumerator ParameterType
    {
      get
      {
        return _parameterType;
      }
      set
      {
        _parameterType = value;
        if (_parameterType == SimpleParametersTypeEnumerator.OdEntry)
        {
          pageNum = 1;
        }
        else
        {
          pageNum = 2;
        }

        ChangeNextButtonText();

        OnPropertyChanged("WindowCaption");
      }
    }

    public bool IsSliderEnabled { get; set; }

    public bool IsTextBoxEnabled { get; set; }

    public bool IsComboBoxEnabled { get; set; }

    public bool IsYesNoEnabled { get; set; }

    public ModuleEntryType ModuleType { get; private set; }

    public string[] DeviseSettingsCollection { get; }

    public string[] ControlsCollection { get; }

    public string SelectedDeviceCommisioningControl { get; set; } = string.Empty;

    public string SelectedControl { get; set; } = string.Empty;

    public string SelectedDropDownKey { get; set; } = string.Empty;

    public string ComplexSelectedControl { get; set; } = string.Empty;

    public Brush CustomBorderBrush { get; } = Brushes.Transparent;

    public Brush SelectedRangeColor { get; } = Brushes.Transparent;

    public string BitMaskHexString { get; } = string.Empty;

    public string BitMaskDescription { get; } = string.Empty;

    public string BitShift { get; } = string.Empty;

    public string BitNumber { get; } = string.Empty;

    public string ToolTipText { get; } = string.Empty;

    public string ToolTipActualValue { get; } = string.Empty;

    public RelayCommand CopyParameterCommand
    {
    get;
  }

    public RelayCommand RemoveControlCommand
    {
    get;
  }

    /// <summary>
    /// Passed as the callback in the GetSelectedObjectDictionEntry message. It clears the
    /// collection and refills it element by element, so the bound collection instance stays the
    /// same.
    /// </summary>
    public void GetSelectedObjectDictionEntry(ObservableCollection<DataEntryBase> selectedDataEntry)
    {
      DataEntryCollection.Clear();
      foreach (var element in selectedDataEntry)
      {
        DataEntryCollection.Add(element);
      }
    }

    /// <summary>
    /// A double-click in the data grid behaves like Next. The selection notifications enable or
    /// disable Next, and any other notification is ignored.
    /// </summary>
    private void NotificationReceived(NotificationMessage notificationMessage)
    {
      if (notificationMessage.Notification == "ODDataGridDoubleClickCommand")
      {
        OnNextCommand();
      }

      if (notificationMessage.Notification == "OdElementsSelected")
      {
        ButtonNextEnabled = true;
      }
      else if (notificationMessage.Notification == "OdNoElementsSelected")
      {
        ButtonNextEnabled = false;
      }
    }

    /// <summary>
    /// Does nothing on page 1. Otherwise it steps back and restores the Next caption.
    /// </summary>
    private void OnPrevCommand()
    {
      if (ActivePage > 1)
      {
        ActivePage--;
        ChangeNextButtonText();
      }
    }

    /// <summary>
    /// Send is synchronous, so a recipient that calls the callback fills DataEntryCollection before
    /// the checks below. Example: for OdEntry, pageNum is 1, so page 1 finishes at once. For other
    /// types, page 1 advances to page 2 with the Finish caption, but only if at least one entry is
    /// selected, and Next on page 2 finishes.
    /// </summary>
    private void OnNextCommand()
    {
      if (ActivePage == 1)
      {
        WeakReferenceMessenger.Default.Send(new NotificationMessageAction<ObservableCollection<DataEntryBase>>("GetSelectedObjectDictionEntry", GetSelectedObjectDictionEntry));
      }

      if (ActivePage < pageNum)
      {
        if (DataEntryCollection == null || DataEntryCollection.Count == 0)
        {
          return;
        }
        DeterminesDataEntryType();
        DetermineDefaultSelectedControl();
        ActivePage++;
        ChangeNextButtonText();
      }
      else if (ActivePage == pageNum)
      {
        OnFinishWizzard();
      }
    }

    /// <summary>
    /// Finishing from page 2 is refused while ModuleType still has the enum's default value.
    /// ActivePage is reset to 1 before closing, so a reused dialog starts on the first page.
    /// </summary>
    private void OnFinishWizzard()
    {
      if (ModuleType == default(ModuleEntryType) && ActivePage == 2)
      {
        return;
      }

      ActivePage = 1;
      FinishCommand.Execute(new DialogCloseRequestEventArgs(true));
    }

    /// <summary>
    /// Maps a control's runtime type name to a ModuleType. An unknown name leaves ModuleType
    /// unchanged and returns false; the only caller discards the result.
    /// </summary>
    private bool DetermineModuleType(string name)
    {
      var result = false;

      switch (name)
      {
        case "UCTextBox":
          ModuleType = ModuleEntryType.TextBox;
          result = true;
          break;
        case "UCReadOnly":
          ModuleType = ModuleEntryType.ReadOnly;
          result = true;
          break;
        case "UCBitControl":
          ModuleType = ModuleEntryType.BitControl;
          result = true;
          break;
        case "UCComboBox":
          ModuleType = ModuleEntryType.ComboBox;
          result = true;
          break;
        case "UCListBoxMaskControl":
          ModuleType = ModuleEntryType.BitControlListBoxMask;
          result = true;
          break;
        case "UCReadOnlyKeyValueListControl":
          ModuleType = ModuleEntryType.ReadonlyKeyValueList;
          result = true;
          break;
        case "UCColoredKeyValueListControl":
          ModuleType = ModuleEntryType.KeyValueColoredList;
          result = true;
          break;
        case "TextActualValues":
          ModuleType = ModuleEntryType.ActualValueRaw;
          result = true;
          break;
        case "Led1ActualValues":
          ModuleType = ModuleEntryType.ActualValueBoolean;
          result = true;
          break;
        case "Led8ActualValues":
          ModuleType = ModuleEntryType.ActualValueEnum;
          result = true;
          break;
        case "MonitorTextValuesControl":
          ModuleType = ModuleEntryType.ActualValueScaled;
          result = true;
          break;
        default:
          result = false;
          break;
      }

      return result;
    }

    private void ChangeNextButtonText()
    {
      // Shows Finish on the last page and Next on every earlier page.
      ButtonNextCaption = (ActivePage == pageNum) ? Resources.ActualValuesWizardViewModel_ChangeNextButtonText_Finish : Resources.ParametersWizardViewModel_buttonNextButtonCaption_Next;
    }

    /// <summary>
    /// Always selects the text box editor, whatever entries are selected. These auto properties
    /// raise no change notifications.
    /// </summary>
    private void DeterminesDataEntryType()
    {
      IsTextBoxEnabled = true;
      IsComboBoxEnabled = false;
      IsSliderEnabled = false;
      IsYesNoEnabled = false;
    }

    /// <summary>
    /// A single read-only entry makes the whole selection ReadOnly. Example: a read-write entry
    /// plus a read-only entry gives ReadOnly, and two read-write entries give TextBox.
    /// </summary>
    private void DetermineDefaultSelectedControl()
    {
      var monitorValue = false;
      foreach (var dataEntry in DataEntryCollection)
      {
        if (dataEntry.Access == ObjectAccess.ReadOnly)
        {
          monitorValue = true;
        }
      }

      ModuleType = monitorValue ? ModuleEntryType.ReadOnly : ModuleEntryType.TextBox;
    }

    /// <summary>
    /// Expects a ContentControl whose Content is a Panel with at least two children. The second
    /// child, at index 1, is the control whose type name is mapped. A differently shaped argument
    /// makes the casts or the index throw, and a null argument is ignored.
    /// </summary>
    private void OnChangeControlCommand(object selectedControl)
    {
      if (selectedControl != null)
      {
        var children = ((System.Windows.Controls.Panel)((System.Windows.Controls.ContentControl)selectedControl).Content).Children;

        if (children != null)
        {
          var control = children[1];

          if (control != null)
          {
            var controlType = control.GetType();

            if (controlType != null)
            {
              DetermineModuleType(controlType.Name);
            }
          }
        }
      }
    }

    /// <summary>
    /// A double-click in the controls list acts exactly like pressing Next.
    /// </summary>
    private void OnControlsListDoubleClickCommand()
    {
      OnNextCommand();
    }
  }
}
