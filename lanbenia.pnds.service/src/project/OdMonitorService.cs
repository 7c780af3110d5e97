/*
 * Keeps a cached list of object-dictionary entries for the project's current system and moves
 * their values between the device, dump text files, a default-value comparison and a store step
 * that rewrites PDO mappings before saving parameters. The cache is rebuilt from the device
 * dictionary whenever the system or its dictionary changes, and read, import, write, compare and
 * store all fill or use that same list, guarded by IsBusy and the
 * IsDataReadFromDevice/IsDataImported flags. Read, import and write walk their items one at a
 * time, each on a thread-pool task that is awaited before the next, raising progress and checking
 * a one-shot stop flag before each item. UI code is told to redraw through RefreshViewNotification
 * and TaskProgressNotification.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.od;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.techbase.filesystem;
using lanbenia.techbase.numeric;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using Serilog;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.project
{
    public sealed class OdMonitorService : CommunityToolkit.Mvvm.ComponentModel.ObservableRecipient, IOdMonitorService, IDisposable
    {
        #region Fields

        /// <summary>
        /// Both minimums are 1: a dump file needs at least one line, and at least one line matching
        /// the index/sub-index pattern, to be accepted; a read or import also needs at least one
        /// successful item to set its data flag.
        /// </summary>
        private const int Minimum_DumpFile_Lines = 1;
        private const int Minimum_DumpFile_OdItems = 1;
        /// <summary>
        /// Resolved from the container during field initialization, before the constructor body
        /// runs; used only to show import dialogs.
        /// </summary>
        private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
        private readonly IProjectService _projectService;
        /// <summary>
        /// System whose device PropertyChanged event is subscribed; replaced only in
        /// ProjectService_SystemChanged.
        /// </summary>
        private PnDSystem? _currentSystem = null;
        private bool _isBusy;
        /// <summary>
        /// One-shot stop flag: set by StopTaskInProgress while busy and cleared by the first loop
        /// step that reads it.
        /// </summary>
        private bool _requestTaskToStop = false;
        private bool _isDataImported;
        private bool _isDataReadFromDevice;
        /// <summary>
        /// One ControllerObject per dictionary sub-entry; every getter, compare and write works on
        /// this list, and read and import replace it with a fresh one before filling values.
        /// </summary>
        private List<ControllerObject> _deviceOdValues = new();
        private string _dataDescription = string.Empty;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Subscribes to the project service and then runs the system-changed handler with the
        /// current system, so the cache and device subscription exist right after construction
        /// rather than waiting for the first change event.
        /// </summary>
        public OdMonitorService()
        {
            _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
            _projectService.SystemConnectionStateChanged += ProjectService_SystemConnectionStateChanged;
            _projectService.SystemChanged += ProjectService_SystemChanged;

            ProjectService_SystemChanged(_projectService.CurrentSystem);
        }

        /// <summary>
        /// Detaches every handler attached in the constructor and in ProjectService_SystemChanged
        /// so the project service and device no longer call into this instance.
        /// </summary>
        public void Dispose()
        {
            if (_currentSystem?.SystemDevice is not null)
            {
                _currentSystem.SystemDevice.PropertyChanged -= SystemDevice_PropertyChanged;
            }
            _projectService.SystemConnectionStateChanged -= ProjectService_SystemConnectionStateChanged;
            _projectService.SystemChanged -= ProjectService_SystemChanged;
        }

        #endregion Constructor

        #region Helper functions

        /// <summary>
        /// Rebuilds the cache from the current device dictionary, flattening each entry's
        /// sub-entries in dictionary order, and resets both data flags and the description, so any
        /// earlier read or imported values are dropped. If there is no system, device, dictionary
        /// or object list, it returns without touching the cache or the flags.
        /// </summary>
        private void ClearDeviceOdValues()
        {
            if (_currentSystem?.SystemDevice?.DeviceDictionary?.Objects is null)
            {
                return;
            }

            IsDataImported = false;
            IsDataReadFromDevice = false;
            DataDescription = string.Empty;
            List<ControllerObject> filledOdValues = new();
            foreach (ObjectEntry odEntry in _currentSystem.SystemDevice.DeviceDictionary.Objects)
            {
                foreach (ObjectSubEntryBase odSubEntry in odEntry.SubEntries)
                {
                    filledOdValues.Add(new ControllerObject(odSubEntry));
                }
            }
            // The list is built locally and swapped in at the end, so readers never see a
            // half-filled cache.
            _deviceOdValues = filledOdValues;
        }

        /// <summary>
        /// Has no effect when idle, so a request made between operations cannot cancel the next
        /// one; a running loop notices it at the start of its next item.
        /// </summary>
        public void StopTaskInProgress()
        {
            if (IsBusy)
            {
                _requestTaskToStop = true;
            }
        }

        /// <summary>
        /// Consumes the flag: returns true once per request and resets it so the following
        /// operation starts unstopped.
        /// </summary>
        private bool CheckForTaskStopRequest()
        {
            if (_requestTaskToStop)
            {
                _requestTaskToStop = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared loop ending: reports 100 of 100, optionally drops loaded values (used when a read
        /// or import is stopped or aborted), redraws table and inputs, then clears IsBusy, which
        /// also redraws the inputs.
        /// </summary>
        private void EndLoopingTask(bool clearData)
        {
            NotifyTaskProgress(100, 100);
            if (clearData)
            {
                ClearDeviceOdValues();
            }
            UpdateTableAndInputUI();
            IsBusy = false;
        }

        /// <summary>
        /// Redraws only the command inputs; used for busy and connection changes where the values
        /// themselves did not change.
        /// </summary>
        private void UpdateInputUI()
        {
            RefreshViewNotification?.Invoke(false);
        }

        private void UpdateTableAndInputUI()
        {
            RefreshViewNotification?.Invoke(true);
        }

        private void NotifyTaskProgress(int progressCurrent, int progressMax)
        {
            TaskProgressNotification?.Invoke(progressCurrent, progressMax);
        }

        #endregion Helper functions

        #region Events

        /// <summary>
        /// A connection change only affects which commands are enabled, so only the inputs are
        /// redrawn.
        /// </summary>
        private void ProjectService_SystemConnectionStateChanged(PnDSystem system, SystemState state)
        {
            UpdateInputUI();
        }

        /// <summary>
        /// Stops any running loop of the old system (at its next item) and moves the
        /// PropertyChanged subscription to the new device. When the new system or its device is
        /// null, nothing is rebuilt and the previous cache and flags stay as they were.
        /// </summary>
        private void ProjectService_SystemChanged(PnDSystem? newCurrentSystem)
        {
            // Remove handling of previous system
            if (_currentSystem?.SystemDevice is not null)
            {
                StopTaskInProgress();
                _currentSystem.SystemDevice.PropertyChanged -= SystemDevice_PropertyChanged;
            }

            _currentSystem = newCurrentSystem;

            // Implement handling for new system
            if (_currentSystem?.SystemDevice is not null)
            {
                _currentSystem.SystemDevice.PropertyChanged += SystemDevice_PropertyChanged;
                ClearDeviceOdValues();
                UpdateTableAndInputUI();
            }
        }

        /// <summary>
        /// A new dictionary invalidates the cache, so it is rebuilt and the table redrawn; a
        /// connection change only redraws the inputs. Property names are compared as literal
        /// strings.
        /// </summary>
        private void SystemDevice_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DeviceDictionary")
            {
                ClearDeviceOdValues();
                UpdateTableAndInputUI();
            }
            if (e.PropertyName == "ConnectionState")
            {
                UpdateInputUI();
            }
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// The setter raises notifications only on a real change, and also redraws the inputs so
        /// commands enable or disable with the busy state.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (value != _isBusy)
                {
                    _isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                    UpdateInputUI();
                }
            }
        }

        public bool IsDataImported
        {
            get => _isDataImported;
            private set
            {
                if (value != _isDataImported)
                {
                    _isDataImported = value;
                    OnPropertyChanged(nameof(IsDataImported));
                }
            }
        }

        public bool IsDataReadFromDevice
        {
            get {
                return _isDataReadFromDevice;
            }
            private set
            {
                if (value != _isDataReadFromDevice)
                {
                    _isDataReadFromDevice = value;
                    OnPropertyChanged(nameof(IsDataReadFromDevice));
                }
            }
        }

        /// <summary>
        /// Unlike the flags, this setter notifies on every assignment, even with an unchanged
        /// value. Holds the system name after a read or the file name after an import.
        /// </summary>
        public string DataDescription
        {
            get => _dataDescription;
            private set 
            {
                _dataDescription = value; 
                OnPropertyChanged(nameof(DataDescription));
            }
        }

        #endregion Properties

        #region ODItems

        /// <summary>
        /// Returns a new list holding the same ControllerObject instances, so callers may add or
        /// remove entries without changing the cache, but setting an item's Value changes the
        /// cached item; ImportOdValue relies on this.
        /// </summary>
        public List<ControllerObject> GetDeviceOdItems()
        {
            if (_deviceOdValues is not null)
            {
                return new List<ControllerObject>(_deviceOdValues);
            }

            return new List<ControllerObject>();
        }

        /// <summary>
        /// Keeps items whose Access is ReadOnly or ReadWrite; WriteOnly items and anything else are
        /// left out, so the read loop never asks the device for them.
        /// </summary>
        public List<ControllerObject> GetReadableOdItems()
        {
            if (_deviceOdValues is not null)
            {
                return new List<ControllerObject>(_deviceOdValues)
                    .Where(obj => obj.Access == ObjectAccess.ReadOnly || obj.Access == ObjectAccess.ReadWrite)
                    .ToList();
            }
            return new List<ControllerObject>();
        }

        /// <summary>
        /// Excludes private items; the dump contains whatever values the cache currently holds,
        /// whether read, imported or just freshly rebuilt.
        /// </summary>
        public List<ControllerObject> GetOdItemsForDumpFile()
        {
            if (_deviceOdValues is not null)
            {
                return new List<ControllerObject>(_deviceOdValues)
                    .Where(obj => !obj.IsPrivate)
                    .ToList();
            }

            return [];
        }

        /// <summary>
        /// Starts from the cache without PDO mapping objects and keeps WriteOnly or ReadWrite
        /// items; with validated set, items whose Value is null, empty or whitespace are dropped
        /// too, so only values that were actually loaded get written. Private items are not removed
        /// here.
        /// </summary>
        public List<ControllerObject> GetWritableOdItems(bool validated)
        {
            if (_deviceOdValues is not null)
            {
                var filteredValues = GetWithoutAnyPdoMappingOdItems();

                if (validated)
                {
                    filteredValues = filteredValues
                        .Where(obj => (obj.Access == ObjectAccess.WriteOnly || obj.Access == ObjectAccess.ReadWrite)
                                   && !string.IsNullOrWhiteSpace(obj.Value))
                        .ToList();
                }
                else
                {
                    filteredValues = filteredValues
                        .Where(obj => obj.Access == ObjectAccess.WriteOnly
                                   || obj.Access == ObjectAccess.ReadWrite)
                        .ToList();
                }

                return filteredValues;
            }

            return new List<ControllerObject>();
        }

        /// <summary>
        /// Removes every sub-entry of the four fieldbus mapping indexes and every index whose hex
        /// text starts with 0x14, 0x16, 0x18 or 0x1A; the prefix test is a case-sensitive string
        /// comparison on IndexAsHex. These objects are written by the store routine instead of the
        /// plain write.
        /// </summary>
        private List<ControllerObject> GetWithoutAnyPdoMappingOdItems()
        {
            var result = new List<ControllerObject>();
            if (_deviceOdValues is not null)
            {
                result = _deviceOdValues.Where(
                    obj => obj.Index != OdAddress.EthernnetIPRxPDOMapping_x3501_x00.Index
                        && obj.Index != OdAddress.EthernetIPTxPDMapping_x3601_x00.Index
                        && obj.Index != OdAddress.MODBUSRxPDOMapping_x3502_x00.Index
                        && obj.Index != OdAddress.MODBUSTxPDMapping_x3602_x00.Index
                        && !obj.IndexAsHex.StartsWith("0x14")
                        && !obj.IndexAsHex.StartsWith("0x16")
                        && !obj.IndexAsHex.StartsWith("0x18")
                        && !obj.IndexAsHex.StartsWith("0x1A")).ToList();
            }

            return result;
        }

        /// <summary>
        /// Counterpart of GetWithoutAnyPdoMappingOdItems, built in five passes: first the
        /// prefix-matched entries, then each mapping index's entries from its sub-index constant
        /// upwards. The result follows the order of those passes, not the cache order.
        /// </summary>
        public List<OdAddress> AllPdoAddresses
        {
            get
            {
                List<OdAddress> result = new List<OdAddress>();
                result.AddRange(_deviceOdValues.Where(obj => obj.IndexAsHex.StartsWith("0x14") || obj.IndexAsHex.StartsWith("0x16") || obj.IndexAsHex.StartsWith("0x18") || obj.IndexAsHex.StartsWith("0x1A")).Select(c => c.ToOdAddress()));
                result.AddRange(_deviceOdValues.Where(obj => obj.Index == OdAddress.EthernnetIPRxPDOMapping_x3501_x00.Index && obj.SubIndex >= OdAddress.EthernnetIPRxPDOMapping_x3501_x00.SubIndex).Select(c => c.ToOdAddress()));
                result.AddRange(_deviceOdValues.Where(obj => obj.Index == OdAddress.EthernetIPTxPDMapping_x3601_x00.Index && obj.SubIndex >= OdAddress.EthernetIPTxPDMapping_x3601_x00.SubIndex).Select(c => c.ToOdAddress()));
                result.AddRange(_deviceOdValues.Where(obj => obj.Index == OdAddress.MODBUSRxPDOMapping_x3502_x00.Index && obj.SubIndex >= OdAddress.MODBUSRxPDOMapping_x3502_x00.SubIndex).Select(c => c.ToOdAddress()));
                result.AddRange(_deviceOdValues.Where(obj => obj.Index == OdAddress.MODBUSTxPDMapping_x3602_x00.Index && obj.SubIndex >= OdAddress.MODBUSTxPDMapping_x3602_x00.SubIndex).Select(c => c.ToOdAddress()));
                return result;
            }
        }

        /// <summary>
        /// Matches on Index only, so the first cached sub-entry of that index wins; returns its
        /// Value or an empty string when none exists.
        /// </summary>
        public string SearchForDeviceName()
        {
            if (_deviceOdValues is not null)
            {
                ControllerObject? deviceNameOd = _deviceOdValues.FirstOrDefault(obj => obj.Index == OdAddress.ManufacturerDeviceName_x1008_x00.Index);
                if (deviceNameOd is not null)
                {
                    return deviceNameOd.Value;
                }
            }

            return string.Empty;
        }

        #endregion ODItems

        #region Read OD values from device

        /// <summary>
        /// Reading needs an idle service, a cache and device, and a connected current system; any
        /// failed check makes ReadDeviceOdValues return 0 without side effects.
        /// </summary>
        private bool IsAllowedReadCommand()
        {
            if (IsBusy)
            {
                return false;
            }
            if (_deviceOdValues is null || _currentSystem?.SystemDevice is null)
            {
                return false;
            }
            if (!_projectService.IsCurrentSystemConnected)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the number of items the device read successfully, or 0 when not allowed or when
        /// the loop was stopped or hit a NullReferenceException.
        /// </summary>
        public async Task<int> ReadDeviceOdValues()
        {
            if (!IsAllowedReadCommand())
            {
                return 0;
            }
            IsBusy = true;

            int countItemsRead = await ReadOdValuesLoop();

            IsBusy = false;

            return countItemsRead;
        }

        /// <summary>
        /// Clears the cache first so no stale values survive, then reads the readable items one by
        /// one. Each item runs in its own Task.Run that is awaited before the next, so the captured
        /// counters are never touched by two tasks at once. A lambda result of true means stop: a
        /// stop request or a NullReferenceException ends the loop, clears the loaded data and
        /// returns 0, while other exceptions or false results count as failures and the loop
        /// continues.
        /// </summary>
        private async Task<int> ReadOdValuesLoop()
        {
            ClearDeviceOdValues();

            List<ControllerObject> odItemsReadable = GetReadableOdItems();

            int progressCurrent = 0;
            int progressMax = odItemsReadable.Count;
            int countItemsRead = 0;
            int countFail = 0;

            foreach (ControllerObject odValue in odItemsReadable)
            {
                if (await Task.Run(() =>
                {
                    // Progress is reported before the item is handled, so with 40 items the last
                    // report inside the loop is 39 of 40; EndLoopingTask then sends 100 of 100.
                    NotifyTaskProgress(progressCurrent, progressMax);
                    if (CheckForTaskStopRequest())
                    {
                        return true;
                    }

                    try
                    {
                        if (_projectService.ReadValueFromDevice(odValue, _currentSystem!.SystemDevice))
                        {
                            countItemsRead++;
                        }
                        else
                        {
                            countFail++;
                        }
                    }
                    catch (Exception ex)
                    {
                        countFail++;
                        if (ex is NullReferenceException)
                        {
                            return true;
                        }
                    }

                    progressCurrent++;
                    return false;
                }))
                {
                    EndLoopingTask(true);
                    return 0;
                }
            }

            // Example: 0 successful reads leaves IsDataReadFromDevice false even though the loop
            // finished, and since the clear at the start reset IsDataImported, compare stays
            // disabled.
            IsDataReadFromDevice = countItemsRead >= Minimum_DumpFile_OdItems;
            DataDescription = _projectService.CurrentSystem!.Name;
            EndLoopingTask(false);

            return countItemsRead;
        }

        #endregion Read OD values from device

        #region Dump OD Values to File

        /// <summary>
        /// Only checks busy state and a non-empty path; whether the path can be written is left to
        /// File.WriteAllLinesAsync, whose exceptions reach the caller.
        /// </summary>
        private bool IsAllowedDumpCommand(string targetFilePath)
        {
            if (IsBusy)
            {
                return false;
            }

            if (string.IsNullOrEmpty(targetFilePath))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Formats each dumpable item on a thread-pool task, awaited one at a time so the shared
        /// list is appended in cache order, and then writes all lines at once. IsBusy is reset in
        /// the finally block, so a write error still leaves the service usable. Returns the number
        /// of lines formatted; an empty cache yields an empty file and 0.
        /// </summary>
        public async Task<int> DumpDeviceOdValues(string targetFilePath)
        {
            if (!IsAllowedDumpCommand(targetFilePath))
            {
                return 0;
            }
            IsBusy = true;

            List<string> odValues = new();
            try
            {
                List<ControllerObject> odItemsForDump = GetOdItemsForDumpFile();
                foreach (ControllerObject obj in odItemsForDump)
                {
                    await Task.Run(() =>
                    {
                        odValues.Add(obj.ToDumpFormattedString());
                    });
                }

                await File.WriteAllLinesAsync(targetFilePath, odValues);
            }
            finally
            {
                IsBusy = false;
            }

            return odValues.Count;
        }

        #endregion Dump OD Values to File

        #region Import OD Values from File

        /// <summary>
        /// An unreadable file is reported to the user with a dialog before returning false; a busy
        /// service is refused silently.
        /// </summary>
        private bool IsAllowedImportCommand(string targetFilePath)
        {
            if (IsBusy)
            {
                return false;
            }

            if (!FileSystemFunctions.IsFileReadable(targetFilePath))
            {
                _dialogMessageService.ShowInfo(Properties.Resources.OdMonitor_ImportCommand_CannotRead, Properties.Resources.OdMonitor_ImportCommand_Title);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The whole file is read and checked before IsBusy is set, so an invalid file shows a
        /// dialog and returns 0 without clearing the cache. DataDescription is set to the file name
        /// after the loop in every case, including a stopped import that returned 0.
        /// </summary>
        public async Task<int> ImportDeviceOdValues(string targetFilePath)
        {
            if (!IsAllowedImportCommand(targetFilePath))
            {
                return 0;
            }

            string[] dumpFileLines = await File.ReadAllLinesAsync(targetFilePath);

            if (!IsContentInDumpFileValid(dumpFileLines))
            {
                _dialogMessageService.ShowInfo(Properties.Resources.OdMonitor_ImportCommand_InvalidContent, Properties.Resources.OdMonitor_ImportCommand_Title);
                return 0;
            }

            IsBusy = true;

            int countItemsImported = await ImportOdValuesLoop(dumpFileLines);
            DataDescription = Path.GetFileName(targetFilePath);

            IsBusy = false;

            return countItemsImported;
        }

        /// <summary>
        /// Like the read loop but fed by file lines: clears the cache, then tries each line on its
        /// own awaited task. Lines that do not match a cached object count as failures and do not
        /// stop the import; any exception, such as a regex timeout, stops it, clears the data and
        /// returns 0. IsDataImported becomes true once at least one line was applied.
        /// </summary>
        private async Task<int> ImportOdValuesLoop(string[] dumpFileLines)
        {
            ClearDeviceOdValues();

            int progressCurrent = 0;
            int progressMax = dumpFileLines.Length;
            int countItemsImported = 0;
            int countFail = 0;

            foreach (string fileLine in dumpFileLines)
            {
                if (await Task.Run(() =>
                {
                    NotifyTaskProgress(progressCurrent, progressMax);
                    if (CheckForTaskStopRequest())
                    {
                        return true;
                    }

                    try
                    {
                        string dumpFileLine = fileLine;
                        // Replace tabs with whitespaces so it complies with schema (line = 0x0000:00 = 0x0000; // variableName)
                        dumpFileLine = dumpFileLine.Replace("\t", " ");
                        if (ImportOdValue(dumpFileLine))
                        {
                            countItemsImported++;
                        }
                        else
                        {
                            countFail++;
                        }
                    }
                    catch (Exception)
                    {
                        return true;
                    }

                    progressCurrent++;
                    return false;
                }))
                {
                    EndLoopingTask(true);
                    return 0;
                }
            }

            IsDataImported = countItemsImported >= Minimum_DumpFile_OdItems;

            EndLoopingTask(false);

            return countItemsImported;
        }

        // 0xFFFE:00 = 0x0000; // variableName
        // Format: odIndex:odsubindex = value; // description
        // odIndex: 0xNUM containing max 4 4bit characters, odsubindex: 0xNUM containing max 2 4bit characters, value: 20bit Signed maximum value (2^31)
        // Index must not be out of the schema limitations in the object dictionary / controller / service interface itself
        // Empty value, natural number or hexadecimal value starting 0x
        // After the value is a ';'
        // After ';' set as many space characters as needed
        // After those space characters follow 2 slashes, these slashes indicate the beginning of a module description message until the end of the line '\r\n' / '\n' / '\r'
        private static readonly string regexDumpLineBegin = @"^(?<hasOdIndexStr>(?:0x)?[\d0-9a-fA-F]{4}):?(?<hasOdSubindexStr>(?:0x)?[\d0-9a-fA-F]{2})=";
        /// <summary>
        /// Compiled, with a 300 ms match timeout that throws RegexMatchTimeoutException. It is
        /// applied to the line with all whitespace removed: '0x2000:01 = 5; // x' becomes
        /// '0x2000:01=5;//x' and matches with index '0x2000' and sub-index '01'. The 0x prefixes
        /// and the colon are optional, so '200001=5' also matches; only the start of the line up to
        /// '=' is checked, not the value.
        /// </summary>
        private readonly Regex regexDump = new(regexDumpLineBegin, RegexOptions.Compiled, TimeSpan.FromMilliseconds(300));

        /// <summary>
        /// Null input or an empty array is rejected; otherwise at least one line must pass
        /// IsLineInDumpFileValid. Example: a file with the lines 'header' and '0x2000:01 = 5;' has
        /// one matching line and is accepted, while a file of text lines only is not.
        /// </summary>
        public bool IsContentInDumpFileValid(string[] dumpFileLines)
        {
            if (dumpFileLines == null)
            {
                return false;
            }

            // A valid dumpfile requires at least "Minimum_DumpFile_OdItems" values
            if (dumpFileLines.Length >= Minimum_DumpFile_Lines) 
            {
                if (dumpFileLines.Count(obj => IsLineInDumpFileValid(obj)) >= Minimum_DumpFile_OdItems)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Null lines are invalid rather than throwing; the two named groups succeed together or
        /// not at all, since both are required parts of the pattern.
        /// </summary>
        public bool IsLineInDumpFileValid(string dumpLine)
        {
            if (dumpLine != null)
            {
                Match matchesCheck = regexDump.Match(new string(dumpLine.Where(c => !char.IsWhiteSpace(c)).ToArray()));
                Group hasOdIndexStr = matchesCheck.Groups["hasOdIndexStr"];
                Group hasOdSubindexStr = matchesCheck.Groups["hasOdSubindexStr"];
                // OD Index has 0xNUM 4 4bit characters
                // OD Subindex has 0xNUM 2 4bit characters
                if (hasOdIndexStr.Success && hasOdSubindexStr.Success)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives both captured parts a 0x prefix and looks the object up by exact, case-sensitive
        /// string equality with IndexAsHex and SubIndexAsHex, so the line's hex spelling must match
        /// theirs. The value is then cut from the unstripped line after its first '=', e.g. ' 5; //
        /// speed' becomes '5'. Returns false when the line does not match or names no cached
        /// object.
        /// </summary>
        private bool ImportOdValue(string dumpFileLine)
        {
            Match matchesCheck = regexDump.Match(new string(dumpFileLine.Where(c => !char.IsWhiteSpace(c)).ToArray()));
            Group hasOdIndexStr = matchesCheck.Groups["hasOdIndexStr"];
            Group hasOdSubindexStr = matchesCheck.Groups["hasOdSubindexStr"];
            if (hasOdIndexStr.Success && hasOdSubindexStr.Success)
            {
                string valueOfIndex = hasOdIndexStr.Value;
                if (!valueOfIndex.StartsWith("0x"))
                {
                    valueOfIndex = $"0x{valueOfIndex}";
                }
                string valueOfSubIndex = hasOdSubindexStr.Value;
                if (!valueOfSubIndex.StartsWith("0x"))
                {
                    valueOfSubIndex = $"0x{valueOfSubIndex}";
                }

                ControllerObject? odItem = GetDeviceOdItems().FirstOrDefault(obj => obj.IndexAsHex == valueOfIndex && obj.SubIndexAsHex == valueOfSubIndex);
                if (odItem is not null)
                {
                    string[] keyValueData = dumpFileLine[(dumpFileLine.IndexOf('=') + 1)..]
                                                    .Split( // In format "value; // description"
                                                           // Key contains the OD value, value contains a module description message until the end of the line
                                                           " // ",
                                                           StringSplitOptions.None);
                    if (keyValueData.Length >= 1)
                    {
                        // Everything before the first " // " and before the ';' ending the value is
                        // taken as the value, trimmed. A line with no comment and no ';' keeps its
                        // whole remaining text.
                        string odValue = keyValueData[0].Split(';')[0].Trim();
                        odItem.Value = odValue;
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion Import OD Values from File

        #region Compare Values

        /// <summary>
        /// Compare needs an idle service and values from either a read or an import.
        /// </summary>
        private bool IsAllowedCompareCommand()
        {
            if (IsBusy)
            {
                return false;
            }

            if (!IsDataReadFromDevice && !IsDataImported)
            {
                return false;
            }

            return true; ;
        }

        /// <summary>
        /// Builds one block followed by a blank line per difference, e.g. '0x2000:0x01 default
        /// value:          0 actual value:          5 // description', with both values
        /// right-aligned in 10 characters and a note appended when the default is missing. Index
        /// and SubIndex are printed as uppercase hex of 4 and 2 digits. The returned task is
        /// already completed; all work runs synchronously.
        /// </summary>
        public async Task<string> CompareAvailableOdValues()
        {
            List<ControllerObject> odDifferences = GetOdValueDifferences();

            // Create compare string
            StringBuilder stringBuilder = new StringBuilder();
            foreach (ControllerObject odValue in odDifferences)
            {
                string differenceMessage;
                if (IsDefaultValueMissing(odValue))
                {
                    differenceMessage = " (default value not defined in OD.xml)";
                }
                else
                {
                    differenceMessage = String.Empty;
                }

                string defaultValue = GetComparedDefaultValue(odValue);
                
                stringBuilder.Append($"0x{odValue.Index:X4}:0x{odValue.SubIndex:X2} default value: {defaultValue,10} " +
                                $"actual value: {odValue.Value,10} // {odValue.Description}{differenceMessage}"
                                + Environment.NewLine + Environment.NewLine);
            }

            return await Task.FromResult(stringBuilder.ToString());
        }

        /// <summary>
        /// Only ReadWrite items are compared, as plain strings: both sides must be non-empty and
        /// differ, so '16' and '0x10' count as different. Returns an empty list when comparison is
        /// not allowed.
        /// </summary>
        public List<ControllerObject> GetOdValueDifferences()
        {
            if (!IsAllowedCompareCommand())
            {
                return new List<ControllerObject>();
            }
            List<ControllerObject> odDifferences = new();

            foreach (ControllerObject odValue in GetDeviceOdItems())
            {
                if (odValue.Access == ObjectAccess.ReadWrite)
                {
                    string odDefaultValue = GetComparedDefaultValue(odValue);
                    string odValueNew = odValue.Value;
                    if (!string.IsNullOrEmpty(odDefaultValue) && !string.IsNullOrEmpty(odValueNew) && odDefaultValue != odValueNew)
                    {
                        odDifferences.Add(odValue);
                    }
                }
            }

            return odDifferences;
        }

        /// <summary>
        /// Example: a numeric item with no default and a loaded value of '5' compares against '0'
        /// and is reported as a difference, while a non-numeric item with no default returns its
        /// empty default and is skipped by GetOdValueDifferences.
        /// </summary>
        public string GetComparedDefaultValue(ControllerObject odItem)
        {
            if (IsDefaultValueMissing(odItem))
            {
                // Set to zero, as we dont have a default value anyway.
                return "0";
            }
            return odItem.DefaultValue;
        }

        public bool IsDefaultValueMissing(ControllerObject odItem)
        {
            // Ignore missing default values in OD.XML file. Just for numeric values.
            // Reason: It's highly likely that those parameters do not have a default value,
            // since they're highly likely to be motor specific values and therefore do not
            // exist in generic OD file. 
            return String.IsNullOrEmpty(odItem.DefaultValue)
                && ValueConverter.IsNumericDataType(odItem.DataType);
        }

        public bool HasOdDefaultValues()
        {
            // Read values from OD.XML file 

            // Theoretically we would not need to check if we read OD values from
            // device, because ControllerObject already holds default value from XML.
            // But we have to use deviceDictionary here (and not odValues),
            // because we're not allowed to change the dictionary, since it was 
            // read from device.

            return _deviceOdValues.Any(obj => !string.IsNullOrEmpty(obj.DefaultValue));
        }

        /// <summary>
        /// Without a dictionary or with a non-custom one, the common OD is used and no checks run.
        /// A custom dictionary is invalid if it has no objects or if checking it throws (logged);
        /// out-of-memory is rethrown. It is reported as not fitting only when the device's product
        /// code is non-zero, the file lists at least one product code, and the device's code is not
        /// among them; a device code of 0 passes this test.
        /// </summary>
        public CompareOdStatus GetCompareOdStatus()
        {
            ISystemDevice? systemDevice = _currentSystem?.SystemDevice;
            od.ObjectDictionary? currentDictionary = systemDevice?.DeviceDictionary;
            if (currentDictionary == null || !currentDictionary.IsCustomOD)
            {
                // No special handling: Use one of the general OD file that are available.
                return CompareOdStatus.CommonOd;
            }

            // Check the selected OD.XML file for compareability:
            try
            {
                if (currentDictionary.Objects.Count == 0)
                {
                    return CompareOdStatus.InvalidOdFile;
                }

                // The selected OD.XML file should fit to connected device
                uint productCode = systemDevice!.ProductCode;
                List<uint> supportedProductCodes = currentDictionary.GetSupportedProductCodeValues();
                if (productCode != 0 && supportedProductCodes.Count > 0 && !supportedProductCodes.Contains(productCode))
                {
                    return CompareOdStatus.OdFileNotForDevice;
                }

                return CompareOdStatus.Valid;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error checking the OD File for comparing");
                return CompareOdStatus.InvalidOdFile;
            }
        }

        /// <summary>
        /// Compares the version object's default and loaded value after trimming, ignoring case;
        /// returns null when the object is missing, either side is empty, or they match, e.g.
        /// 'V1.2' and 'v1.2 ' give null, and the pair (file, device) otherwise.
        /// </summary>
        public (string FileVersion, string DeviceVersion)? GetFirmwareMismatch()
        {
            ControllerObject? versionOd = _deviceOdValues.FirstOrDefault(static obj =>
                obj.Index == OdAddress.ManufacturerSoftwareVersion_x100A_x00.Index
                && obj.SubIndex == OdAddress.ManufacturerSoftwareVersion_x100A_x00.SubIndex);

            string? defaultValue = versionOd?.DefaultValue?.Trim();
            string? deviceValue = versionOd?.Value?.Trim();
            if (string.IsNullOrEmpty(defaultValue) || string.IsNullOrEmpty(deviceValue)
                || string.Equals(defaultValue, deviceValue, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return (defaultValue, deviceValue);
        }

        #endregion Compare Values

        #region Write OD values to device

        /// <summary>
        /// Writing requires imported data in addition to the read conditions, so values just read
        /// from the device cannot be written back by themselves.
        /// </summary>
        private bool IsAllowedWriteCommand()
        {
            if (IsBusy)
            {
                return false;
            }
            if (!IsDataImported)
            {
                return false;
            }

            if (_deviceOdValues is null || _currentSystem?.SystemDevice is null)
            {
                return false;
            }
            if (!_projectService.IsCurrentSystemConnected)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes with an empty ignore list, so every validated writable item is sent.
        /// </summary>
        public async Task<int> WriteOdValuesToDevice()
        {
            return await WriteOdValuesToDevice(new());
        }

        /// <summary>
        /// Writes validated writable items minus private ones and any whose index and sub-index
        /// both appear in ignorelist; PDO mapping objects are already excluded by
        /// GetWritableOdItems. Returns the number written, or 0 when not allowed or stopped.
        /// </summary>
        public async Task<int> WriteOdValuesToDevice(List<OdAddress> ignorelist)
        {
            if (!IsAllowedWriteCommand())
            {
                return 0;
            }
            IsBusy = true;

            List<ControllerObject> odItemsWritable = GetWritableOdItems(true);
            if (odItemsWritable is not null)
            {
                odItemsWritable = odItemsWritable.Where(o => !o.IsPrivate).ToList();

                odItemsWritable.RemoveAll(obj => ignorelist.Any(ignore => ignore.Index == obj.Index && ignore.SubIndex == obj.SubIndex));
            }

            int countOdValuesWritten = await WriteOdValuesLoop(odItemsWritable!);

            IsBusy = false;

            return countOdValuesWritten;
        }

        /// <summary>
        /// Same one-item-per-task pattern as the read loop, but a stop or NullReferenceException
        /// keeps the loaded data (EndLoopingTask(false)) and returns 0. The loop does not set
        /// IsBusy itself yet clears it at the end, so each call from the store routine also reports
        /// 100% and refreshes the view.
        /// </summary>
        private async Task<int> WriteOdValuesLoop(List<ControllerObject> odItemsWritable)
        {
            int progressCurrent = 0;
            int progressMax = odItemsWritable.Count;
            int countOdValuesWritten = 0;
            int countFail = 0;

            foreach (ControllerObject odValue in odItemsWritable)
            {
                if (await Task.Run(() =>
                {
                    NotifyTaskProgress(progressCurrent, progressMax);
                    if (CheckForTaskStopRequest())
                    {
                        return true;
                    }

                    try
                    {
                        if (_projectService.WriteValueToDevice(odValue, _currentSystem!.SystemDevice))
                        {
                            countOdValuesWritten++;
                        }
                        else
                        {
                            countFail++;
                        }
                    }
                    catch (Exception ex)
                    {
                        countFail++;
                        if (ex is NullReferenceException)
                        {
                            return true;
                        }
                    }

                    progressCurrent++;
                    return false;
                }))
                {
                    EndLoopingTask(false);
                    return 0;
                }
            }

            EndLoopingTask(false);

            return countOdValuesWritten;
        }

        #endregion Write OD values to device

        #region Store OD values to device

        /// <summary>
        /// Same conditions as writing, except that busy state is not checked here.
        /// </summary>
        private bool IsAllowedStoreCommand()
        {
            if (!IsDataImported)
            {
                return false;
            }

            if (_deviceOdValues is null || _currentSystem?.SystemDevice is null)
            {
                return false;
            }
            if (!_projectService.IsCurrentSystemConnected)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the fieldbus availability word and handles one module type, with CANopen taking
        /// precedence over Ethernet and Ethernet over Modbus; if none of the three bits is set the
        /// mappings are left alone. For the Ethernet and Modbus tables each direction follows the
        /// same order: count to 0, write entries above sub-index 0, store category 2, then write
        /// the entry count. Category 1 is stored whenever the checks pass, and true is returned
        /// unless an exception is thrown.
        /// </summary>
        public async Task<bool> WritePdoAndStoreOdValuesToDevice()
        {
            if (!IsAllowedStoreCommand())
            {
                return false;
            }

            // The result of ReadObject is cast to uint before single bits are tested.
            uint fieldBusAvailabilty = (uint)_currentSystem!.SystemDevice!.ReadObject(OdAddress.FieldbusModuleAvailability_x2101_x00.Index, OdAddress.FieldbusModuleAvailability_x2101_x00.SubIndex);
            bool hasCanOpenFieldbusModuleAvailable = BinaryConvertor.GetBit(fieldBusAvailabilty, 3);
            bool hasEthernetModuleAvailable = BinaryConvertor.GetBit(fieldBusAvailabilty, 18);
            bool hasModbusModuleAvailable = BinaryConvertor.GetBit(fieldBusAvailabilty, 16);

            if (hasCanOpenFieldbusModuleAvailable)
            {
                WriteCanOpenPdoSettings();
            }
            else
            {
                if (hasEthernetModuleAvailable)
                {
                    // Clear object 0x3501:00 
                    _currentSystem.SystemDevice.WriteObject(OdAddress.EthernnetIPRxPDOMapping_x3501_x00.Index, OdAddress.EthernnetIPRxPDOMapping_x3501_x00.SubIndex, 0);

                    // Write objects 0x3501:0X-0xXX
                    List<ControllerObject> pdoRxEthernet = _deviceOdValues.Where(obj => obj.Index == OdAddress.EthernnetIPRxPDOMapping_x3501_x00.Index && obj.SubIndex > OdAddress.EthernnetIPRxPDOMapping_x3501_x00.SubIndex).ToList();
                    // The number written is discarded; the count written afterwards is the number
                    // of cached entries in this list, regardless of how many writes succeeded.
                    _ = await WriteOdValuesLoop(pdoRxEthernet);

                    // Store 2: Fieldbus
                    _currentSystem.SystemDevice.StoreParametersByCategory(2);

                    // Write Object 0x3501:00 with number of changed objects
                    _currentSystem.SystemDevice.WriteObject(OdAddress.EthernnetIPRxPDOMapping_x3501_x00.Index, OdAddress.EthernnetIPRxPDOMapping_x3501_x00.SubIndex, pdoRxEthernet.Count);

                    // Clear object 0x3601:00 
                    _currentSystem.SystemDevice.WriteObject(OdAddress.EthernetIPTxPDMapping_x3601_x00.Index, OdAddress.EthernetIPTxPDMapping_x3601_x00.SubIndex, 0);

                    // Write objects 0x3601:0X-0xXX
                    List<ControllerObject> pdoTxEthernet = _deviceOdValues.Where(obj => obj.Index == OdAddress.EthernetIPTxPDMapping_x3601_x00.Index && obj.SubIndex > OdAddress.EthernetIPTxPDMapping_x3601_x00.SubIndex).ToList();
                    _ = await WriteOdValuesLoop(pdoTxEthernet);

                    // Store 2: Fieldbus
                    _currentSystem.SystemDevice.StoreParametersByCategory(2);

                    // Write Object 0x3601:00 with number of changed objects
                    _currentSystem.SystemDevice.WriteObject(OdAddress.EthernetIPTxPDMapping_x3601_x00.Index, OdAddress.EthernetIPTxPDMapping_x3601_x00.SubIndex, pdoTxEthernet.Count);
                }
                else if (hasModbusModuleAvailable)
                {
                    // Clear object 0x3502:00 
                    _currentSystem.SystemDevice.WriteObject(OdAddress.MODBUSRxPDOMapping_x3502_x00.Index, OdAddress.MODBUSRxPDOMapping_x3502_x00.SubIndex, 0);

                    // Write objects 0x3502:0X-0xXX
                    List<ControllerObject> pdoTxEthernet = _deviceOdValues.Where(obj => obj.Index == OdAddress.MODBUSRxPDOMapping_x3502_x00.Index && obj.SubIndex > OdAddress.MODBUSRxPDOMapping_x3502_x00.SubIndex).ToList();
                    // As in the Ethernet branch, the count written after storing is this list's
                    // size, not the number of successful writes.
                    _ = await WriteOdValuesLoop(pdoTxEthernet);

                    // Store 2: Fieldbus
                    _currentSystem.SystemDevice.StoreParametersByCategory(2);

                    // Write Object 0x3502:00 with number of changed objects
                    _currentSystem.SystemDevice.WriteObject(OdAddress.MODBUSRxPDOMapping_x3502_x00.Index, OdAddress.MODBUSRxPDOMapping_x3502_x00.SubIndex, pdoTxEthernet.Count);

                    // Clear object 0x3602:00 
                    _currentSystem.SystemDevice.WriteObject(OdAddress.MODBUSTxPDMapping_x3602_x00.Index, OdAddress.MODBUSTxPDMapping_x3602_x00.SubIndex, 0);

                    // Write objects 0x3602:0X-0xXX
                    List<ControllerObject> pdoRxEthernet = _deviceOdValues.Where(obj => obj.Index == OdAddress.MODBUSTxPDMapping_x3602_x00.Index && obj.SubIndex > OdAddress.MODBUSTxPDMapping_x3602_x00.SubIndex).ToList();
                    _ = await WriteOdValuesLoop(pdoRxEthernet);

                    // Store 2: Fieldbus
                    _currentSystem.SystemDevice.StoreParametersByCategory(2);

                    // Write Object 0x3602:00 with number of changed objects
                    _currentSystem.SystemDevice.WriteObject(OdAddress.MODBUSTxPDMapping_x3602_x00.Index, OdAddress.MODBUSTxPDMapping_x3602_x00.SubIndex, pdoRxEthernet.Count);
                }
                // else Do not alter PDO settings if fieldbus module not available
            }

            // Store 1: All parameters
            _currentSystem.SystemDevice.StoreParametersByCategory(1);

            return true;
        }

        /// <summary>
        /// CANopen path: invalidate all receive and transmit PDOs, copy mappings and communication
        /// parameters from the cache, then store category 2.
        /// </summary>
        private void WriteCanOpenPdoSettings()
        {
            ClearCanOpenPdoSettings(_currentSystem!.SystemDevice);
            TransferCanOpenPdoSettings(_currentSystem.SystemDevice);

            _currentSystem.SystemDevice.StoreParametersByCategory(2);
        }

        /// <summary>
        /// For each of the 8 receive (0x1400+n) and 8 transmit (0x1800+n) communication objects,
        /// reads sub-index 1 and sets bit 31 by OR-ing int.MinValue, e.g. 0x00000201 becomes
        /// 0x80000201; in CANopen that bit marks the PDO as not valid, which lets its mapping be
        /// rewritten.
        /// </summary>
        private static void ClearCanOpenPdoSettings(ISystemDevice systemDevice)
        {
            for (ushort pdoNr = 0; pdoNr < 8; pdoNr++)
            {
                ushort index = (ushort)(OdAddress.ReceivePDO1CommunicationParameter_x1400_x00.Index + pdoNr);
                int rpdoCommunicationValid = (int)systemDevice.ReadObject(index, 1);
                rpdoCommunicationValid |= int.MinValue;
                systemDevice.WriteObjectEx(index, 1, rpdoCommunicationValid);
            }

            for (ushort pdoNr = 0; pdoNr < 8; pdoNr++)
            {
                ushort index = (ushort)(OdAddress.TransmitPDO1CommunicationParameter_x1800_x00.Index + pdoNr);
                int tpdoCommunicationValid = (int)systemDevice.ReadObject(index, 1);
                tpdoCommunicationValid |= int.MinValue;
                systemDevice.WriteObjectEx(index, 1, tpdoCommunicationValid);
            }
        }

        /// <summary>
        /// Only PDOs whose mapping count could be taken from the cache get their communication
        /// parameters copied; sub-index 1 is written last, so the invalid flag set earlier is
        /// replaced by the cached value only after the other parameters are in place. Transmit PDOs
        /// copy sub-indexes 2 and 1 only.
        /// </summary>
        private void TransferCanOpenPdoSettings(ISystemDevice systemDevice)
        {
            for (ushort pdoNr = 0; pdoNr < 8; pdoNr++)
            {
                ushort index = (ushort)(OdAddress.ReceivePDO1CommunicationParameter_x1400_x00.Index + pdoNr);
                if (ReMapPdo(systemDevice, index))
                {
                    TransferValueIfAvailable(systemDevice, index, 2);
                    TransferValueIfAvailable(systemDevice, index, 3);
                    TransferValueIfAvailable(systemDevice, index, 5);
                    TransferValueIfAvailable(systemDevice, index, 6);
                    TransferValueIfAvailable(systemDevice, index, 1);
                }
            }

            for (ushort pdoNr = 0; pdoNr < 8; pdoNr++)
            {
                ushort index = (ushort)(OdAddress.TransmitPDO1CommunicationParameter_x1800_x00.Index + pdoNr);
                if (ReMapPdo(systemDevice, index))
                {
                    TransferValueIfAvailable(systemDevice, index, 2);
                    TransferValueIfAvailable(systemDevice, index, 1);
                }
            }
        }

        /// <summary>
        /// Returns null when the item is missing or its Value is not a decimal integer for
        /// long.TryParse, e.g. a '0x'-prefixed hex text or an empty value; callers treat such
        /// entries as absent.
        /// </summary>
        private static long? ExtractLongValue(List<ControllerObject> odItems, ushort index, byte subindex)
        {
            ControllerObject? controllerObject = odItems.FirstOrDefault(obj => obj.Index == index && obj.SubIndex == subindex);

            if (controllerObject is not null && long.TryParse(controllerObject.Value, out long odValue))
            {
                return odValue;
            }

            return null;
        }

        /// <summary>
        /// Skips the write entirely when the cache has no parseable value, leaving the device's
        /// current value in place.
        /// </summary>
        private void TransferValueIfAvailable(ISystemDevice systemDevice, ushort index, byte subindex)
        {
            long? value = ExtractLongValue(_deviceOdValues, index, subindex);
            if (value.HasValue)
            {
                systemDevice.WriteObjectEx(index, subindex, value.Value);
            }
        }

        /// <summary>
        /// Copy RxPDO 1 Mapping to 1600:00 Receive PDO 1 Mapping
        /// Copy TxPDO 1 Mapping to 1A00:00 Transmit PDO 1 Mapping
        /// </summary>
        private bool ReMapPdo(ISystemDevice systemDevice, ushort index)
        {
            // 0x1400 + 0x200 = 0x1600
            // 0x1800 + 0x200 = 0x1A00
            ushort mappingIndex = (ushort)(index + 0x200); 

            // Write zero MappedObjects count in sub-index 0
            systemDevice.WriteObjectEx(mappingIndex, 0, 0);

            // Zeroing the count first is the CANopen sequence for changing a mapping. Example:
            // cache 0x1600:00 = 2 with a decimal 0x1600:01 and no 0x1600:02 writes sub 1 from the
            // cache, sub 2 as 0, subs 3 to 8 as 0, then count 2. Only sub-indexes 1 to 8 are
            // written, while the count is written back as cached. Without a parseable count
            // nothing else is written, the mapping keeps count 0, and false is returned.
            long? mappedObjectsCountNonZero = ExtractLongValue(_deviceOdValues, mappingIndex, 0);
            if (mappedObjectsCountNonZero.HasValue)
            {
                for (byte mappedObjectNr = 0; mappedObjectNr < 8; mappedObjectNr++)
                {
                    if (mappedObjectNr < mappedObjectsCountNonZero)
                    {
                        long? mappedObject = ExtractLongValue(_deviceOdValues, mappingIndex, (byte)(mappedObjectNr + 1));
                        if (mappedObject.HasValue)
                        {
                            systemDevice.WriteObjectEx(mappingIndex, (byte)(mappedObjectNr + 1), mappedObject.Value);
                        }
                        else
                        {
                            systemDevice.WriteObjectEx(mappingIndex, (byte)(mappedObjectNr + 1), 0);
                        }
                    }
                    else
                    {
                        // Clear mapped objects that are left
                        systemDevice.WriteObjectEx(mappingIndex, (byte)(mappedObjectNr + 1), 0);
                    }
                }

                // Written last so the device gets the restored count only after every entry is in
                // place.
                systemDevice.WriteObjectEx(mappingIndex, 0, mappedObjectsCountNonZero.Value);
                return true;
            }
            else
            {
                // Log a message for users not knowing why PDO mapping is not done.
                Log.Debug("Dump does not contain CANOpen PDO mapping information");
            }
            return false;
        }

        #endregion Store OD values to device

        /// <summary>
        /// Argument true asks subscribers to redraw the value table and the inputs, false only the
        /// inputs.
        /// </summary>
        public event RefreshOdMonitorEventHandler? RefreshViewNotification;

        /// <summary>
        /// Raised with (current, max) before each loop item from the thread-pool task handling it,
        /// and with (100, 100) when a loop ends.
        /// </summary>
        public event TaskProgressOdMonitorEventHandler? TaskProgressNotification;
    }
}
