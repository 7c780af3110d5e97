using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.service.project;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.utils;
using Serilog;
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;

namespace lanbenia.pnds.viewmodel.modules.tracelog
{
	public sealed class TraceLogViewModel : BaseErrorWarningReporterViewModel, IDisposable
	{
		#region Properties
		static readonly string _csvSeparator = ";";

		private readonly object _lockCallback = new();
		private readonly System.Timers.Timer _timer;

		private bool _isDisposed = false;
		private bool _isTaskListeningStarting = false;
		private bool _isTaskListeningStoping = false;
		private string _textForSearch = string.Empty;
		private List<LogEntry> _allLogEntries = new();

		private readonly IProjectService _projectService;
		private readonly IPnDService _pndService;
		private readonly ITraceLogService _traceLogService;

		private string _logText = string.Empty;
		public string LogText
		{
			get => _logText;
			set
			{
				_logText = value;
				OnPropertyChanged(nameof(LogText));
			}
		}
		public string TextForSearch
		{
			get => _textForSearch;
			set
			{
				_textForSearch = value;
				OnPropertyChanged(nameof(TextForSearch));
				// Filters at once, under the same lock as the timer, so the view refreshes without
				// waiting for the next tick.
				lock (_lockCallback)
				{
					FilterLogText();
				}
			}
		}
		#endregion

		#region Constructor + Destructor
		public TraceLogViewModel()
		{
			_pndService = IocHandler.Instance.ServiceProvider.GetRequiredService<IPnDService>();
			// Removing before adding keeps the handler from being attached twice to the same
			// service.
			_pndService.HardwareConnectionStateChanged -= PnDService_HardwareConnectionStateChanged;
			_pndService.HardwareConnectionStateChanged += PnDService_HardwareConnectionStateChanged;

			// Register on project close
			_projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
			_projectService.ProjectClosing -= ProjectService_ProjectClosing;
			_projectService.ProjectClosing += ProjectService_ProjectClosing;

			// Register on log events
			_traceLogService = IocHandler.Instance.ServiceProvider.GetRequiredService<ITraceLogService>();
			_traceLogService.LogItemsChanged -= TraceLogService_LogItemsChanged;
			_traceLogService.LogItemsChanged += TraceLogService_LogItemsChanged;

			// Trigger the log filtering at frequency schedule
			_timer = new System.Timers.Timer(1000);
			_timer.Elapsed += _timer_Elapsed;
			_timer.Start();
        }

		public void Dispose()
		{
			_pndService.HardwareConnectionStateChanged -= PnDService_HardwareConnectionStateChanged;
			_projectService.ProjectClosing -= ProjectService_ProjectClosing;
			_traceLogService.LogItemsChanged -= TraceLogService_LogItemsChanged;
			_traceLogService.Dispose();

			_allLogEntries = new();
			_isDisposed = true;
		}

		public override void Detach()
		{
			_timer?.Stop();
			if (_timer is not null)
			{
				_timer.Elapsed -= _timer_Elapsed;
			}

			base.Detach();
		}
		#endregion

		#region Commands
		/// <summary>
		/// Each read builds a new command object, so command state such as IsRunning is not shared
		/// between reads.
		/// </summary>
		public AsyncRelayCommand ClearAllDataEntriesCommand
			=> new(OnClearAllDataEntriesCommand);
		public AsyncRelayCommand ExportChoosedDataCommand
			=> new(OnExportChoosedDataCommand);

		private async Task OnClearAllDataEntriesCommand()
		{
			await Task.Run(() =>
			{
				lock (_lockCallback)
				{
					_allLogEntries.Clear();
				}
				WpfApplicationInvoker.Invoke(() =>
				{
					LogText = string.Empty;
				});
			}); // Call out of main thread
		}
		private async Task OnExportChoosedDataCommand()
		{
			var fileName = AskForCsvFileName();
			if (!string.IsNullOrEmpty(fileName))
			{
				// Export filtered log entries if table is filtered, else export all log entries
				if (!string.IsNullOrEmpty(TextForSearch))
				{
					await ExportFilteredEntries(fileName, textfilter: TextForSearch);
				}
				else
				{
					await ExportAllEntries(fileName);
				}
			}
		}
		#endregion

		#region ViewModel Events
		private void _timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			lock (_lockCallback)
			{
				FilterLogText();
			}
		}
		private void ProjectService_ProjectClosing()
		{
			// Both guard flags are reset so that the next connection can start and stop listening
			// again.
			if (_traceLogService.IsListeningToNanolibLogMessages)
			{
				_traceLogService.DisableNanolibListening();
				_isTaskListeningStarting = false;
				_isTaskListeningStoping = false; // Also allow stop threading again
			}
			ClearAllDataEntriesCommand.Execute(null); // Clear tracelog screen
		}
		private void PnDService_HardwareConnectionStateChanged(object sender, EventArgs e)
		{
			if (sender is IPnDService service)
			{
				if (service.IsConnected)
				{
					StartNanolibLogListening();
				}
				else
				{
					StopNanolibLogListening();
				}
			}
		}
		private void StartNanolibLogListening()
		{
			if (_projectService?.CurrentSystem?.SystemDevice is null)
			{
				return; // No system device selected
			}

			if (_traceLogService.IsListeningToNanolibLogMessages)
			{
				// End listening as all devices are disconnected that are part of the project.
				if (_projectService.AreAllSystemsDisconnected())
				{
					StopNanolibLogListening();
				}
			}
			else
			{
				// Begin listening to log messages as something new is connected
				if (_projectService.IsAnySystemConnected() == false)
				{
					return;
				}

				// Avoid having started twice
				if (_isTaskListeningStarting)
				{
					return;
				}

				_isTaskListeningStarting = true; // Forbid to started twice
				_traceLogService.EnableNanolibListening();
			}
		}
		private void StopNanolibLogListening()
		{
			if (_traceLogService.IsListeningToNanolibLogMessages == false)
			{
				return;
			}

			// Avoid having stopped twice
			if (_isTaskListeningStoping)
			{
				return;
			}

			// Once set, this flag is cleared only when the project closes; until then later stop
			// requests return early.
			_isTaskListeningStoping = true; // Forbid to stopped twice

			_traceLogService.DisableNanolibListening();
			_isTaskListeningStarting = false; // Also allow start listening again
		}
		private void TraceLogService_LogItemsChanged(Dictionary<string, string> newLogEntry)
		{
			// Make thread-safe
			lock (_lockCallback)
			{
				if (newLogEntry is not null) // New entry is added, else only cleared
				{
					var logEntry = new LogEntry
					{
						// Timestamp seems not to be the right format sometimes e.g. CiA402 Project
						Timestamp = (DateTime.TryParse(newLogEntry["Timestamp"], System.Threading.Thread.CurrentThread.CurrentUICulture, out DateTime parseResult))
							? parseResult
							: DateTime.MinValue,
						Device = newLogEntry["Device"],
						Level = newLogEntry["LogLevel"],
						Message = newLogEntry["LogMessage"],
					};

					// Order of adding items to list is from newest to oldest which means index 0 is the newest and the last index is the oldest log entry
					_allLogEntries.Insert(0, logEntry); // Lock function here is crucial to DEADLOCK avoidance
					// Keeps the list below 100,000 entries; because the check is ">=" the count
					// settles at 99,999 after each insert. Index 0 is the newest, so the oldest
					// entries fall off the end.
					while (_allLogEntries.Count >= 100_000)
					{
						_allLogEntries.RemoveAt(_allLogEntries.Count - 1); // Delete least recent log entry
					}
				}
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Callers must hold _lockCallback, because the list is also written from the log callback
		/// thread. An empty list or no matches clears the text.
		/// </summary>
		private void FilterLogText()
		{
			// Return empty string if no log entries are present
			if (_allLogEntries.Count == 0)
			{
				LogText = string.Empty;
				return;
			}

			// Filter log entries to only keep the most 100 recents based on selected text
			var filteredEntries = (string.IsNullOrEmpty(TextForSearch))
				? _allLogEntries
				: _allLogEntries.Where(x => x.Message.Contains(TextForSearch)).ToList();

			// Return empty string if search did not gave results
			if (filteredEntries.Count == 0)
			{
				LogText = string.Empty;
				return;
			}

			var sb = new StringBuilder();
			try
			{
				// Avoid always converting to list on each modification of collection; create temporary copy and work with it.
				var tmpLogEntriesCollection = filteredEntries.ToList();
				// Only the newest 100 entries are shown. With 250 matches, indices 0 to 99 are
				// rendered.
				int numberOfMaxEntries = tmpLogEntriesCollection.Count > 100 ? 100 : tmpLogEntriesCollection.Count;
				for (int index = 0; index < numberOfMaxEntries; index++)
				{
					sb.AppendLine(tmpLogEntriesCollection[index].ToString());
				}

				LogText = sb.ToString(); // Could be string.empty when nothing is found
			}
			catch (Exception ex)
			{
				Log.Error("Error retrieving logs: " + ex.Message);
			}
		}

		public async Task ExportAllEntries(string filePath)
		{
			// The export is queued on the UI dispatcher and takes the lock there, so the file is
			// written on the UI thread while callbacks wait.
			await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				// Make thread-safe
				lock (_lockCallback)
				{
					ExportNanolibLogEntries(filePath, _allLogEntries);
				}
			}));
		}

		public async Task ExportFilteredEntries(string filePath, string textfilter)
		{
			await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				// Make thread-safe
				lock (_lockCallback)
				{
					// Avoid always converting to list on each modification of collection; create temporary copy and work with it.
					var tmpLogEntriesCollection = _allLogEntries
								.Where(l => l.Message.Contains(textfilter, StringComparison.OrdinalIgnoreCase))
								.ToList();

					ExportNanolibLogEntries(filePath, tmpLogEntriesCollection);
				}
			}));
		}

		/// <summary>
		/// Export log entries to a csv file.
		/// </summary>
		/// <param name="filePath">Full file path to a .csv file.</param>
		/// <param name="logEntriesCollection">A collection of log entries to export.</param>
		/// <returns><see langword="true"/> on success, else <see langword="false"/>.</returns>
		private static bool ExportNanolibLogEntries(
			string filePath,
			List<LogEntry> logEntriesCollection)
		{
			// Basic prerequisites
			if (string.IsNullOrEmpty(filePath) || logEntriesCollection is null)
			{
				return false;
			}

			// Validate the file to export
			if (!filePath.EndsWith(".csv") ||
				!Directory.Exists(Path.GetDirectoryName(filePath))
				)
			{
				return false;
			}

			// Prepare headers
			if (logEntriesCollection.FirstOrDefault() is null)
			{
				return false;
			}

			// Do copy to file
			bool result = false;
			using FileStream createStream = File.Create(filePath);
			{
				using var writer = new StreamWriter(createStream);
				{
					// Append header
					var headerStringBuilder = new StringBuilder();
					// The header's first column is "t", while the rows put Timestamp in that
					// column. Device is never written.
					headerStringBuilder.Append("t");
					headerStringBuilder.Append($"{_csvSeparator}");
					headerStringBuilder.Append("Log Level");
					headerStringBuilder.Append($"{_csvSeparator}");
					headerStringBuilder.Append("Log Message");
					writer.WriteLine(headerStringBuilder);

					// Append values
					foreach (var logEntry in logEntriesCollection)
					{
						var valueStringBuilder = new StringBuilder();
						// Values are written raw; a message that contains ";" or a line break
						// shifts the columns of that row.
						valueStringBuilder.Append($"{logEntry.Timestamp}");
						valueStringBuilder.Append($"{_csvSeparator}");
						valueStringBuilder.Append($"{logEntry.Level}");
						valueStringBuilder.Append($"{_csvSeparator}");
						valueStringBuilder.Append($"{logEntry.Message}");

						writer.WriteLine(valueStringBuilder);
					}
				}

				result = true;
			}

			return result;
		}

		private string AskForCsvFileName(string fileExtension = "csv")
		{
			// Check & ask for file name
			switch (fileExtension)
			{
				case "csv":
				case "zip":
					break;

				default:
				return string.Empty;
			}

			return _projectService.GetSaveFileName(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
				"Comma-separated values", fileExtension, "TraceLog_" + DateTime.Now.ToString("yyyyMMddHHmm"));
		}
        #endregion

        /// <summary>
        /// This view model never reports errors or warnings to the project tree.
        /// </summary>
        public override bool HasErrors { get => false; }
        public override bool HasWarnings { get => false; }

        protected override IEnumerable<model.enums.PnDErrorType> GetProjectTreeErrors()
        {
            return new List<model.enums.PnDErrorType>();
        }

        protected override IEnumerable<model.enums.PnDWarningType> GetProjectTreeWarnings()
        {
            return new List<model.enums.PnDWarningType>();
        }
    }
}
