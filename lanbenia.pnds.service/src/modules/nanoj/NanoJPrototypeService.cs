using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.core;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.parameters.complex.nanoj;
using lanbenia.pnds.service.files;
using lanbenia.pnds.service.files.objects;
using lanbenia.pnds.service.modules.nanoj.objects;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.settings;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.view.style.Themes;
using lanbenia.services.nanoj.model;
using lanbenia.services.nanoj.model.enums;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using Serilog;
using System.IO;
using System.IO.Compression;

namespace lanbenia.pnds.service.modules.nanoj
{
	/// <summary>
	/// Represents the NanoJ prototype service, responsible for managing NanoJ programs on a device.
	/// This service provides methods for building, removing, uploading, and executing NanoJ programs,
	/// as well as managing the console and markers within the NanoJ editor.
	/// </summary>
	public sealed class NanoJPrototypeService : ObservableRecipient, INanoJPrototypeService
	{
		private readonly IProjectService _projectService;
		private readonly IPnDService _pndService;
		private readonly ICloudAssetService _cloudService;
		private readonly SystemService _systemService;
		private readonly SettingsService _settingsService;
		private readonly IDialogMessage _dialogMessageService;
		private readonly NanoJCommandsExecutor _nanoJCommandsExecutor;
		private readonly INanoJDeviceCommandsService _nanoJDeviceCommandsService;
		private bool _isConnected;
		private int _busyOperations;
		private NanoJFile _openedNanoJFile;

		private const string NewLineSeparator = "\r\n";
		private const string MainMethodNanoJStr = "void user()";
		private const string IncludeWrapperStr = "#include \"wrapper.h\"";
		private const string AppSettingsMethodCall = "APP_INIT();";
		private const string AppSettingsMethodHeader = "#include \"app.h\"";

		/// <summary>
		/// The NanoJCommandsExecutor instance used to interact with NanoJ programs.
		/// </summary>
		public NanoJCommandsExecutor NanoJCommandsExecutor => _nanoJCommandsExecutor;


		/// <summary>
		/// Indicates whether the NanoJ prototype service is connected to a device or not.
		/// </summary>
		public bool IsConnected
		{
			get => _isConnected;
			private set
			{
				_isConnected = value;
				OnPropertyChanged(nameof(IsConnected));
			}
		}

		/// <summary>
		/// Indicates whether a NanoJ operation requiring the service to wait is currently running.
		/// </summary>
		public bool IsBusy => Volatile.Read(ref _busyOperations) > 0;

		/// <summary>
		/// Collection of messages displayed in the console for NanoJ.
		/// </summary>
		public List<NanoJConsoleMessage> ConsoleMessages => _consoleMessages;

		/// <summary>
		///  Collection of code markers available within the NanoJ editor.
		/// </summary>
		public List<NanoJCodeMarker> CodeMarkers => _codeMarkers;

		/// <summary>
		/// The currently opened NanoJ source code file in the editor.
		/// </summary>
		public NanoJFile OpenedNanoJFile { get => _openedNanoJFile; private set { _openedNanoJFile = value; OnPropertyChanged(nameof(OpenedNanoJFile)); } }

		/// <summary>
		/// Indicates if a NanoJ task ended with warnings.
		/// A warning is when the build succeeds but triggered some compiler warnings.
		/// </summary>
		public bool HasWarnings { get; set; }

		/// <summary>
		/// Event used for communicating with JavaScript commands related to NanoJ operations.
		/// </summary>
		public event JavaScriptCommandsEventHandler JavaScriptCommands;

		private readonly List<NanoJConsoleMessage> _consoleMessages = [];

		private readonly List<NanoJCodeMarker> _codeMarkers = new();

		/// <summary>
		/// Initializes an instance of the <see cref="NanoJPrototypeService"/> class.
		/// </summary>
		/// <param name="dialogService">The interface for dialog messages used in UI interactions.</param>
		/// <param name="cloudService">The interface for cloud services used for NanoJ examples.</param>
		public NanoJPrototypeService(IDialogMessage dialogService, ICloudAssetService cloudService)
		{
			IsActive = true;
			_dialogMessageService = dialogService;
			_cloudService = cloudService;
			_systemService = IocHandler.Instance.ServiceProvider.GetRequiredService<SystemService>();
			_settingsService = IocHandler.Instance.ServiceProvider.GetRequiredService<SettingsService>();
			_projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
			_nanoJDeviceCommandsService = IocHandler.Instance.ServiceProvider.GetRequiredService<INanoJDeviceCommandsService>();
			_pndService = IocHandler.Instance.ServiceProvider.GetRequiredService<IPnDService>();
			_pndService.HardwareConnectionStateChanged += PnDService_HardwareConnectionStateChanged;
			_nanoJCommandsExecutor = new NanoJCommandsExecutor(Log.Logger);
			_nanoJCommandsExecutor.NanoJConsoleMessages += NanoJCommandsExecutor_NanoJConsoleMessages;
			_nanoJCommandsExecutor.NanoJCodeMarkers += NanoJCommandsExecutor_NanoJCodeMarkers;
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="NanoJPrototypeService"/> instance.
		/// </summary>
		public void Dispose()
		{
			_nanoJCommandsExecutor.NanoJCodeMarkers -= NanoJCommandsExecutor_NanoJCodeMarkers;
			_nanoJCommandsExecutor.NanoJConsoleMessages -= NanoJCommandsExecutor_NanoJConsoleMessages;
			_pndService.HardwareConnectionStateChanged -= PnDService_HardwareConnectionStateChanged;
		}

		/// <summary>
		/// Handles the NanoJ console messages event and adds the message to the console.
		/// </summary>
		/// <param name="consoleMessage">The NanoJ console message.</param>
		private void NanoJCommandsExecutor_NanoJConsoleMessages(NanoJConsoleMessage consoleMessage)
		{
			AddConsoleMessageWithoutDisplayng(consoleMessage);
		}

		/// <summary>
		/// Add console message to storage collection without triggering event to UI
		/// </summary>
		/// <param name="consoleMessage"></param>
		private void AddConsoleMessageWithoutDisplayng(NanoJConsoleMessage consoleMessage)
		{
			// Messages that are null or empty are ignored so that the console collection holds
			// only displayable text.
			if (string.IsNullOrEmpty(consoleMessage?.Message))
			{
				return;
			}
			_consoleMessages.Add(consoleMessage);
		}

		/// <summary>
		/// Handles the NanoJ code markers event and adds the marker to the code.
		/// </summary>
		/// <param name="codeMarker">The NanoJ code marker.</param>
		private void NanoJCommandsExecutor_NanoJCodeMarkers(NanoJCodeMarker codeMarker)
		{
			// Markers with an empty path are dropped because they cannot be attached to any tab.
			if (!string.IsNullOrEmpty(codeMarker?.FilePath))
			{
				if (_projectService.CurrentNanoJModuleEntry != null)
				{
					// Marker paths are prefixed with the current module ID so that the editor tab
					// for that module's file can be matched; with no current module, the path is
					// kept as reported.
					codeMarker.FilePath = Path.Combine(_projectService.CurrentNanoJModuleEntry.ID.ToString(), codeMarker.FilePath);
				}
				_codeMarkers.Add(codeMarker);
			}
		}

		/// <summary>
		/// Handles the hardware connection state change event and refreshes the UI.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event argument.</param>
		private void PnDService_HardwareConnectionStateChanged(object sender, EventArgs e)
		{
			RefreshUI();
		}

		/// <summary>
		/// Refreshes the UI based on the current NanoJ module entry.
		/// </summary>
		public void RefreshUI()
		{
			if (_projectService.CurrentNanoJModuleEntry != null)
			{
				PnDSystem targetSystem = _projectService.CurrentNanoJModuleEntry.GetPnDSystem();

				if (targetSystem is { SystemDevice: not null })
				{
					// The flag is updated only when a target device exists; otherwise it keeps its
					// last value rather than reverting to false.
					IsConnected = targetSystem.SystemDevice.IsConnectedAny;
				}
			}
		}

		/// <summary>
		/// Creates a NanoJ program that can be connected to a device, but no upload is done.
		/// Each time this is called the console and markers are cleaned up.
		/// </summary>
		/// <param name="targetNanoJEntry">The target NanoJ module entry.</param>
		public void BuildNanoJ(NanoJComplexParameterModuleEntry targetNanoJEntry, bool useOfflineV2Build = true, LinkerInformation offlineV3Linker = null)
		{
			if (targetNanoJEntry == null)
			{
				return;
			}

			// Runs on the thread pool and is not awaited, so callers get no result and no
			// exceptions from the build; the outcome appears only in the console.
			Task.Run(() => RunBusyAsync(() =>
			{
				BuildNanoJMain(targetNanoJEntry, useOfflineV2Build, offlineV3Linker);
				return Task.CompletedTask;
			}));
		}

		/// <summary>
		/// Main method for creating and building NanoJ program.
		/// </summary>
		/// <param name="targetNanoJEntry"></param>
		/// <param name="useOfflineV2Build"></param>
		/// <param name="offlineV3Linker"></param>
		/// <returns></returns>
		private bool BuildNanoJMain(NanoJComplexParameterModuleEntry targetNanoJEntry, bool useOfflineV2Build = true, LinkerInformation offlineV3Linker = null)
		{
			// The console and markers are cleared first so that the executor's events for this
			// build fill empty collections, which are then shown in one pass.
			ClearConsole();
			ClearAllMarkers();

			string workspace = GetWorkspacePath();
			if (GetIsUsingExtendedFolderStructure())
			{
				try
				{
					workspace = GenerateExtendedPath(workspace, targetNanoJEntry);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error creating extended workspace path. {Exception}", ex);
					string errorText = "Could not generate extended workspace path. - " + ex.Message;
					AddConsoleMessage(errorText, NanoJConsoleMessageType.ERROR);

					return false;
				}
			}

			try
			{
				SetupBuildEnvironment(targetNanoJEntry, workspace);
			}
			catch (Exception ex)
			{
				string message = "Error during nanoJ environment setup: " + ex.Message;
				AddConsoleMessage(message, NanoJConsoleMessageType.ERROR);
				Log.Error(message);
				return false;
			}

			// The executor fills _consoleMessages and _codeMarkers through its events without
			// touching the UI, so the display calls below are needed to show the results.
			bool isSuccessfull = NanoJCommandsExecutor.BuildApplication(targetNanoJEntry, workspace, useOfflineV2Build, offlineV3Linker);
			DisplayCollectionToConsole();
			DisplayCodeMarkers();

			return isSuccessfull;
		}

		/// <summary>
		/// Generate path for extended workspace structure if enabled in settings.
		/// </summary>
		/// <param name="workspacePath"></param>
		/// <param name="nanoJModuleEntry"></param>
		private string GenerateExtendedPath(string workspacePath, NanoJComplexParameterModuleEntry nanoJModuleEntry)
		{
			// The folders are nested as workspace/project/module. Names are used unchanged, so a
			// name with invalid path characters, or one whose folder is not inside the workspace,
			// throws here, and that exception is reported by the caller.
			string projectPath = Path.Combine(workspacePath, _projectService.Project.Name);
			string nanojPath = Path.Combine(projectPath, nanoJModuleEntry.Name);
			if (!NanoJComplexParameterModuleEntry.IsPathInsideDirectory(workspacePath, nanojPath))
			{
				throw new IOException($"'{nanojPath}' is not inside the workspace.");
			}

			if (!Directory.Exists(projectPath))
			{
				Directory.CreateDirectory(projectPath);
			}

			if (!Directory.Exists(nanojPath))
			{
				Directory.CreateDirectory(nanojPath);
			}
			return nanojPath;
		}

		/// <summary>
		/// Extracts the selected NanoJ settings
		/// </summary>
		private static NanoJApplicationConfiguration GetSelectedNanoJSettings(NanoJComplexParameterModuleEntry targetNanoJEntry) =>
			targetNanoJEntry?.AllNanoJSettings?.ElementAtOrDefault((int)targetNanoJEntry.SelectedSettingsID);

		/// <summary>
		/// Setups the workspace and NanoJ settings for building
		/// </summary>
		private static bool SetupBuildEnvironment(NanoJComplexParameterModuleEntry targetNanoJEntry, string workspace)
		{
			if (targetNanoJEntry != null)
			{
				targetNanoJEntry.SetupWorkspace(workspace);
				NanoJApplicationConfiguration selectedNanoJSetting = GetSelectedNanoJSettings(targetNanoJEntry);
				if (selectedNanoJSetting != null)
				{
					string headerPath = Path.Combine(workspace, AppConfig.Paths.NanoJVariblesHeaderName);
					string cppPath = Path.Combine(workspace, AppConfig.Paths.NanoJVariblesCppName);
					// The header and source are regenerated on every build, overwriting earlier
					// copies in the workspace.
					File.WriteAllText(headerPath, selectedNanoJSetting.GenerateAppH());
					File.WriteAllText(cppPath, selectedNanoJSetting.GenerateAppCpp());
				}

				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds the NanoJ settings to the main file if includes the user() nanoj function
		/// </summary>
		public bool UseNanoJSettingsInCode(NanoJComplexParameterModuleEntry targetNanoJEntry)
		{
			if (targetNanoJEntry?.NanoJRootDirectory?.Files != null)
			{
				var mainFile = targetNanoJEntry.NanoJRootDirectory.Files.OfType<NanoJFile>()
					.FirstOrDefault(obj => obj.IsMainFile);
				if (mainFile != null && AddNanoJSettingsInMainFile(mainFile))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Adds the NanoJ settings to the main file content if includes the user() nanoj function
		/// </summary>
		private static bool AddNanoJSettingsInMainFile(NanoJFile targetNanoJFile)
		{
			if (targetNanoJFile?.Content != null)
			{
				string alteredNanoJFileContent = GetCodeForMainNanoJFile(targetNanoJFile.Content);
				if (alteredNanoJFileContent != null)
				{
					targetNanoJFile.Content = alteredNanoJFileContent;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Add methods for using nanoJ settings if main file from NanoJ project contains the user() NanoJ function.
		/// </summary>
		/// <param name="originalContent">Main file of nanoJ workspace</param>
		/// <returns>Altered main file content</returns>
		private static string GetCodeForMainNanoJFile(string originalContent)
		{
			// Runs only when user() is present and APP_INIT(); is absent, so calling it twice
			// leaves the file unchanged the second time and returns null.
			if (originalContent != null && originalContent.Contains(MainMethodNanoJStr)
				&& !originalContent.Contains(AppSettingsMethodCall))
			{
				// Splits on the line ending the content uses, CRLF or bare LF, and joins with the
				// same ending, so the file keeps its original line endings.
				string lineSeparator = originalContent.Contains(NewLineSeparator) ? NewLineSeparator : "\n";
				var lines = new List<string>(originalContent.Split(lineSeparator, StringSplitOptions.None));
				// IndexOf matches whole lines exactly, so a line with extra spaces or a trailing
				// comment is not found; -1 plus 1 inserts the app header at index 0.
				int includeWrapper = lines.IndexOf(IncludeWrapperStr);
				lines.Insert(includeWrapper + 1, AppSettingsMethodHeader);

				// Looked up after the header insert, so this index already counts the added line
				// and still points at the user() line itself.
				int indexMainNanoJ = lines.FindIndex(line => line.TrimStart().StartsWith(MainMethodNanoJStr) && !line.TrimEnd().EndsWith(";"));
				// Offset 2 skips the user() line and the line holding the opening brace; when the
				// brace sits on the user() line itself, offset 1 places the call right after it.
				int mainOffset = indexMainNanoJ >= 0 && lines[indexMainNanoJ].Contains('{') ? 1 : 2;
				lines.Insert(indexMainNanoJ + mainOffset, "\t" + AppSettingsMethodCall);

				return string.Join(lineSeparator, lines);
			}

			// Null tells the caller that nothing was changed, and the file content is left
			// untouched.
			return null;
		}

		/// <summary>
		/// Cancelling the nanoJ upload is experimental and may not work.
		/// </summary>
		public void CancelUpload()
		{
			_nanoJDeviceCommandsService.CancelUpload();
			// Upload status is reset right away, even though a transfer that has already started
			// may still be running.
			WeakReferenceMessenger.Default.Send(new NasnoJUploadStatusMessage(false));
			AddConsoleMessage("Cancelling the NanoJ upload. A transfer that has already started is completed first.", NanoJConsoleMessageType.INFO);
		}

		public Task UploadNanoJ(NanoJComplexParameterModuleEntry targetNanoJEntry)
		{
			PnDSystem targetSystem = targetNanoJEntry?.GetPnDSystem();
			// The upload is silently skipped unless the device is connected; in that case no
			// console message is written.
			if (targetSystem?.SystemDevice?.IsConnectedAny != true)
			{
				return Task.CompletedTask;
			}

			return Task.Run(() => RunWithNanoJStateAsync(targetSystem, () => BuildAndUploadAsync(targetNanoJEntry, targetSystem)));
		}

		public Task RemoveNanoJ(PnDSystem targetSystem)
		{
			targetSystem = ResolveTargetSystem(targetSystem);
			// Remove, start and stop only require a device object and do not check the connection,
			// unlike upload.
			if (targetSystem?.SystemDevice == null)
			{
				return Task.CompletedTask;
			}

			return Task.Run(() => RunWithNanoJStateAsync(targetSystem, () => RemoveProgramAsync(targetSystem)));
		}

		/// <summary>
		/// Starts the NanoJ program that is already in the device memory.
		/// </summary>
		/// <returns>Whether the start was successful</returns>
		public Task StartNanoJ(PnDSystem targetSystem)
		{
			targetSystem = ResolveTargetSystem(targetSystem);
			if (targetSystem?.SystemDevice == null)
			{
				return Task.CompletedTask;
			}

			return Task.Run(() => RunBusyAsync(() => _nanoJDeviceCommandsService.RunNanoJProgramAsync(targetSystem)));
		}

		/// <summary>
		/// Stops the NanoJ program that is already in the device memory.
		/// </summary>
		/// <returns>Whether the stop was successful</returns>
		public Task StopNanoJ(PnDSystem targetSystem)
		{
			targetSystem = ResolveTargetSystem(targetSystem);
			if (targetSystem?.SystemDevice == null)
			{
				return Task.CompletedTask;
			}

			return Task.Run(() => RunBusyAsync(() => _nanoJDeviceCommandsService.StopNanoJProgramAsync(targetSystem)));
		}

		internal Func<NanoJComplexParameterModuleEntry, bool> BuildProgram { get; set; }

		/// <summary>
		/// The given system is used only if it has a device; otherwise the system falls back to the
		/// current module's system, which may also be null.
		/// </summary>
		private PnDSystem ResolveTargetSystem(PnDSystem targetSystem) =>
			targetSystem?.SystemDevice == null ? _projectService.CurrentNanoJModuleEntry?.GetPnDSystem() : targetSystem;

		/// <summary>
		/// The system is marked NanoJProgram for the whole operation. It is reset to Unknown
		/// afterwards only if nothing else changed the state in the meantime, so a state set by the
		/// device layer during the operation is kept.
		/// </summary>
		private Task RunWithNanoJStateAsync(PnDSystem targetSystem, Func<Task> operation) =>
			RunBusyAsync(async () =>
			{
				targetSystem.State = SystemState.NanoJProgram;
				try
				{
					await operation();
				}
				finally
				{
					if (targetSystem.State == SystemState.NanoJProgram)
					{
						targetSystem.State = SystemState.Undefined;
					}
				}
			});

		/// <summary>
		/// Nested or parallel operations share one counter. IsBusy is raised only on the 0→1 and
		/// 1→0 transitions; for example, two overlapping uploads give one true and one false
		/// notification.
		/// </summary>
		private async Task RunBusyAsync(Func<Task> operation)
		{
			if (Interlocked.Increment(ref _busyOperations) == 1)
			{
				OnPropertyChanged(nameof(IsBusy));
			}

			try
			{
				await operation();
			}
			finally
			{
				// The decrement sits in finally so that an exception cannot leave the counter
				// raised and the service busy forever.
				if (Interlocked.Decrement(ref _busyOperations) == 0)
				{
					OnPropertyChanged(nameof(IsBusy));
				}
			}
		}

		private async Task BuildAndUploadAsync(NanoJComplexParameterModuleEntry targetNanoJEntry, PnDSystem pndSystem)
		{
			// A BuildProgram delegate, when set, replaces the real build entirely; otherwise the
			// full build runs with the offline V2 build and no V3 linker.
			if (!(BuildProgram?.Invoke(targetNanoJEntry) ?? BuildNanoJMain(targetNanoJEntry, true)))
			{
				AddConsoleMessage("Failed to upload NanoJ program.", NanoJConsoleMessageType.ERROR);
				return;
			}

			// The upload status goes true only after a successful build, and the finally block
			// always sends false, even on cancel or error, so the UI cannot stay stuck in the
			// uploading state.
			WeakReferenceMessenger.Default.Send(new NasnoJUploadStatusMessage(true));
			try
			{
				await _nanoJDeviceCommandsService.UploadNanoJ(NanoJCommandsExecutor.BinaryFile, pndSystem);
			}
			catch (TaskCanceledException ex)
			{
				AddConsoleMessage("NanoJ program upload was cancelled by the user.", NanoJConsoleMessageType.INFO);
				Log.Information("NanoJ program upload was cancelled by the user.");
				Log.Debug(ex, "NanoJ upload cancellation details. - {Exception}", ex);
				return;
			}
			catch (Exception e)
			{
				string exceptionMessage = "Error during nanoJ upload: " + e.Message;
				AddConsoleMessage(exceptionMessage, NanoJConsoleMessageType.ERROR);
				Log.Error(exceptionMessage);
				return;
			}
			finally
			{
				WeakReferenceMessenger.Default.Send(new NasnoJUploadStatusMessage(false));
			}

			AddConsoleMessage("NanoJ program uploaded successfully.", NanoJConsoleMessageType.INFO);

			// The device is restarted only when the reported NanoJ version equals this exact
			// value; any other version skips the restart.
			const uint NANOJ_VERSION_3 = 768;
			if (pndSystem.SystemDevice.NanoJVersion == NANOJ_VERSION_3)
			{
				try
				{
					_systemService.RestartDevice(pndSystem.SystemDevice, _projectService.CommService);
				}
				catch (Exception e)
				{
					Log.Error(e, "NanoJ V3 Upload");
				}
			}
		}

		private async Task RemoveProgramAsync(PnDSystem targetSystem)
		{
			try
			{
				await _nanoJDeviceCommandsService.RemoveNanoJAsyncRestart(targetSystem);
			}
			catch (Exception e)
			{
				string exceptionMessage = "Error during nanoJ remove: " + e.Message;
				AddConsoleMessage(exceptionMessage, NanoJConsoleMessageType.ERROR);
				Log.Error(e, "Error during nanoJ remove");
				return;
			}

			AddConsoleMessage("NanoJ program removed successfully.", NanoJConsoleMessageType.INFO);
		}

		/// <summary>
		/// Requests the source code to be opened in the editor by calling the JavaScript set tab function.
		/// </summary>
		/// <param name="nanoJFile">Selected NanoJ source code file</param>
		public void OpenSourceFileInEditor(NanoJFile nanoJFile)
		{
			if (nanoJFile != null)
			{
				string jsOpenSourceFileInTab = NanoJCommandsJavaScript.GetForJS_setTabText(nanoJFile.Content, nanoJFile.Path, "c");
				if (!string.IsNullOrEmpty(jsOpenSourceFileInTab))
				{
					JavaScriptCommands?.Invoke(jsOpenSourceFileInTab);
					OpenedNanoJFile = nanoJFile;
				}
			}
		}

		/// <summary>
		/// Adds a console message with the specified details.
		/// Displays the message in the console in the UI.
		/// </summary>
		/// <param name="messageStr">The message text.</param>
		/// <param name="messageType">The type of message (INFO, WARNING, or ERROR).</param>
		/// <param name="fileName">The name of the file associated with the message.</param>
		/// <param name="lineNumber">The code file line number of the code that triggered the message</param>
		public void AddConsoleMessage(string messageStr, NanoJConsoleMessageType messageType, string fileName = "", int lineNumber = 0)
		{
			if (string.IsNullOrEmpty(messageStr))
			{
				return;
			}

			string consoleType = messageType.ToString().ToLower();

			// Multi-line text is split on CRLF so that each line becomes its own console entry.
			// All parts share the same file name and line number; for example, "a\r\nb" gives two
			// entries.
			string[] splitMessages = messageStr.Split(NewLineSeparator, StringSplitOptions.None);
			if (splitMessages.Length >= 2)
			{
				foreach (string splitMessageStr in splitMessages)
				{
					string jsAddMessage = NanoJCommandsJavaScript.GetForJS_addMessageToConsole(splitMessageStr, consoleType);
					// An entry is stored only when a script was produced, so the stored collection
					// matches what was sent to the editor.
					if (!string.IsNullOrEmpty(jsAddMessage))
					{
						JavaScriptCommands?.Invoke(jsAddMessage);
						_consoleMessages.Add(new NanoJConsoleMessage { Message = splitMessageStr, Type = consoleType, FileName = fileName, CodeLine = lineNumber });
					}
				}
			}
			else
			{
				string jsAddMessage = NanoJCommandsJavaScript.GetForJS_addMessageToConsole(messageStr, consoleType);
				if (!string.IsNullOrEmpty(jsAddMessage))
				{
					JavaScriptCommands?.Invoke(jsAddMessage);
					_consoleMessages.Add(new NanoJConsoleMessage { Message = messageStr, Type = consoleType, FileName = fileName, CodeLine = lineNumber });
				}
			}
		}

		/// <summary>
		/// Clears the console for NanoJ.
		/// </summary>
		public void ClearConsole()
		{
			string jsClearConsole = NanoJCommandsJavaScript.GetForJS_clearConsole();
			if (!string.IsNullOrEmpty(jsClearConsole))
			{
				JavaScriptCommands?.Invoke(jsClearConsole);
				// The collection is cleared only when a clear script exists, keeping storage and
				// the shown console in step.
				_consoleMessages.Clear();
			}
		}

		/// <summary>
		/// Closes all tabs in the NanoJ editor.
		/// </summary>
		public void CloseAllTabs()
		{
			string jsCloseAllTabs = NanoJCommandsJavaScript.GetForJS_closeAllTabs();
			if (!string.IsNullOrEmpty(jsCloseAllTabs))
			{
				JavaScriptCommands?.Invoke(jsCloseAllTabs);
			}
		}

		/// <summary>
		/// Creates a new NanoJ editor by calling the JavaScript create NanoJ editor function.
		/// </summary>
		public void CreateNanoJEditor()
		{
			string jsCreateNanoJEditor = NanoJCommandsJavaScript.GetForJS_createNanoJEditor(Theme.CurrentTheme);
			if (!string.IsNullOrEmpty(jsCreateNanoJEditor))
			{
				JavaScriptCommands?.Invoke(jsCreateNanoJEditor);
			}
		}

		/// <summary>
		/// Clears all markers in the NanoJ editor.
		/// </summary>
		public void ClearAllMarkers()
		{
			string jsClearAllMarkers = NanoJCommandsJavaScript.GetForJS_clearAllMarkers();
			if (!string.IsNullOrEmpty(jsClearAllMarkers))
			{
				JavaScriptCommands?.Invoke(jsClearAllMarkers);
				// Like the console, stored markers are cleared only alongside the editor.
				CodeMarkers.Clear();
			}
		}

		/// <summary>
		/// Displays code markers for all open NanoJ files within Monaco editor.
		/// </summary>
		public void DisplayCodeMarkers()
		{
			if (_codeMarkers.Any())
			{
				string jsDisplayCodeMarkers = NanoJCommandsJavaScript.GetForJS_displayCollectionMarkersToTabs(_codeMarkers);
				if (!string.IsNullOrEmpty(jsDisplayCodeMarkers))
				{
					JavaScriptCommands?.Invoke(jsDisplayCodeMarkers);
				}
			}
		}

		/// <summary>
		/// Displays the console messages to NanoJ Monaco editor.
		/// </summary>
		public void DisplayCollectionToConsole()
		{
			string jsAddMessage = NanoJCommandsJavaScript.GetForJS_displayCollectionToConsole(_consoleMessages);
			if (!string.IsNullOrEmpty(jsAddMessage))
			{
				JavaScriptCommands?.Invoke(jsAddMessage);
			}
		}

		public string GetWorkspacePath()
		{
			string path = _settingsService[SettingsOptionKeys.NanoJWorkspace].ToString();
			// A missing configured workspace falls back to the default folder without a warning;
			// ValidateWorkspacePath is what reports the problem.
			return Directory.Exists(path) ? path : AppConfig.Paths.NanoJProjectFolderPath;
		}

		public int GetCommandExecutionDelay()
		{
			return (int)_settingsService[SettingsOptionKeys.NanoJCommandExecutionDelay];
		}

		public string ValidateWorkspacePath()
		{
			string workspace = _settingsService[SettingsOptionKeys.NanoJWorkspace].ToString();
			if (!Directory.Exists(workspace))
			{
				Log.Warning("The specified workspace path does not exist: {Path}", workspace);

				return "The specified workspace path does not exist. See Settings > NanoJ > Workspace location";
			}
			try
			{
				// A write-and-delete probe checks real write access, which an existence check
				// alone cannot confirm.
				string testPath = Path.Combine(workspace, "chkAcc.tmp");
				File.WriteAllText(testPath, "test");
				File.Delete(testPath);

				// An empty string means the path is valid; any other value is a message to show to
				// the user.
				return string.Empty;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "The specified workspace path is not writable: {Path} {Exception}", workspace, ex);

				return "The specified workspace path is not writable. See Settings > NanoJ > Workspace location";
			}
		}

		public bool GetIsUsingExtendedFolderStructure()
		{
			return (bool)_settingsService[SettingsOptionKeys.NanoJExtendedWorkspaceFolderStructure];
		}

		public async Task<List<NanoJExample>> LoadCloudExamples()
		{
			return await _cloudService.LoadNanoJExamplesList();
		}

		public async Task<bool> ImportCloudExample(NanoJExample selectedExample, bool keepExistingFiles)
		{
			if (selectedExample == null)
			{
				Log.Warning("Cannot import example files for null.");
				return false;
			}

			try
			{
				await _cloudService.LoadNanoJExampleFiles(selectedExample);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error loading NanoJ example files from the cloud. {Exception}", ex);
				_dialogMessageService.ShowError(
						"Error loading NanoJ example files from the cloud. Please try again later." + ex.Message,
						"Error loading example files");
				return false;
			}

			// The check happens after the download, so a missing module costs one fetch and
			// returns false with no dialog.
			if (_projectService.CurrentNanoJModuleEntry is not NanoJComplexParameterModuleEntry module)
			{
				return false;
			}

			// A unique file name keeps concurrent or repeated imports from colliding in the temp
			// folder.
			string tempPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.zip");
			ZipArchive archive;
			try
			{
				await File.WriteAllBytesAsync(tempPath, selectedExample.Files);
				archive = await ZipFile.OpenReadAsync(tempPath);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error extracting cloud examples zip file for '{ExampleName}'. {Exception}", selectedExample.Title, ex);
				_dialogMessageService.ShowError(
					"Error extracting cloud examples for '" + selectedExample.Title + "'. Please contract customer support if the issue persists. Error - " + ex.Message,
					"Error importing file");
				return false;
			}

			List<NanoJFile> newFiles = ExtractNanoJExampleFiles(archive, tempPath);
			// An empty list covers both an archive with no matching files and an extraction error;
			// in the error case the archive and temp file were already released.
			if (newFiles.Count == 0)
			{
				return false;
			}

			if (keepExistingFiles)
			{
				if (!KeepExistingFilesExtract(module, newFiles))
				{
					return false;
				}
			}
			else
			{
				try
				{
					RemoveOldFilesExtract(module, newFiles);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error during cloud example files copy. {Exception}", ex);
					_dialogMessageService.ShowError(
						"Error during cloud example files copy. Error - " + ex.Message,
						"Error copying files");
					return false;
				}
			}

			// The archive is disposed and the temp file deleted only on the success path; the
			// earlier false returns leave them in place.
			await archive.DisposeAsync();
			File.Delete(tempPath);

			return true;
		}

		private static void RemoveOldFilesExtract(NanoJComplexParameterModuleEntry module, List<NanoJFile> newFiles)
		{
			// The old file list is captured before new files are added, so only pre-existing files
			// are removed afterwards.
			List<NanoJFile> filesToDelete = module.NanoJRootDirectory.Files.ToList();

			bool mainSet = false;
			foreach (NanoJFile newFileToCopy in newFiles)
			{
				module.NanoJRootDirectory.AddFile(newFileToCopy);
				// The first name containing ".c" becomes the main file. This substring also
				// matches ".cpp", so the result depends on the archive's entry order.
				if (!mainSet && newFileToCopy.Name.Contains(".c"))
				{
					module.SetAsMainFile(newFileToCopy);
					mainSet = true;
				}
			}

			// Old files are removed after the new main file is set, so the module always has a
			// main file during the swap.
			foreach (NanoJFile file in filesToDelete)
			{
				module.RemoveFileNanoJ(file);
			}
		}

		private bool KeepExistingFilesExtract(NanoJComplexParameterModuleEntry module, List<NanoJFile> newFiles)
		{
			foreach (NanoJFile newFileToCopy in newFiles)
			{
				try
				{
					if (HandleOverride(module, newFileToCopy))
					{
						continue;
					}

					module.NanoJRootDirectory.AddFile(newFileToCopy);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error during cloud example files copy. {Exception}", ex);
					_dialogMessageService.ShowError(
						"Error during cloud example files copy. Error - " + ex.Message,
						"Error copying files");
					return false;
				}
			}
			return true;
		}

		private List<NanoJFile> ExtractNanoJExampleFiles(ZipArchive archive, string tempPath)
		{
			List<string> validEnding = [".txt", ".h", ".c", ".hpp", ".cpp"];
			List<NanoJFile> newFiles = new();
			foreach (ZipArchiveEntry entry in archive.Entries)
			{
				try
				{
					// Only the listed extensions are imported, and the check is case-sensitive, so
					// ".C" or ".H" entries are skipped.
					if (!validEnding.Any(entry.FullName.EndsWith))
					{
						continue;
					}

					// Only the entry's file name is kept, so folder structure is flattened and
					// same-named files from different folders become duplicates.
					NanoJFile newFileToCopy = new() { Name = entry.Name };
					using StreamReader reader = new(entry.Open());
					newFileToCopy.Content = reader.ReadToEnd();
					newFiles.Add(newFileToCopy);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error importing file '{Filename}'. Import canceled. {Exception}", entry.Name, ex);
					_dialogMessageService.ShowError(
						"Error importing file " + entry.Name + ". Please contract customer support if the issue persists. Error - " + ex.Message,
						"Error importing file");

					// Any single failed entry aborts the whole import and releases the archive
					// right here.
					archive.Dispose();
					File.Delete(tempPath);
					return new List<NanoJFile>();
				}
			}
			return newFiles;
		}

		/// <summary>
		/// Handles the file name and content overrides when importing NanoJ examples.
		/// </summary>
		/// <param name="module">The target NanoJ module entry.</param>
		/// <param name="newFile">The new NanoJ file that is imported.</param>
		/// <returns>True if it needs to skip adding the file to the directory. False otherwise.</returns>
		private bool HandleOverride(NanoJComplexParameterModuleEntry module, NanoJFile newFile)
		{
			if (module.DoesFileNameExist(newFile))
			{
				if (!AskOverrideFile(newFile.Name))
				{
					// True means the caller skips this file, which also covers a declined
					// override.
					return true;
				}

				// When replacing the main file, the new file is added and made main before the old
				// one is removed, so a main file always exists.
				if (module.GetFileFromProjectByName(newFile.Name).IsMainFile)
				{
					module.NanoJRootDirectory.AddFile(newFile);
					module.SetAsMainFile(newFile);
					// The lookup by name must return the old file at this point, which relies on
					// it still coming first after the new one was added.
					module.RemoveFileNanoJ(module.GetFileFromProjectByName(newFile.Name));

					return true;
				}

				module.RemoveFileNanoJ(module.GetFileFromProjectByName(newFile.Name));
			}

			return false;
		}

		private bool AskOverrideFile(string filename) =>
			_dialogMessageService.ShowQuestion(
				"File '" + filename + "' is already in current NanoJ project. Do you want to override the file with the one from the selected cloud example?",
				"Override file?");
	}
}
