using lanbenia.pnds.model.od;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.tree;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.project;

/// <summary>
/// Service that links the <see cref="OdMonitorViewModel" />
/// viewmodel with the <see cref="OdMonitorView" /> view,
/// while also handling the validation of access to the Object Dictionary,
/// and management of pre-defined and custom watchlists.
/// </summary>
public interface IOdMonitorService : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// True if the DataImporter is being used.
    /// </summary>
    bool IsBusy { get; }
    /// <summary>
    /// true if watchlist is Default (hardcoded) list, false if it has been loaded from file.
    /// </summary>
    bool IsDataImported { get; }

    /// <summary>
    /// true if watchlist has been accessed from device, false if it has been loaded from file or Default (hardcoded) list.
    /// </summary>
    bool IsDataReadFromDevice { get; }
    /// <summary>
    /// Name of source of the data in the monitor view, displayed in the view.
    /// "Firmware Defaults" for imported file, "Actual Device" for data read from device.
    /// </summary>
    string DataDescription { get; }

    /// <summary>
    /// Monitor service notifies its view about refresh is needed.
    /// </summary>
    event RefreshOdMonitorEventHandler RefreshViewNotification;

    /// <summary>
    /// Returns a collection of all OD elements in the database
    /// </summary>
    /// <returns>List of all available values from the database.</returns>
    List<ControllerObject> GetDeviceOdItems();

    /// <summary>
    /// Returns a collection of addresses to all PDOs available in the PDO mapping module entry.
    /// </summary>
    /// <value>The PDO mapping addresses.</value>
    List<OdAddress> AllPdoAddresses { get; }

    /// <summary>
    /// Returns a collection of all readable OD items.
    /// Goes through the database and finds all value of the OD elements with readable access type,
    /// and returns them to the caller.
    /// </summary>
    /// <returns>List of all found readable values from the database.</returns>
    List<ControllerObject> GetReadableOdItems();

    /// <summary>
    /// Reads the device OD from the device, accesses thie device and reads all readable OD elements
    /// from the database, making the read out values available to the caller.
    /// </summary>
    /// <returns>Number of bytes read from the controller.</returns>
    Task<int> ReadDeviceOdValues();

    /// <summary>
    /// Returns a collection of all readable OD items for a dump, excluding timestamps.
    /// For a dump file, to be usable in data comparisons, timestamps
    /// that would all be saved into the file with the time and date of the dump.
    /// </summary>
    /// <returns>List of all found readable values from the database.</returns>
    List<ControllerObject> GetOdItemsForDumpFile();

    /// <summary>
    /// Reads the device OD from the device, accesses thie device and reads all readable OD elements
    /// from the database, and then saves them to a dump file
    /// </summary>
    /// <returns>number of bytes read</returns>
    Task<int> DumpDeviceOdValues(string targetFilePath);

    /// <summary>
    /// Scans the dump file to display the currently connected device name.
    /// </summary>
    /// <returns>Returns the name of the device found in the imported file.</returns>
    /// <exception cref="InvalidOperationException">When the connected device name is missing.</exception>
    string SearchForDeviceName();

    /// <summary>
    /// Clears the <see cref="PnDProjectDataStructureHelper.Data">data</see> from the <see cref="IDataAccessService">data access layer.</see>
    /// Then imports values from a PDO Dump file and adds them
    /// to the database as Scan-values.
    /// If successful with refreshing <see cref="tree.PnDSystem.SystemDataItem.OdValues">bindable collection</see> from Scan then returns 0.
    /// </summary>
    /// <returns>0 if successful or 1 if the import results in an empty list, which means that the specific PDO address is not supported in this device configuration.</returns>
    /// <exception cref="IOException">Thrown when dump file does not exist or is empty.</exception>
    /// <exception cref="InvalidOperationException">When the PDO dump file does not match the device type or firmware version.</exception>
    Task<int> ImportDeviceOdValues(string targetFilePath);

    /// <summary>
    /// Verifies that the program is able to interpret and handle the PDO dump file.
    /// Scans the first third of the lines for devicename and deviceId, firmware version, the latter two optional.
    /// Then it attempts to match device name and revision.
    /// </summary>
    /// <param name="dumpFileLines">Array with all lines of the selected file.</param>
    /// <returns>True if the file is valid, false if it cannot be compared with currently selected device.</returns>
    bool IsContentInDumpFileValid(string[] dumpFileLines);

    /// <summary>
    /// Verifies that the line of the dump file is valid.
    /// </summary>
    /// <param name="dumpLine">Line to check.</param>
    /// <returns>True if the line is valid, false if is does not follow the proper format.</returns>
    bool IsLineInDumpFileValid(string dumpLine);

    /// <summary>
    /// Verifies that the opened dump file has the same name as the device.
    /// Verifies that there is a default value available for each available OD element with such access.
    /// </summary>
    Task<string> CompareAvailableOdValues();

    /// <summary>
    /// Returns a list of all OD items available in the list of available OD items,
    /// for which the actual value recorded form the device is different from
    /// the default value recorded from the imported PDO Dump file.
    /// </summary>
    /// <returns>List of the differences.</returns>
    List<ControllerObject> GetOdValueDifferences();

    /// <summary>
    /// Returns a formatted default value for the given OD item.
    /// </summary>
    /// <returns>Default value of an OD item, formatted provided by user.</returns>
    string GetComparedDefaultValue(ControllerObject odItem);

    /// <summary>
    /// Returns false if the opened dump file for compare contained a value,
    /// otherwise returns true.
    /// </summary>
    /// <returns>False if value is listed in the dump file; otherwise it returns true.</returns>
    bool IsDefaultValueMissing(ControllerObject odItem);

    /// <summary>
    /// Returns true if getter operation got values for all items listed in the opened dump file.
    /// </summary>
    bool HasOdDefaultValues();

    /// <summary>
    /// Returns a status for value comparison operation.
    /// </summary>
    CompareOdStatus GetCompareOdStatus();

    /// <summary>When <see cref="GetCompareOdStatus"/> is <c>OdFileNotForDevice</c>, returns
    /// the file's vs device's firmware version strings; otherwise <c>null</c>.</summary>
    (string FileVersion, string DeviceVersion)? GetFirmwareMismatch();

    /// <summary>
    /// Returns a collection of all writable OD items.
    /// Goes through the database and finds all value of the OD elements with writable access type,
    /// and returns them to the caller.
    /// </summary>
    /// <returns>List of all found writable values from the database, minus rejected if the caller wants to validate them.</returns>
    List<ControllerObject> GetWritableOdItems( bool validated );

    /// <summary>
    /// Writes all applicable values of the device OD to the connected device.
    /// Excludes all OD elements that are listed in PDO mapping address list.
    /// </summary>
    /// <returns>Number of bytes written to the device.</returns>
    Task<int> WriteOdValuesToDevice();

    /// <summary>
    /// Writes to the device OD the list of provided OD items.
    /// Excludes all OD elements that are listed in PDO mapping address list.
    /// </summary>
    /// <param name="ignorelist">List of ODs that should not be written.</param>
    /// <returns>Number of bytes written to the device.</returns>
    Task<int> WriteOdValuesToDevice(List<OdAddress> ignorelist);

    /// <summary>
    /// Writes all applicable values of the device OD to the connected device.
    /// Excludes all OD elements that are listed in PDO mapping address list.
    /// </summary>
    /// <returns>Number of nonzero bytes that were sent to the device.</returns>
    Task<bool> WritePdoAndStoreOdValuesToDevice();

    /// <summary>
    /// Notifies its consumer (<c>OdMonitorViewModel</c>) of the progress of a long-running
    /// monitor operation (read/write/dump/import/compare). Use this instead of using
    /// <c>AppMessagingCenter</c> directly from the service layer.
    /// </summary>
    event TaskProgressOdMonitorEventHandler TaskProgressNotification;

    /// <summary>
    /// Cooperatively cancels the in-progress OD task (read/write/import/compare).
    /// The token is observed between OD items, so an in-flight call finishes before the
    /// task stops. Safe to call when nothing is running — the next task is unaffected
    /// once its DataImporter has been constructed.
    /// </summary>
    void StopTaskInProgress();
}
