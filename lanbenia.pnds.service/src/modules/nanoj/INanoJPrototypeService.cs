using lanbenia.pnds.model.parameters.complex.nanoj;
using lanbenia.pnds.service.files.objects;
using lanbenia.pnds.service.tree.moduleentries;
using System.Collections.Generic;
using System.ComponentModel;
using lanbenia.pnds.service.tree;
using lanbenia.services.nanoj.model;

namespace lanbenia.pnds.service.modules.nanoj;

/// <summary>Payload broadcast through <see cref="INanoJPrototypeService.JavaScriptCommands"/>.</summary>
public delegate void JavaScriptCommandsEventHandler(string safeCommand);

/// <summary>
/// Runs the NanoJ build, upload and run cycle, and holds the console messages and code markers.
/// Dispose it to release what it holds.
/// </summary>
public interface INanoJPrototypeService : IDisposable, INotifyPropertyChanged
{
    /// <summary>
    /// True while a build, upload or device command is running; callers should hold back new
    /// commands until it clears.
    /// </summary>
    bool IsBusy { get; }
    /// <summary>
    /// Settable, so the view can reset the flag after the user has seen the warnings.
    /// </summary>
    bool HasWarnings { get; set; }
    /// <summary>
    /// Whether a device is connected; upload, remove, start and stop need one.
    /// </summary>
    bool IsConnected { get; }

    /// <summary>Performs NanoJ build and transfer commands.</summary>
    NanoJCommandsExecutor NanoJCommandsExecutor { get; }

    /// <summary>Output messages from the Console.</summary>
    List<NanoJConsoleMessage> ConsoleMessages { get; }

    /// <summary>Collection of CodeMarkers.</summary>
    List<NanoJCodeMarker> CodeMarkers { get; }

    /// <summary>Currently open .c file.</summary>
    NanoJFile OpenedNanoJFile { get; }

    /// <summary>Refresh the UI.</summary>
    void RefreshUI();

    /// <summary>Triggers the process of building or compiling the NanoJ project using the specified configuration entry.</summary>
    /// <param name="targetNanoJEntry">The module that contains the settings, source files, defines, etc, for the device.</param>
    /// <param name="useOfflineV2Build">True if we are using the recommended pipeline.</param>
    /// <param name="offlineV3Linker">
    /// Linker information for the v3 offline build path. Required when
    /// <paramref name="useOfflineV2Build"/> is false (i.e. a device that
    /// advertises <see cref="TargetCapabilities.UsesNanoJv3"/>). Selection of
    /// the active .h file is governed by the build-time Offline Object
    /// Dictionary settings — see <c>NanoJV3OfflineBuilder.BuildLinkerInfo</c>.
    /// </param>
    void BuildNanoJ(NanoJComplexParameterModuleEntry targetNanoJEntry, bool useOfflineV2Build = true, LinkerInformation offlineV3Linker = null);

    /// <summary>Upload a built NanoJ binary file.</summary>
    System.Threading.Tasks.Task UploadNanoJ(NanoJComplexParameterModuleEntry targetNanoJEntry);

    /// <summary>Cancel the Upload of a NanoJ binary file.</summary>
    void CancelUpload();

    /// <summary>Remove the NanoJ application from the device.</summary>
    System.Threading.Tasks.Task RemoveNanoJ(PnDSystem targetSystem);

    /// <summary>Start the stored NanoJ file.</summary>
    System.Threading.Tasks.Task StartNanoJ(PnDSystem targetSystem);

    /// <summary>Stop the stored NanoJ file.</summary>
    System.Threading.Tasks.Task StopNanoJ(PnDSystem targetSystem);

    /// <summary>Opens the source file in the text editor.</summary>
    void OpenSourceFileInEditor(NanoJFile nanoJFile);

    /// <summary>Adds a console message to the list of messages.</summary>
    void AddConsoleMessage(string message, services.nanoj.model.enums.NanoJConsoleMessageType messageType, string fileName = "", int lineNumber = 0);

    /// <summary>Clears all console messages.</summary>
    void ClearConsole();

    /// <summary>Clears all code markers.</summary>
    void ClearAllMarkers();

    /// <summary>Closes all open tabs in the editor.</summary>
    void CloseAllTabs();

    /// <summary>Creates the NanoJ editor.</summary>
    void CreateNanoJEditor();

    /// <summary>Displays the list of messages in the text editor.</summary>
    void DisplayCodeMarkers();

    /// <summary>Displays the list of messages in the output log.</summary>
    void DisplayCollectionToConsole();

    /// <summary>Checks if the NanoJ settings should be used in the code to write the correct value in the correct index and sub-index.</summary>
    bool UseNanoJSettingsInCode(NanoJComplexParameterModuleEntry targetNanoJEntry);

    /// <summary>
    /// For control from JavaScript only.
    /// Broadcasts every (sanitised) JavaScript-issued command so UI consumers
    /// can render a live feed of what the process is doing.
    /// </summary>
    event JavaScriptCommandsEventHandler JavaScriptCommands;

    /// <summary>Returns the correct Directory Path.</summary>
    string GetWorkspacePath();

    /// <summary>Returns the Directory Path that is used for the NanoJ Workspace.</summary>
    string ValidateWorkspacePath();

    /// <summary>
    /// Returns the user-configured command-execution delay in milliseconds.
    /// </summary>
    int GetCommandExecutionDelay();

    /// <summary>
    /// Returns true when the extended folder structure is enabled for NanoJ code files.
    /// </summary>
    bool GetIsUsingExtendedFolderStructure();

    // ---- Cloud examples ---- //

    /// <summary>
    /// Fetches all NanoJ examples from the Lanbenia cloud and returned as
    /// <see cref="NanoJExample"/>.
    /// </summary>
    /// <returns>A list of all cloud examples.</returns>
    Task<List<NanoJExample>> LoadCloudExamples();

    /// <summary>
    /// Imports a single example from the selected cloud example to the lacal drive.
    /// </summary>
    /// <param name="selectedExample">The selected cloud example to import.</param>
    /// <param name="keepExistingFiles">If true, skip files that already exist locally; otherwise overwrite.</param>
    /// <returns>True when the import completed successfully; otherwise false.</returns>
    Task<bool> ImportCloudExample(NanoJExample selectedExample, bool keepExistingFiles);
}
