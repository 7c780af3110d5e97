/*
 * Runs a NanoJ build for a module entry, online or offline, and turns the result into console
 * messages and code markers. BuildApplication picks a linker configuration from the device's NanoJ
 * version or from the offline flags. It then calls the builder while the CommandExecuted handler
 * gathers the executed command lines into _currentCommandList for the log. Each compiler message
 * is split into lines for NanoJConsoleMessages, and PrepareNanoJCodeMarkers passes errors, or all
 * messages if there are none, through ExtractDataFromBuildMessage to NanoJCodeMarkers. On success
 * the .usr output is loaded into BinaryFile and the UI's compiled-program flag is set.
 */
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.core;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.od;
using lanbenia.pnds.model.parameters.complex.nanoj;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.service.ui;
using lanbenia.services.nanoj;
using lanbenia.services.nanoj.model;
using lanbenia.services.nanoj.model.enums;
using lanbenia.wpfbase.ioc;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace lanbenia.pnds.service.modules.nanoj;

public class NanoJCommandsExecutor : INanoJCommandsExecutor, INotifyPropertyChanged
{
    private string entryPointName;
    private string binaryFileName;
    /// <summary>
    /// Marks where the description starts in a compiler message; ExtractDataFromBuildMessage keeps
    /// only the text after its last occurrence.
    /// </summary>
    private const string SearchErrors = "error:";
    private const string SearchWarnings = "warning:";
    /// <summary>
    /// Collects the command lines the builder reports during one build; it is cleared before each
    /// build and written to the log after it.
    /// </summary>
    private string _currentCommandList = string.Empty;

    private byte[] output;
    private byte[] binaryFile;
    private readonly IProjectService _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
    /// <summary>
    /// Appends each reported command line with a newline, so the whole list can be logged as one
    /// block.
    /// </summary>
    private void NanoJBuilder_CommandExecuted(object sender, string e)
    {
        _currentCommandList += e + Environment.NewLine;
    }

    private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
    {
        // Reads the delegate once, so the null check and the call use the same handler even if
        // subscribers change on another thread.
        PropertyChangedEventHandler handler = Volatile.Read(ref PropertyChanged);
        handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event NanoJConsoleMessagesEventHandler NanoJConsoleMessages;

    public event NanoJCodeMarkersEventHandler NanoJCodeMarkers;

    public NanoJCommandsExecutor(Serilog.ILogger logger)
    {
    }


    /// <summary>
    /// These property setters raise PropertyChanged on every assignment, even when the value is
    /// unchanged.
    /// </summary>
    public byte[] Output
    {
        get { return output; }
        set
        {
            output = value;
            NotifyPropertyChanged("Output");
        }
    }

    public byte[] BinaryFile
    {
        get { return binaryFile; }
        set
        {
            binaryFile = value;
            NotifyPropertyChanged("BinaryFile");
        }
    }

    public string EntryPointName
    {
        get { return entryPointName; }
        set
        {
            entryPointName = value;
            NotifyPropertyChanged("EntryPointName");
        }
    }

    public string BinaryFileName
    {
        get { return binaryFileName; }
        set
        {
            binaryFileName = value;
            NotifyPropertyChanged("BinaryFileName");
        }
    }

    public string ProjectFolder { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool BuildApplication(NanoJComplexParameterModuleEntry nanoJModuleEntry, string workspacePath, bool useOfflineV2Build = true, LinkerInformation offlineV3Linker = null)
    {

        // Stays true unless the connected device reports version 0x300. While it is true a console
        // message is shown and the device's memory bounds are not read.
        bool showOfflineBuildMessage = true;

        try
        {

            PnDSystem system = _projectService.CurrentSystem;

            string message = string.Empty;

            // Starts as a default linker configuration; only the v3 paths change its version or
            // replace it.
            var offlineLinker = new LinkerInformation();
            if (system.SystemDevice.ConnectionState == Nlc.DeviceConnectionStateInfo.Connected)
            {
                system.SystemDevice.ReadNanoJVersion();

                // Only 0x300 selects a v3 linker. 0x00, 0x200 and any other value keep the default
                // linker and only set the message shown on the console.
                switch (system.SystemDevice.NanoJVersion)
                {
                    case 0x00:
                        message = lanbenia.pnds.service.Properties.Resources.NanoJCommandsExecutor_BuildApplication_Legacy_Message_OD_0x2303_0x01_not_found_;
                        break;

                    case 0x200:
                        message = lanbenia.pnds.service.Properties.Resources.NanoJCommandsExecutor_BuildApplication_Legacy_Message_OD_0x2303_0x01_is_0x200_;
                        break;

                    case 0x300:
                        showOfflineBuildMessage = false;
                        offlineLinker.Version = lanbenia.services.nanoj.model.enums.Version._v3;
                        break;

                    default:
                        message = String.Format(Properties.Resources.NanoJCommandsExecutor_BuildApplication_Legacy_Message_Unknown_nanoJ_version, system.SystemDevice.NanoJVersion);
                        break;
                }
            }
            else
            {
                // Offline, the flag chooses the build. True keeps the default linker; false uses
                // the caller's linker with its version forced to v3, keeping whatever memory
                // bounds the caller set, since none are read from a device here.
                if (useOfflineV2Build)
                {
                    message = "Offline build. NanoJ build version: V2";
                }
                else
                {
                    message = "Offline build. NanoJ build version: V3";

                    offlineLinker = offlineV3Linker;
                    offlineLinker.Version = lanbenia.services.nanoj.model.enums.Version._v3;
                }
            }

            if (showOfflineBuildMessage)
            {
                var consoleMessage = new NanoJConsoleMessage() { Message = message };
                NanoJConsoleMessages?.Invoke(consoleMessage);
            }
            else
            {
                // For a v3 device the flash and RAM start and end objects are read from the device
                // into the linker that is passed to the build.
                offlineLinker.FlashStart = (uint)system.SystemDevice.ReadObject(OdAddress.NanoJFlashStart_x2303_x02.Index,   OdAddress.NanoJFlashStart_x2303_x02.SubIndex);
                offlineLinker.FlashEnd   = (uint)system.SystemDevice.ReadObject(OdAddress.NanoJFlashEnd_x2303_x03.Index,     OdAddress.NanoJFlashEnd_x2303_x03.SubIndex);
                offlineLinker.RamStart   = (uint)system.SystemDevice.ReadObject(OdAddress.NanoJRamStart_x2303_x04.Index,     OdAddress.NanoJRamStart_x2303_x04.SubIndex);
                offlineLinker.RamEnd     = (uint)system.SystemDevice.ReadObject(OdAddress.NanoJRamEnd_x2303_x05.Index,       OdAddress.NanoJRamEnd_x2303_x05.SubIndex);
            }

            UIControlService ui = IocHandler.Instance.ServiceProvider.GetRequiredService<UIControlService>();
            // Cleared before building, so that a failed build, or an exception thrown after this
            // point, leaves it false.
            ui.HaveCompiledNanoJProgram = false;


            NanoJBuilder builder = IocHandler.Instance.ServiceProvider.GetRequiredService<NanoJBuilder>();

            // Output from console commands (like path to linker, defines,...)
            _currentCommandList = string.Empty;
            // The handler is subscribed only around Build and removed right after Build returns.
            builder.CommandExecuted += NanoJBuilder_CommandExecuted;

            // Use the generic build function
            INanoJPrototypeService nanojPrototypeService = IocHandler.Instance.ServiceProvider.GetRequiredService<INanoJPrototypeService>();
            // Builds the paths from the workspace folder, the configured NanoJ root, the main file
            // inside the workspace and an output name made from the main file name and the module
            // version. For example, main file "main.cpp" and version 2 give "main.cpp V2.usr".
            var pathInfo = new NanoJPaths(workspacePath,
                    AppConfig.Paths.NanoJRootFolderPath,
                                Path.Combine(workspacePath, ((NanoJItemIde)nanoJModuleEntry.MainFile).Name),
                                ((NanoJItemIde)nanoJModuleEntry.MainFile).Name + " V" + nanoJModuleEntry.Version + ".usr");

            BuildResult result = builder.Build(pathInfo, offlineLinker, nanojPrototypeService.GetCommandExecutionDelay(), null);
            builder.CommandExecuted -= NanoJBuilder_CommandExecuted;

            // Write the executed command lines to application log
            Serilog.Log.Information(_currentCommandList);

            // Loop all compiler messages
            foreach (var message1 in result.Messages)
            {
                // We have too seperate the message in every single line
                string[] messageParts = message1.Message.Split([Environment.NewLine], StringSplitOptions.None);
                // Each line becomes its own console message with the same lowercase type and, when
                // a location exists, the same file and line.
                foreach (var part in messageParts)
                {
                    var consoleMessage = new NanoJConsoleMessage() { Message = part.Trim(), Type = message1.Type.ToString().ToLower() };

                    if (message1.Location != null)
                    {
                        // Messages located in generated mapping files are attributed to the
                        // module's main file; all others show only the file name, without folders.
                        if (message1.Location.FilePath.Contains(@"\gen\mappings\"))
                        {
                            consoleMessage.FileName = ((NanoJItemIde)nanoJModuleEntry.MainFile).Name;
                        }
                        else
                        {
                            consoleMessage.FileName = Path.GetFileName(message1.Location.FilePath);
                        }
                        consoleMessage.CodeLine = message1.Location.Line;
                    }

                    NanoJConsoleMessages?.Invoke(consoleMessage);
                }
            }

            // BinaryFileName receives the full .usr path, not just the file name.
            if (result.Status == BuildStatus.SUCCESS)
            {
                BinaryFile = File.ReadAllBytes(result.Paths.UsrFilePath);
                BinaryFileName = result.Paths.UsrFilePath;
            }

            // Code markers are raised on success as well as on failure, so warnings or
            // informational messages can still be marked after a successful build.
            if (result.Status == BuildStatus.SUCCESS)
            {
                ui.HaveCompiledNanoJProgram = true;

                PrepareNanoJCodeMarkers(result, nanoJModuleEntry);

                return true;
            }

            ui.HaveCompiledNanoJProgram = false;

            PrepareNanoJCodeMarkers(result, nanoJModuleEntry);

            return false;
        }
        catch (Exception ex)
        {
            // Any exception, whether from reading the device, building or reading the output, is
            // shown as a console message and logged, and the method then returns false.
            var consoleMessage = new NanoJConsoleMessage() { Message = ex.Message };
            NanoJConsoleMessages?.Invoke(consoleMessage);

            Serilog.Log.Error(ex.StackTrace, Properties.Resources.NanoJCommandsExecutor_BuildApplication_NanoJ_build_error);
        }

        return false;
    }

    /// <summary>
    /// Prefers errors: if any message is an ERROR, only errors become markers; otherwise every
    /// message is tried. For example, two warnings and one error yield a single marker for the
    /// error. A null result or message list raises nothing.
    /// </summary>
    private void PrepareNanoJCodeMarkers(BuildResult buildResult, NanoJComplexParameterModuleEntry nanoJModuleEntry)
    {
        if (buildResult?.Messages != null)
        {
            var buildMessages = buildResult.Messages.Where(obj => obj.Type == NanoJConsoleMessageType.ERROR);
            if (buildMessages.Any())
            {
                foreach (var item in buildMessages)
                {
                    ExtractDataFromBuildMessage(item,nanoJModuleEntry);
                }
            }
            else
            {
                foreach (var buildMessage in buildResult.Messages)
                {
                    ExtractDataFromBuildMessage(buildMessage,nanoJModuleEntry);
                }
            }
        }
    }

    /// <summary>
    /// Raises one code marker for a located message and returns true. Messages without a location,
    /// and warnings of the form "OD … not found.", return false and raise no marker.
    /// </summary>
    private bool ExtractDataFromBuildMessage(BuildMessage buildMessage, NanoJComplexParameterModuleEntry nanoJModuleEntry)
    {
        string searchPhrase;
        // Any type other than WARNING, including informational messages, is searched with the
        // error phrase.
        if (buildMessage.Type == NanoJConsoleMessageType.WARNING)
        {
            searchPhrase = SearchWarnings;
        }
        else
        {
            searchPhrase = SearchErrors;
        }
        if (buildMessage.Location != null)
        {
            string fileName;
            if (buildMessage.Location.FilePath.Contains(@"\gen\mappings\"))
            {
                fileName = ((NanoJItemIde)nanoJModuleEntry.MainFile).Name;
            }
            else
            {
                fileName = Path.GetFileName(buildMessage.Location.FilePath);
            }

            int lineNumber = buildMessage.Location.Line;
            string errorMessage;
            if (buildMessage.Message.Contains(searchPhrase))
            {
                // Keeps the first line and takes the trimmed text after the last occurrence of the
                // phrase. For example, "a.c:5: error: x undeclared" followed by a note line
                // becomes "x undeclared".
                errorMessage = buildMessage.Message.Split([Environment.NewLine], StringSplitOptions.None)[0].Split(searchPhrase, StringSplitOptions.None).Last().Trim();
            }
            else
            {
                errorMessage = buildMessage.Message;
            }
            // The test runs on the extracted text, so the file and line prefix before "warning:"
            // does not stop the match.
            if (buildMessage.Type == NanoJConsoleMessageType.WARNING && errorMessage.StartsWith("OD ", StringComparison.Ordinal) && errorMessage.EndsWith(" not found.", StringComparison.Ordinal))
            {
                return false;
            }
            var codeMarker = new NanoJCodeMarker
            {
                CodeLine = lineNumber,
                FilePath = fileName,
                Message = errorMessage,
                Type = buildMessage.Type.ToString().ToLower()
            };
            NanoJCodeMarkers?.Invoke(codeMarker);

            return true;
        }
        else
        {
            return false;
        }
    }
}
