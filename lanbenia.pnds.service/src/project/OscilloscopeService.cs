/*
 * Runs the project's oscilloscopes and samples the active one. ActivateOscilloscope or
 * ToggleOscilloscope picks the active entry. Start then groups that entry's enabled channels by
 * system and gives each system a SystemSamplingContext tagged with a fresh session number; it
 * configures every context first and activates them only afterwards. Running changes raised by the
 * contexts move the state from Started to Running. Once no context runs any more, Stop empties the
 * shared context list under the lock, deactivates and disposes each context, and detaches it from
 * its systems. Adding, pasting, importing and removing oscilloscopes go through the project
 * service and mark the project changed.
 */
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.wpfbase.ioc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace lanbenia.pnds.service.project
{
    /// <summary>
    /// Keeps the project's oscilloscopes and runs the active one: a start gives each system of its
    /// enabled channels a sampling context, configured and activated on the system's device; the
    /// oscilloscope counts as running while any context runs, and stops when none does.
    /// </summary>
    public class OscilloscopeService : IOscilloscopeService
    {
        private readonly IProjectService _projectService;
        /// <summary>
        /// The contexts of the current run, one per system; an empty list means nothing is
        /// sampling. Guarded by _lock, because context events read it while Start or Stop may be
        /// changing it.
        /// </summary>
        private readonly List<SystemSamplingContext> _contexts = new();
        private readonly object _lock = new();
        /// <summary>
        /// Backing field for OscilloscopeState. Writes go through the property so that listeners
        /// hear each change; Context_PropertyChanged reads the field directly.
        /// </summary>
        private OscilloscopeServiceState _state = OscilloscopeServiceState.Inactive;
        private OscilloscopeSettingsDataEntry _activeOscilloscope;
        /// <summary>
        /// Counts starts: every context of one start gets the same number, and the next start gets
        /// a number one higher.
        /// </summary>
        private ulong _samplingSession;

        public OscilloscopeService(IProjectService projectService)
        {
            _projectService = projectService;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event OscilloscopeStoppingHandler OscilloscopeStopping;
        public event OscilloscopeStoppedHandler OscilloscopeStopped;
        public event OscilloscopeStoppingHandler OscilloscopeStarting;
        public event OscilloscopeStoppedHandler OscilloscopeStarted;

        public OscilloscopeServiceState OscilloscopeState
        {
            get => _state;
            private set
            {
                // PropertyChanged is raised only when the value really differs, so setting the
                // same state twice stays silent.
                if (_state != value)
                {
                    _state = value;
                    OnPropertyChanged();
                }
            }
        }

        public OscilloscopeSettingsDataEntry ActiveOscilloscope
        {
            get => _activeOscilloscope;
            private set
            {
                // Both notifications are raised even when the same entry is set again, because
                // OscilloscopeOverlap is derived from the entry.
                _activeOscilloscope = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(OscilloscopeOverlap));
            }
        }

        /// <summary>
        /// The active oscilloscope's overlap cast to a byte; 0 when no oscilloscope is active.
        /// </summary>
        public byte OscilloscopeOverlap => (byte)(_activeOscilloscope?.Overlap ?? 0);

        /// <summary>
        /// True when the oscilloscope has enabled channels and every system they belong to has a
        /// device connected in firmware mode.
        /// </summary>
        public bool IsConnectionEstablished(OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry)
        {
            // A null entry or null channel list becomes an empty list, so the result is false
            // rather than an exception.
            List<OscilloscopeChannelDataEntry> channels = oscilloscopeSettingsDataEntry?.EnabledChannels?.ToList() ?? new();
            return channels.Count > 0 && channels.All(c => c.ChannelSystem?.SystemDevice?.IsConnectedFirmware == true);
        }

        public void ActivateOscilloscope(OscilloscopeSettingsDataEntry oscilloscope)
        {
            // A different entry ends the current run first, so the old oscilloscope's contexts
            // never run beside the new one's.
            if (!ReferenceEquals(_activeOscilloscope, oscilloscope))
            {
                Stop();
                ActiveOscilloscope = oscilloscope;
            }

            // The state is set only while nothing samples: re-activating the running entry keeps
            // its Started or Running state.
            if (_contexts.Count == 0)
            {
                OscilloscopeState = oscilloscope == null ? OscilloscopeServiceState.Inactive : OscilloscopeServiceState.Ready;
            }
        }

        public void DeactivateOscilloscope()
        {
            Stop();
            ActiveOscilloscope = null;
            OscilloscopeState = OscilloscopeServiceState.Inactive;
        }

        /// <summary>
        /// Stops the oscilloscope if it runs, else makes it the active one and starts it.
        /// </summary>
        public void ToggleOscilloscope(OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry)
        {
            // A run counts only for the active entry. Toggling another entry falls through, and
            // ActivateOscilloscope stops the old run before this one starts.
            if (_contexts.Count > 0 && ReferenceEquals(_activeOscilloscope, oscilloscopeSettingsDataEntry))
            {
                Stop();
                return;
            }

            ActivateOscilloscope(oscilloscopeSettingsDataEntry);
            Start();
        }

        private void Start()
        {
            OscilloscopeStarting?.Invoke();
            OscilloscopeState = OscilloscopeServiceState.Activating;
            try
            {
                lock (_lock)
                {
                    // Each run gets a new session number, shared by all of its contexts.
                    _samplingSession++;
                    // One group per system. For example, channels 1 and 2 on system A and channel
                    // 3 on system B give two contexts: A with two channels, B with one.
                    foreach (IGrouping<PnDSystem, OscilloscopeChannelDataEntry> systemChannels in _activeOscilloscope.EnabledChannels.GroupBy(c => c.ChannelSystem))
                    {
                        var context = new SystemSamplingContext(_samplingSession);
                        context.PropertyChanged += Context_PropertyChanged;
                        // The context is added before Configure, so a Configure that throws still
                        // leaves it in the list for Stop to deactivate and dispose.
                        _contexts.Add(context);
                        context.Configure(systemChannels);
                    }

                    // Activation waits until every system is configured, so a configuration error
                    // stops the run before any context has been activated.
                    _contexts.ForEach(c => c.Activate());
                }
            }
            catch
            {
                // Stop tears down whatever contexts were already made, then the exception goes on
                // to the caller.
                Stop();
                throw;
            }

            // Only Started here; the move to Running comes later from the contexts' own Running
            // changes.
            OscilloscopeState = OscilloscopeServiceState.Started;
            OscilloscopeStarted?.Invoke();
        }

        private void Context_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property of a context leave the service state alone.
            if (e.PropertyName != nameof(ISystemSamplingContext.Running))
            {
                return;
            }

            bool anyRunning;
            lock (_lock)
            {
                anyRunning = _contexts.Any(c => c.Running);
            }

            // One running context is enough. With two contexts and one of them stopped, the state
            // stays Running.
            if (anyRunning)
            {
                OscilloscopeState = OscilloscopeServiceState.Running;
            }
            else if (_state == OscilloscopeServiceState.Running)
            {
                // Stops only after the state had reached Running, so contexts that have not begun
                // yet right after Start (state Started) do not end the run.
                Stop();
            }
        }

        private void Stop()
        {
            List<SystemSamplingContext> contexts;
            lock (_lock)
            {
                // The list is copied and cleared under the lock, so a second Stop finds it empty
                // and returns at once.
                contexts = _contexts.ToList();
                _contexts.Clear();
            }

            if (contexts.Count == 0)
            {
                return;
            }

            OscilloscopeStopping?.Invoke();
            foreach (SystemSamplingContext context in contexts)
            {
                // Unsubscribed before Deactivate, so a Running change raised by the context cannot
                // reenter Context_PropertyChanged and Stop.
                context.PropertyChanged -= Context_PropertyChanged;
                context.Deactivate();
                // Any system that still refers to this context loses that reference before the
                // context is disposed.
                foreach (PnDSystem system in _projectService.Systems.Where(s => ReferenceEquals(s.SamplingContext, context)))
                {
                    system.SamplingContext = null;
                }

                context.Dispose();
            }

            // Back to Ready while an oscilloscope stays active, otherwise Inactive.
            OscilloscopeState = _activeOscilloscope == null ? OscilloscopeServiceState.Inactive : OscilloscopeServiceState.Ready;
            OscilloscopeStopped?.Invoke();
        }

        public void AddOscilloscope()
        {
            _projectService.Project.CreateOscilloscope();
            _projectService.HasChanged = true;
        }

        public void CopyOscilloscope(OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry) =>
            Clipboard.CopyTreeDataStructure(oscilloscopeSettingsDataEntry);

        public void PasteOscilloscope()
        {
            OscilloscopeSettingsDataEntry oscilloscope = Clipboard.PasteTreeDataStructure<OscilloscopeSettingsDataEntry>();
            if (oscilloscope != null)
            {
                _projectService.Project.AddOscilloscopeSettingsDataEntry(oscilloscope);
                _projectService.HasChanged = true;
            }
        }

        public bool IsClipboardAvailable() => Clipboard.IsAvailableTreeDataStructure<OscilloscopeSettingsDataEntry>();

        public bool ImportOscilloscope(string filePath)
        {
            try
            {
                // Any failure except running out of memory is logged and reported as false instead
                // of being thrown.
                OscilloscopeSettingsDataEntry oscilloscope = _projectService.DbManager.ImportFromFile<OscilloscopeSettingsDataEntry>(filePath);
                _projectService.Project.AddOscilloscopeSettingsDataEntry(oscilloscope);
                _projectService.HasChanged = true;
                return true;
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                Serilog.Log.Warning(ex, "ImportOscilloscope {0}", filePath);
                return false;
            }
        }

        public void ExportOscilloscope(OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry, string filePath) =>
            oscilloscopeSettingsDataEntry.SaveToFile(filePath);

        /// <summary>
        /// Writes the curves as CSV: a column pair (time, value) per curve, headed by its name, one
        /// row per sample index.
        /// </summary>
        public bool ExportOscilloscopeData(List<IOscilloscopePlotData> oscilloscopeCurvesCollection, string filePath)
        {
            try
            {
                var text = new StringBuilder();
                // Header row with two columns per curve; curves "A" and "B" give "A time;A;B
                // time;B".
                text.AppendLine(string.Join(";", oscilloscopeCurvesCollection.SelectMany(c => new[] { c.Name + " time", c.Name })));
                // The row count is the longest curve's length. DefaultIfEmpty keeps Max from
                // throwing when there are no curves; then only the header line is written.
                int rows = oscilloscopeCurvesCollection.Select(c => c.Data.Count).DefaultIfEmpty(0).Max();
                for (int i = 0; i < rows; i++)
                {
                    // Shorter curves get empty cells: with A at 3 samples and B at 2, the third
                    // row is A's time and value followed by ";;". Invariant culture keeps '.' as
                    // the decimal separator.
                    text.AppendLine(string.Join(";", oscilloscopeCurvesCollection.SelectMany(c => i < c.Data.Count
                        ? new[] { c.Data[i].Time.ToString(CultureInfo.InvariantCulture), c.Data[i].Value.ToString(CultureInfo.InvariantCulture) }
                        : new[] { string.Empty, string.Empty })));
                }

                File.WriteAllText(filePath, text.ToString());
                return true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Only I/O and access errors give false; every other exception reaches the caller.
                Serilog.Log.Warning(ex, "ExportOscilloscopeData {0}", filePath);
                return false;
            }
        }

        public bool RemoveOscilloscope(OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry)
        {
            // False when no project is open or the entry is not part of it; nothing changes in
            // that case.
            if (_projectService.Project == null || !_projectService.Project.Oscilloscopes.Contains(oscilloscopeSettingsDataEntry))
            {
                return false;
            }

            // The active entry is stopped and deactivated before it leaves the project.
            if (ReferenceEquals(_activeOscilloscope, oscilloscopeSettingsDataEntry))
            {
                DeactivateOscilloscope();
            }

            _projectService.Project.DeleteOscilloscope(oscilloscopeSettingsDataEntry);
            _projectService.HasChanged = true;
            return true;
        }

        public void ClearOscilloscope(OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry) =>
            oscilloscopeSettingsDataEntry.ClearCollectedData();

        /// <summary>
        /// Looked up in the container on every use; GetRequiredService throws when no clipboard
        /// service is registered.
        /// </summary>
        private static IClipboardService Clipboard => IocHandler.Instance.ServiceProvider.GetRequiredService<IClipboardService>();

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
