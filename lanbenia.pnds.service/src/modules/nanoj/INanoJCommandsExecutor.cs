using lanbenia.pnds.service.tree.moduleentries;
using System.Collections.Generic;
using System.ComponentModel;
using lanbenia.services.nanoj.model;

namespace lanbenia.pnds.service.modules.nanoj;

/// <summary>
/// Marker notification raised by a <see cref="INanoJCommandsExecutor"/> when
/// the NanoJ js2nvm binding flags a code line (error / warning / info).
/// </summary>
public delegate void NanoJCodeMarkersEventHandler(NanoJCodeMarker codeMarker);

/// <summary>
/// Console-output notification raised by a <see cref="INanoJCommandsExecutor"/>
/// when the NanoJ runtime pushes a log line back to the host.
/// </summary>
public delegate void NanoJConsoleMessagesEventHandler(NanoJConsoleMessage consoleMessage);

/// <summary>
/// Executor side of the NanoJ offline tool — owns the binary file produced
/// by the js2nvm compiler, the entry-point selected for execution, the last
/// host-mode output bytes, and the working folder used to resolve
/// <c>#include</c> directives.
/// </summary>
public interface INanoJCommandsExecutor
{
    /// <summary>
    /// Compiled NanoJ binary (.nvm) produced by the last successful
    /// <see cref="BuildApplication"/> call. Empty until first build.
    /// </summary>
    byte[] BinaryFile { get; set; }

    /// <summary>
    /// File name of <see cref="BinaryFile"/>; used by the upload pipeline
    /// when transferring to the device.
    /// </summary>
    string BinaryFileName { get; set; }

    /// <summary>Selected compiler entry point — almost always "main".</summary>
    string EntryPointName { get; set; }

    /// <summary>Last host-mode VM run output (console messages bytes).</summary>
    byte[] Output { get; set; }

    /// <summary>Project root used to resolve <c>#include</c> resources.</summary>
    string ProjectFolder { get; set; }

    /// <summary>
    /// Compiles the NanoJ application identified by <paramref name="nanoJModuleEntry"/>
    /// into <see cref="BinaryFile"/>. <paramref name="workspacePath"/> supplies
    /// the include-resolution root when <paramref name="useOfflineV2Build"/>
    /// is true (v2 uses it as the include base). For v3 builds the path is
    /// unused: v3 reaches for files through the active <see cref="TargetCapabilities"/>
    /// profile, not through an on-disk source tree.
    /// </summary>
    /// <param name="nanoJModuleEntry">App module entry to compile.</param>
    /// <param name="workspacePath">Include-resolution root for v2 builds.</param>
    /// <param name="useOfflineV2Build">
    /// True (default) → v2 compiler, recommended pipeline. False → v3 compiler;
    /// driven by the build-time Offline Object Dictionary selection (i.e.
    /// <paramref name="offlineV3Linker"/> must be populated).
    /// </param>
    /// <param name="offlineV3Linker">
    /// Linker information for the v3 path. Required when
    /// <paramref name="useOfflineV2Build"/> is false; ignored otherwise. The
    /// caller is expected to look up the per-device <see cref="TargetCapabilities"/>
    /// from the repository and call
    /// <c>NanoJV3OfflineBuilder.BuildLinkerInfo</c> with the user's OD selection
    /// before invoking this method.
    /// </param>
    /// <returns>True when the build completed without error.</returns>
    bool BuildApplication(NanoJComplexParameterModuleEntry nanoJModuleEntry, string workspacePath,
        bool useOfflineV2Build = true, LinkerInformation offlineV3Linker = null);

    /// <summary>Wizard fired when the runtime pushes a console log line.</summary>
    event NanoJConsoleMessagesEventHandler NanoJConsoleMessages;

    /// <summary>Wizard fired when the JS2NVM compiler emits a code marker.</summary>
    event NanoJCodeMarkersEventHandler NanoJCodeMarkers;

    /// <summary>Wizard fired when <see cref="BinaryFile"/> changes between builds.</summary>
    event PropertyChangedEventHandler PropertyChanged;
}
