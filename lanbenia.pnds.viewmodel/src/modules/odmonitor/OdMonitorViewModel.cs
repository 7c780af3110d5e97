/*
 * Connects an object-dictionary monitor view to the OD monitor service and keeps the view's state
 * in step with it. The constructor subscribes to the service's progress and refresh events, and
 * Dispose removes both subscriptions. Refresh events reload the grid rows, re-raise the
 * button-enable flags and update the status text. Commands let the user read values from the
 * device, dump them to a file, import a dump, compare values (optionally exporting the differences
 * as a project) and write and store values on the device. Every enable flag is computed on demand
 * from the project service's connection state and the OD service's flags, so it only changes in
 * the view when a notification is raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.od;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.controls.icon;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.modules.odmonitor;

/// <summary>
/// Provides access to OdMonitor functionality
/// </summary>
public sealed class OdMonitorViewModel : ObservableRecipient, IDisposable
{
    #region Attributes

    private int _maxProgress;
    private int _currentProgress;
    private bool _processRunning;
    private readonly IOdMonitorService _odMonitorService;
    /// <summary>
    /// These four services are resolved from the container during field initialization, before the
    /// constructor body runs; GetRequiredService throws if a registration is absent.
    /// </summary>
    private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
    private readonly IFileDialogService _fileDialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IFileDialogService>();
    private readonly IProjectService _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
    private readonly IPersistenceService _persistenceService = IocHandler.Instance.ServiceProvider.GetRequiredService<IPersistenceService>();
    private List<ControllerObject> _odSubEntries = new();
    private bool _dataLoaded;
    private string _ucStatusMessage = string.Empty;
    private IconKind _ucStatusIcon = IconKind.InformationOutline;

    #endregion

    #region Plublic methods

    public OdMonitorViewModel()
    {
        // Setting IsActive calls ObservableRecipient.OnActivated, whose default registers this
        // instance's message handlers with its Messenger.
        IsActive = true;

        // The service has to be resolved before the two subscriptions below, since they
        // dereference it.
        _odMonitorService = IocHandler.Instance.ServiceProvider.GetRequiredService<IOdMonitorService>();

        // Monitor events of OdMonitorService
        _odMonitorService.TaskProgressNotification += OdMonitorService_TaskProgressNotification;
        _odMonitorService.RefreshViewNotification += OdMonitorService_RefreshViewNotification;
    }

    #region Dispose

    /// <summary>
    /// Unsubscribing drops the service's references to this view model's handlers; without it the
    /// service keeps calling into a disposed view.
    /// </summary>
    public void Dispose()
    {
        _odMonitorService.RefreshViewNotification -= OdMonitorService_RefreshViewNotification;
        _odMonitorService.TaskProgressNotification -= OdMonitorService_TaskProgressNotification;
    }

    #endregion

    #endregion

    #region Properties

    public AsyncRelayCommand ReadOdValuesCommand => new(OnReadOdValuesCommand);
    public RelayCommand DumpOdValuesCommand => new(OnDumpOdValuesCommand);
    public AsyncRelayCommand ImportOdValuesCommand => new(OnImportOdValuesCommand);
    public AsyncRelayCommand CompareODValuesCommand => new(OnCompareODValuesCommand);
    public AsyncRelayCommand SetAndStoreOdValuesCommand => new(OnSetAndStoreOdValuesCommand);

    public bool ProcessRunning
    {
        get => _processRunning;
        set
        {
            _processRunning = value;
            OnPropertyChanged(nameof(ProcessRunning));
        }
    }

    /// <summary>
    /// Has no backing field, so its change notification comes from the CurrentProgress setter and
    /// DisplayStatusOfUC. The ProcessRunning setter does not raise it, but the progress handler
    /// always sets CurrentProgress after ProcessRunning.
    /// </summary>
    public bool IsGridVisible => !_processRunning && _dataLoaded;

    public int CurrentProgress
    {
        get => _currentProgress;
        set
        {
            _currentProgress = value;
            OnPropertyChanged(nameof(CurrentProgress));
            OnPropertyChanged(nameof(IsGridVisible));
        }
    }

    public int MaxProgress
    {
        get => _maxProgress;
        set
        {
            _maxProgress = value;
            OnPropertyChanged(nameof(MaxProgress));
        }
    }

    public string UCStatusMessage
    {
        get => _ucStatusMessage;
        set
        {
            _ucStatusMessage = value;
            OnPropertyChanged(nameof(UCStatusMessage));
        }
    }

    /// <summary>
    /// None of these flags raise notifications themselves; the view only re-reads them when the
    /// refresh handler announces them. Every flag requires a connected system and an idle service.
    /// </summary>
    public bool IsReadButtonEnabled
    {
        get => _projectService.IsCurrentSystemConnected && !_odMonitorService.IsBusy;
    }
    public bool IsDumpButtonEnabled
    {
        // Dumping additionally needs data that came from the device; an imported dump alone does
        // not enable it.
        get => (_projectService.IsCurrentSystemConnected && _odMonitorService.IsDataReadFromDevice && !_odMonitorService.IsBusy);
    }

    public bool IsImportButtonEnabled
    {
        get => _projectService.IsCurrentSystemConnected && !_odMonitorService.IsBusy;
    }

    public bool IsCompareButtonEnabled
    {
        // Comparing accepts either source: imported data or data read from the device.
        get => _projectService.IsCurrentSystemConnected
               && (_odMonitorService.IsDataImported || _odMonitorService.IsDataReadFromDevice)
               && !_odMonitorService.IsBusy;
    }

    public bool IsSetAndStoreButtonEnabled
    {
        // Writing and storing needs imported data, not values read from the device.
        get => _projectService.IsCurrentSystemConnected && _odMonitorService.IsDataImported && !_odMonitorService.IsBusy;
    }

    public List<ControllerObject> OdSubEntries
    {
        get => _odSubEntries;
        private set
        {
            _odSubEntries = value;
            OnPropertyChanged(nameof(OdSubEntries));
        }
    }

    /// <summary>
    /// Device-read data takes precedence over imported data when both flags are set. Example: with
    /// description X the text becomes Information was read from device "X"; with a blank
    /// description nothing is appended.
    /// </summary>
    private void DisplayStatusOfUC()
    {
        if (_projectService.IsCurrentSystemConnected)
        {
            if (_odMonitorService.IsDataReadFromDevice)
            {
                string message = "Information was read from device";
                if (!string.IsNullOrWhiteSpace(_odMonitorService.DataDescription))
                {
                    message += $" \"{_odMonitorService.DataDescription}\"";
                }

                _dataLoaded = true;
                UCStatusMessage = message;
            }
            else if (_odMonitorService.IsDataImported)
            {
                string message = "Information was read from dump file";
                if (!string.IsNullOrWhiteSpace(_odMonitorService.DataDescription))
                {
                    message += $" \"{_odMonitorService.DataDescription}\"";
                }

                _dataLoaded = true;
                UCStatusMessage = message;
            }
            else
            {
                UCStatusMessage = "No information was read";
                _dataLoaded = false;
                OnPropertyChanged(nameof(IsGridVisible));
            }
        }
        else
        {
            // With no connection, the loaded state is cleared whatever the service flags say,
            // which hides the grid.
            UCStatusMessage = "No device is connected";
            _dataLoaded = false;
        }

        OnPropertyChanged(nameof(IsGridVisible));
    }

    #region Communication with services

    /// <summary>
    /// When reloadTable is true, the rows are replaced with a fresh list of the service's items,
    /// excluding those marked IsPrivate. When it is false, only the button flags and the status
    /// text are refreshed.
    /// </summary>
    private void OdMonitorService_RefreshViewNotification(bool reloadTable)
    {
        if (reloadTable)
        {
            OdSubEntries = _odMonitorService.GetDeviceOdItems()
                .Where(o => o.IsPrivate == false)
                .ToList();
        }

        OnPropertyChanged(nameof(IsReadButtonEnabled));
        OnPropertyChanged(nameof(IsDumpButtonEnabled));
        OnPropertyChanged(nameof(IsImportButtonEnabled));
        OnPropertyChanged(nameof(IsCompareButtonEnabled));
        OnPropertyChanged(nameof(IsSetAndStoreButtonEnabled));
        
        DisplayStatusOfUC();
    }

    /// <summary>
    /// A value of zero starts a run and a value equal to the max ends it. Example: (0,10) sets max
    /// 10 and running; (5,10) moves the bar; (10,10) clears running. Both (3,0) and (12,10) are
    /// dropped. A run that never reports 0 keeps the previous max.
    /// </summary>
    private void OdMonitorService_TaskProgressNotification(int currentProgress, int maxProgress)
    {
        if (maxProgress == 0 || maxProgress < currentProgress)
        {
            // ignore the notification because the max can't be below the current value
            // and a max of 0 wouldn't be shown
            return;
        }

        if (currentProgress == 0)
        {
            MaxProgress = maxProgress;
            ProcessRunning = true;
        }

        if (currentProgress == maxProgress)
        {
            ProcessRunning = false;
        }

        CurrentProgress = currentProgress;
    }

    #endregion

    #region Commands

    /// <summary>
    /// Re-checks the enable flag because the command itself carries no CanExecute.
    /// </summary>
    private async Task OnReadOdValuesCommand()
    {
        if (IsReadButtonEnabled)
        {
            await _odMonitorService.ReadDeviceOdValues();
        }
    }

    /// <summary>
    /// The dump file name is the device name reported by the service, or a timestamp formatted with
    /// the resource pattern when none is found. It is then inserted into the resource file-name
    /// template, and the save dialog opens in a Dumps folder under the startup path, created if
    /// missing.
    /// </summary>
    private void OnDumpOdValuesCommand()
    {
        if (!IsDumpButtonEnabled)
            return;

        string startFolder = Application.StartupPath + "\\Dumps";
        if (!Directory.Exists(startFolder)) Directory.CreateDirectory(startFolder);

        string fileName = _odMonitorService.SearchForDeviceName();
        if (string.IsNullOrEmpty(fileName))
        {
            fileName = DateTime.Now.ToString(Resources.OdMonitorViewModel_OnDumpOdValuesCommand_yyyyMMddHHmmssffff);
        }
        fileName = string.Format(Resources.OdMonitorViewModel_OnDumpOdValuesCommand__0__Dump_txt, fileName);

        using var saveDialog = new SaveFileDialog();
        saveDialog.InitialDirectory = startFolder;
        saveDialog.FileName = fileName;
        if (saveDialog.ShowDialog() == DialogResult.OK)
        {
            try
            {
                _odMonitorService.DumpDeviceOdValues(saveDialog.FileName);
                _dialogMessageService.ShowInfo(Resources.OdMonitorViewModel_OnDumpOdValuesCommand_The_controller_memory_was_dumped_successfully_, Resources.OdMonitor_DumpCommand_Title);
            }
            catch (IOException e1)
            {
                // IOException is caught before the general Exception so that file errors get their
                // own message.
                _dialogMessageService.ShowError(string.Format(Resources.OdMonitorViewModel_OnDumpOdValuesCommand_Fail_to_save_project___0_, e1.Message), Resources.OdMonitor_DumpCommand_Title);
            }
            catch (Exception e2)
            {
                _dialogMessageService.ShowError(string.Format(Resources.OdMonitorViewModel_OnDumpOdValuesCommand_Some_problem_occurred_when_trying_to_save_project___0_, e2.Message), Resources.OdMonitor_DumpCommand_Title);
            }
        }
    }

    /// <summary>
    /// Runs with no enable check. The dialog's result is not inspected: a cancelled dialog leaves
    /// FileName empty, which ends the command here.
    /// </summary>
    private async Task OnImportOdValuesCommand()
    {
        string startFolder = Application.StartupPath + "\\Dumps";
        if (!Directory.Exists(startFolder)) Directory.CreateDirectory(startFolder);

        using var openDialog = new OpenFileDialog();
        openDialog.InitialDirectory = startFolder;
        openDialog.ShowDialog();
        string filename = openDialog.FileName;
        if (string.IsNullOrEmpty(filename))
        {
            return;
        }

        await _odMonitorService.ImportDeviceOdValues(filename);

        // Refreshes the status directly after the import, independent of any refresh event the
        // service raises.
        DisplayStatusOfUC();
    }

    /// <summary>
    /// Shows the matching message and returns false for each of the three blocking statuses; any
    /// other status allows the comparison.
    /// </summary>
    private bool IsCompareOdValid()
    {
        switch (_odMonitorService.GetCompareOdStatus())
        {
            case CompareOdStatus.CommonOd:
                _dialogMessageService.ShowInfo(Resources.OdMonitor_CompareCommand_CommonOd, Resources.OdMonitor_CompareCommand_Title);
                return false;
            case CompareOdStatus.InvalidOdFile:
                _dialogMessageService.ShowWarning(Resources.OdMonitor_CompareCommand_InvalidOdFile, Resources.OdMonitor_CompareCommand_Title);
                return false;
            case CompareOdStatus.OdFileNotForDevice:
                _dialogMessageService.ShowWarning(Resources.OdMonitor_CompareCommand_OdFileNotForDevice, Resources.OdMonitor_CompareCommand_Title);
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// The steps run in order: validity check, enable check, firmware confirmation, default-value
    /// warning, comparison, save, optional project export. Any early return skips everything after
    /// it.
    /// </summary>
    private async Task OnCompareODValuesCommand()
    {
        if (!IsCompareOdValid()) return;

        if (!IsCompareButtonEnabled)
        {
            _dialogMessageService.ShowInfo(Resources.OdMonitor_CompareCommand_NothingToCompare, Resources.OdMonitor_CompareCommand_Title);
            return;
        }

        // The deconstruction pattern matches only when the service returns a value, taken here as
        // the device and file firmware pair. The user must then confirm before comparing
        // continues.
        if (_odMonitorService.GetFirmwareMismatch() is var (devFw, fileFw))
        {
            if (!_dialogMessageService.ShowQuestion(string.Format(Resources.OdMonitor_CompareCommand_DifferentFirmware___0___1_, devFw, fileFw), Resources.OdMonitor_CompareCommand_Title))
                return;
        }


        // Missing default values only produce a warning; the comparison still runs.
        if (!_odMonitorService.HasOdDefaultValues())
        {
            _dialogMessageService.ShowWarning(Resources.OdMonitor_CompareCommand_NoOdDefaultValues, Resources.OdMonitor_CompareCommand_Title);
        }

        string fileContent = string.Empty;
        // The comparison runs on a thread-pool thread, and its text is captured through the
        // closure. An empty or null result means there are no differences.
        await Task.Run(async () => fileContent = await _odMonitorService.CompareAvailableOdValues());

        if (string.IsNullOrEmpty(fileContent))
        {
            _dialogMessageService.ShowInfo(Resources.OdMonitor_CompareCommand_NoDifferences, Resources.OdMonitor_CompareCommand_Title);
            return;
        }

        string? saveFilePath = _fileDialogService.ShowSaveFileDialog("defaultValuesDiff.txt", null);
        if (string.IsNullOrEmpty(saveFilePath))
        {
            return;
        }

        // Collapses blank lines in a single non-overlapping pass. For example, a, two newlines, b
        // becomes a, newline, b; a run of three newlines becomes two.
        string editedFileContent = fileContent.Replace(Environment.NewLine + Environment.NewLine, Environment.NewLine);
        try
        {
            await File.WriteAllTextAsync(saveFilePath, editedFileContent);
        }
        catch (Exception e1)
        {
            _dialogMessageService.ShowError(string.Format(Resources.OdMonitor_CompareCommand_FailToSaveDiff___0_, e1.Message), Resources.OdMonitor_CompareCommand_Title);
            return;
        }

        // The project is only offered after the diff file was written successfully; a write
        // failure returns before this question.
        if (_dialogMessageService.ShowQuestion(Resources.OdMonitor_CompareCommand_CreateProject_Question, Resources.OdMonitor_CompareCommand_Title))
        {
            CreateProjectFromDifferences();
        }
    }

    /// <summary>
    /// Creates project from differences
    /// </summary>
    private void CreateProjectFromDifferences()
    {
        // Builds one OdMonitorItem per reported difference, taking each item's default value and
        // missing-default flag from the service. The project is named after the current system,
        // which must be set here. A null project from ProjectCreator ends the method with no
        // message.
        var diffs = _odMonitorService.GetOdValueDifferences();

        var newProject = ProjectCreator.CreateProject(diffs.Select(odItem => new OdMonitorItem
        {
            Index = odItem.Index,
            SubIndex = odItem.SubIndex,
            DataType = odItem.DataType,
            Value = odItem.Value,
            Description = odItem.Description,
            DefaultValue = _odMonitorService.GetComparedDefaultValue(odItem),
            IsDefaultValueMissing = _odMonitorService.IsDefaultValueMissing(odItem)
        }).ToList(), "OD Monitor Differences", _projectService.CurrentSystem!.Name
        );

        if (newProject == null)
        {
            return;
        }

        string? saveFilePath = _fileDialogService.ShowSaveFileDialog("OD Monitor Differences.nprj", "Lanbenia projects|*.nprj");
        if (string.IsNullOrEmpty(saveFilePath))
        {
            return;
        }

        try
        {
            // Export failures are reported in a dialog and not rethrown, so the compare command
            // always finishes normally.
            _persistenceService.ExportToFile(newProject, saveFilePath, false);
        }
        catch (Exception e2)
        {
            _dialogMessageService.ShowError(string.Format(Resources.OdMonitorViewModel_OnCompareODValuesCommand_Fail_to_save_project___0_, e2.Message), Resources.OdMonitor_CompareCommand_Title);
        }
    }

    private async Task OnSetAndStoreOdValuesCommand()
    {
        try
        {
            // The device's own name and firmware are read live, while the values below come from
            // the loaded table rows.
            string currentDevice = _projectService.CurrentSystem!.SystemDevice.ReadString(OdAddress.ManufacturerDeviceName_x1008_x00.Index, OdAddress.ManufacturerDeviceName_x1008_x00.SubIndex);
            string currentFw = _projectService.CurrentSystem!.SystemDevice.ReadString(OdAddress.ManufacturerSoftwareVersion_x100A_x00.Index, OdAddress.ManufacturerSoftwareVersion_x100A_x00.SubIndex);

            // A row that is absent yields an empty string, which counts as a mismatch unless the
            // device value is empty too.
            string devName = _odSubEntries.FirstOrDefault(o => o.Index == OdAddress.ManufacturerDeviceName_x1008_x00.Index && o.SubIndex == OdAddress.ManufacturerDeviceName_x1008_x00.SubIndex)?.Value ?? string.Empty;
            string fwVer = _odSubEntries.FirstOrDefault(o => o.Index == OdAddress.ManufacturerSoftwareVersion_x100A_x00.Index && o.SubIndex == OdAddress.ManufacturerSoftwareVersion_x100A_x00.SubIndex)?.Value ?? string.Empty;

            // Case-insensitive comparison; firmware is only checked when the device names match,
            // so at most one confirmation is asked.
            if (string.Compare(currentDevice, devName, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                if (!_dialogMessageService.ShowQuestion(Resources.OdMonitor_SaveCommand_DifferentDevice_Caption, Resources.OdMonitor_SaveCommand_DifferentDevice_Title)) return;
            }
            else if (string.Compare(currentFw, fwVer, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                if (!_dialogMessageService.ShowQuestion(Resources.OdMonitor_SaveCommand_DifferentFw_Caption, Resources.OdMonitor_SaveCommand_DifferentFw_Title)) return;
            }

            // The fixed addresses plus every PDO address from the service form the list passed to
            // the write.
            List<OdAddress> listOfOdAddresses = new();
            listOfOdAddresses.Add(OdAddress.ErrorRegister_x1001_x00);
            listOfOdAddresses.Add(OdAddress.PredefinedErrorField_x1003_x00);
            listOfOdAddresses.Add(OdAddress.ManufacturerDeviceName_x1008_x00);
            listOfOdAddresses.Add(OdAddress.ManufacturerSoftwareVersion_x100A_x00);
            listOfOdAddresses.AddRange(_odMonitorService.AllPdoAddresses);

            // Answering no to the alignment question adds the four feedback alignment addresses to
            // the list; answering yes leaves them out.
            if (!_dialogMessageService.ShowQuestion(Resources.OdMonitor_SaveCommand_TransferAlignment_Caption, Resources.OdMonitor_SaveCommand_TransferAlignment_Title))
            {
                listOfOdAddresses.Add(OdAddress.FeedbackIncrementalABI1_Alignment_x33A0_x02);
                listOfOdAddresses.Add(OdAddress.FeedbackIncrementalABI2_Alignment_x33A1_x02);
                listOfOdAddresses.Add(OdAddress.Feedback_SSI1_Alignment_x33B0_x02);
                listOfOdAddresses.Add(OdAddress.Feedback_SSI1_Alignment_x33B1_x02);
            }

            int resUploadOd = await _odMonitorService.WriteOdValuesToDevice(listOfOdAddresses);
            // A result of zero or below ends the command without reaching the store step.
            if (resUploadOd < 1)
            {
                return;
            }

            if (!_dialogMessageService.ShowQuestion(Resources.OdMonitor_StoreCommand_Question, Resources.OdMonitor_SaveCommand_Title))
            {
                return;
            }

            // A success message appears only when the service reports true; a false result ends
            // silently. Any exception in the command shows the single error dialog.
            if (await _odMonitorService.WritePdoAndStoreOdValuesToDevice())
            {
                _dialogMessageService.ShowInfo(Resources.OdMonitor_StoreCommand_Success, Resources.OdMonitor_SaveCommand_Title);
            }
        }
        catch (Exception e)
        {
            _dialogMessageService.ShowError(string.Format(Resources.OdMonitor_SaveCommand_FailToWriteOdValues, e.Message), Resources.OdMonitor_SaveCommand_Title);
        }
    }

    #endregion

    #endregion
}
