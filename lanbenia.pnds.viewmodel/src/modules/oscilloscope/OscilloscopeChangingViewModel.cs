/*
 * Keeps CurrentSystemOscilloscopes in step with the oscilloscopes of the project service's current
 * system. It listens to three sources: the project service replacing Project or CurrentSystem, the
 * current project changing Systems, and the current system's Oscilloscopes collection changing.
 * Each of these leads to a full rebuild of the list. Subscriptions move with the project and
 * system so that only the current ones are watched. Item view models are cached by oscilloscope
 * ID, so a rebuild reuses existing instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope
{
    public class OscilloscopeChangingViewModel : ObservableRecipient
    {
        private readonly IProjectService _projectService;

        private PnDProject? _currentProject;
        private PnDSystem? _currentSystem;

        /// <summary>
        /// Cache keyed by oscilloscope ID. This class only adds entries and never removes any, so
        /// the cache outlives system switches.
        /// </summary>
        private readonly Dictionary<Guid, OscilloscopeSettingsViewModel> _oscilloscopeSettingsViewModels;
        /// <summary>
        /// This is exposed directly as CurrentSystemOscilloscopes and refilled in place, so
        /// bindings keep the same collection instance.
        /// </summary>
        private readonly ObservableCollection<OscilloscopeSettingsViewModel> _currentSystemOscilloscopeSettingsViewModels;

        public OscilloscopeChangingViewModel()
        {
            IsActive = true;

            _oscilloscopeSettingsViewModels = new Dictionary<Guid, OscilloscopeSettingsViewModel>();
            _currentSystemOscilloscopeSettingsViewModels = [];

            _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();

            _currentProject = _projectService.Project;
            if (_currentProject != null)
            {
                _currentSystem = _projectService.CurrentSystem;
                // The cast requires Oscilloscopes to implement INotifyCollectionChanged and throws
                // InvalidCastException otherwise.
                if (_currentSystem != null)
                {
                    ((INotifyCollectionChanged)_currentSystem.Oscilloscopes).CollectionChanged += OnSystemOscilloscopesCollectionChanged;
                }

                _currentProject.PropertyChanged += OnProjectPropertyChanged;
            }
            else
                _currentSystem = null;

            _projectService.PropertyChanged += OnProjectServicePropertyChanged;
            // Initial fill; without a system the list simply starts empty.
            if (_currentSystem != null)
                UpdateCurrentSystemOscilloscopes();
        }

        public ObservableCollection<OscilloscopeSettingsViewModel> CurrentSystemOscilloscopes
            => _currentSystemOscilloscopeSettingsViewModels;

        /// <summary>
        /// Handles both a replaced project and a change to its Systems. It unhooks the old system,
        /// swaps the project subscription only if the instance differs, re-reads the current
        /// system, hooks it and rebuilds the list.
        /// </summary>
        private void ProjectSystemsChanged()
        {
            if (_currentSystem != null)
            {
                INotifyCollectionChanged? col = _currentSystem.Oscilloscopes;
                if (col != null)
                    col.CollectionChanged -= OnSystemOscilloscopesCollectionChanged;

                _currentSystem = null;
            }

            PnDProject? project = _projectService.Project;
            // This is a reference comparison; when the project is the same, its existing
            // subscription is kept so the handler is not attached twice.
            if (project != _currentProject)
            {
                if (_currentProject != null)
                    _currentProject.PropertyChanged -= OnProjectPropertyChanged;

                _currentProject = project;
                if (_currentProject != null)
                    _currentProject.PropertyChanged += OnProjectPropertyChanged;
            }

            // The current system is re-read even when the project is unchanged, since its Systems
            // may now hold a different current system.
            if (_currentProject != null)
            {
                _currentSystem = _projectService.CurrentSystem;
                if (_currentSystem != null)
                {
                    ((INotifyCollectionChanged)_currentSystem.Oscilloscopes).CollectionChanged += OnSystemOscilloscopesCollectionChanged;
                }
            }

            UpdateCurrentSystemOscilloscopes();
        }

        private void UpdateCurrentSystemOscilloscopes()
        {
            // Calls that are not on the main thread context are dropped rather than marshalled, so
            // the list keeps its old contents until a later call arrives on that thread.
            if (!PropertyChangedPublisher.IsMainThreadContext())
                return;

            // The list is cleared before the null checks, so having no project or no system leaves
            // it empty.
            _currentSystemOscilloscopeSettingsViewModels.Clear();
            if (_currentSystem == null || _currentProject == null)
                return;

            // Cast throws if any element is not an OscilloscopeSettingsDataEntry.
            IEnumerable<OscilloscopeSettingsDataEntry> currentOscilloscopes = _currentSystem.Oscilloscopes.Cast<OscilloscopeSettingsDataEntry>();
            foreach (OscilloscopeSettingsDataEntry oscilloscope in currentOscilloscopes)
            {
                OscilloscopeSettingsViewModel? model;
                Guid id = oscilloscope.ID;
                // Example: system A holds oscilloscopes X and Y, and system B holds Y and Z.
                // Switching to B reuses the cached Y instance, creates Z, and leaves X cached for
                // a later return to A.
                if (!_oscilloscopeSettingsViewModels.TryGetValue(id, out model))
                {
                    model = new OscilloscopeSettingsViewModel(oscilloscope);

                    _oscilloscopeSettingsViewModels.Add(id, model);
                }

                _currentSystemOscilloscopeSettingsViewModels.Add(model);
            }

            // This is raised even though the collection instance is unchanged.
            OnPropertyChanged(nameof(CurrentSystemOscilloscopes));
        }

        private void OnProjectServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            string? property = e.PropertyName;

            if (property == nameof(IProjectService.Project))
            {
                ProjectSystemsChanged();
            }
            else if (property == nameof(IProjectService.CurrentSystem))
            {
                // Unhooks the old system before a new one is taken, so events from the previous
                // system no longer trigger rebuilds.
                if (_currentSystem != null && _currentSystem.Oscilloscopes != null)
                    ((INotifyCollectionChanged)_currentSystem.Oscilloscopes).CollectionChanged -= OnSystemOscilloscopesCollectionChanged;

                // A current system is taken only while a project is loaded; otherwise the list is
                // emptied.
                _currentSystem = _currentProject != null ? _projectService.CurrentSystem : null;
                if (_currentSystem != null)
                {
                    ((INotifyCollectionChanged)_currentSystem.Oscilloscopes).CollectionChanged += OnSystemOscilloscopesCollectionChanged;
                }

                UpdateCurrentSystemOscilloscopes();
            }
        }

        private void OnProjectPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only a change to Systems matters here; other project properties are ignored.
            if (e.PropertyName == nameof(PnDProject.Systems))
                ProjectSystemsChanged();
        }

        /// <summary>
        /// Any collection change, whether add, remove or reset, rebuilds the whole list rather than
        /// applying the delta.
        /// </summary>
        private void OnSystemOscilloscopesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => UpdateCurrentSystemOscilloscopes();
    }
}
