/*
 * Keeps a bindable list of settings view models for the oscilloscopes of the project service's
 * current system. It caches one view model per oscilloscope entry ID across all systems, so
 * switching systems reuses existing view models. Changes to the service's Project or
 * CurrentSystem, the project's Systems property and the current system's oscilloscope collection
 * all lead to resubscribing and then UpdateCurrentSystemOscilloscopes.
 * RemoveNonExistentOscilloscopesViewModels detaches cached view models whose entry or system has
 * gone and then drops them. Both update methods act only in the main thread context.
 */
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
using System;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope
{
    public class OscilloscopesViewModel : ObservableRecipient
    {
        private readonly IProjectService _projectService;

        private PnDProject? _currentProject;
        private PnDSystem? _currentSystem;

        /// <summary>
        /// Cache of view models keyed by entry ID across all systems. A view model leaves it only
        /// through RemoveNonExistentOscilloscopesViewModels, which detaches it first.
        /// </summary>
        private readonly Dictionary<Guid, OscilloscopeSettingsViewModel> _oscilloscopeSettingsViewModels;
        /// <summary>
        /// Exposed list, cleared and refilled from the cache on each update, so it holds only the
        /// current system's view models in that system's order.
        /// </summary>
        private readonly ObservableCollection<OscilloscopeSettingsViewModel> _currentSystemOscilloscopeSettingsViewModels;
        private bool _tabOscilloscopeIsSeparateWindow = true;
        public ObservableCollection<OscilloscopeSettingsViewModel> CurrentSystemOscilloscopes => _currentSystemOscilloscopeSettingsViewModels;

        public OscilloscopesViewModel()
        {
            IsActive = true;
            _oscilloscopeSettingsViewModels = new Dictionary<Guid, OscilloscopeSettingsViewModel>();
            _currentSystemOscilloscopeSettingsViewModels = new ObservableCollection<OscilloscopeSettingsViewModel>();
            // GetRequiredService throws if no IProjectService is registered in the container.
            _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
            _currentProject = _projectService.Project;

            // The system collection and project subscriptions are made only when a project exists,
            // matching the unsubscriptions in the handlers below.
            if (_currentProject is not null)
            {
                _currentSystem = _projectService.CurrentSystem;

                if (_currentSystem is not null)
                {
                    ((INotifyCollectionChanged)_currentSystem.Oscilloscopes).CollectionChanged += OnSystemOscilloscopesCollectionChanged;
                }

                _currentProject.PropertyChanged += OnProjectPropertyChanged;
            }
            else
            {
                _currentSystem = null;
            }

            // This handler is hooked even without a project, so a later project load still reaches
            // ProjectSystemsChanged.
            _projectService.PropertyChanged += OnProjectServicePropertyChanged;

            if (_currentSystem is not null)
            {
                UpdateCurrentSystemOscilloscopes();
            }
        }

        /// <summary>
        /// Unhooks the old system first. It swaps the project subscription only when the instance
        /// differs, so a Systems change on the same project does not subscribe twice. The
        /// argument-free prune then checks the whole project, or drops every cached view model when
        /// there is no project. Finally it hooks the service's current system and rebuilds the
        /// list.
        /// </summary>
        private void ProjectSystemsChanged()
        {
            if (_currentSystem is not null)
            {
                if (_currentSystem.Oscilloscopes is not null)
                {
                    ((INotifyCollectionChanged)_currentSystem.Oscilloscopes).CollectionChanged -= OnSystemOscilloscopesCollectionChanged;
                }

                _currentSystem = null;
            }

            PnDProject? newProject = _projectService.Project;

            if (newProject != _currentProject)
            {
                if (_currentProject is not null)
                {
                    _currentProject.PropertyChanged -= OnProjectPropertyChanged;
                }

                _currentProject = newProject;

                if (_currentProject is not null)
                {
                    _currentProject.PropertyChanged += OnProjectPropertyChanged;
                }
            }

            // Cleaning removed items.
            RemoveNonExistentOscilloscopesViewModels();

            if (_currentProject is not null)
            {
                _currentSystem = _projectService.CurrentSystem;

                if (_currentSystem is not null)
                {
                    ((INotifyCollectionChanged)_currentSystem.Oscilloscopes).CollectionChanged += OnSystemOscilloscopesCollectionChanged;
                }
            }

            // This runs even when no system is set, which leaves the exposed list empty.
            UpdateCurrentSystemOscilloscopes();
        }

        #region Event Handlers
        private void OnSystemOscilloscopesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateCurrentSystemOscilloscopes();
        }

        private void OnProjectServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            string? propertyName = e.PropertyName;

            if (propertyName == nameof(IProjectService.Project))
            {
                ProjectSystemsChanged();
            }
            else if (propertyName == nameof(IProjectService.CurrentSystem))
            {
                // Unhooking before replacing keeps a system that is no longer current from
                // triggering refreshes.
                if (_currentSystem is not null && _currentSystem.Oscilloscopes is not null)
                {
                    ((INotifyCollectionChanged)_currentSystem.Oscilloscopes).CollectionChanged -= OnSystemOscilloscopesCollectionChanged;
                }

                // A current system is taken only while a project is loaded; otherwise the list is
                // emptied below.
                _currentSystem = _currentProject is not null ? _projectService.CurrentSystem : null;

                if (_currentSystem is not null)
                {
                    ((INotifyCollectionChanged)_currentSystem.Oscilloscopes).CollectionChanged += OnSystemOscilloscopesCollectionChanged;
                }

                UpdateCurrentSystemOscilloscopes();
            }
        }

        private void OnProjectPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            string? propertyName = e.PropertyName;
            // Only Systems changes matter here; other project properties are ignored.
            if (propertyName == nameof(PnDProject.Systems))
            {
                ProjectSystemsChanged();
            }
        }
        #endregion

        /// <summary>
        /// Outside the main thread context, this returns at once and leaves both the cache and the
        /// exposed list unchanged.
        /// </summary>
        private void UpdateCurrentSystemOscilloscopes()
        {
            if (!PropertyChangedPublisher.IsMainThreadContext())
            {
                return;
            }

            if (_currentSystem is not null)
            {
                // This prunes only the current system's cached view models, so those of other
                // systems stay cached for a later switch back.
                RemoveNonExistentOscilloscopesViewModels(_currentSystem);
            }

            _currentSystemOscilloscopeSettingsViewModels.Clear();

            if (_currentSystem is null || _currentProject is null)
            {
                return;
            }

            // Processing current system.
            foreach (OscilloscopeSettingsDataEntry currentDataEntry in _currentSystem.Oscilloscopes.Cast<OscilloscopeSettingsDataEntry>())
            {
                // Example: the cache holds A and B, and the system now lists A and C. A's view
                // model is reused, one is created and cached for C, and the list becomes [A, C].
                Guid entryId = currentDataEntry.ID;

                // Finding its ViewModel.
                if (!_oscilloscopeSettingsViewModels.TryGetValue(entryId, out OscilloscopeSettingsViewModel? matchingViewModel))
                {
                    // View model not found, create new one.
                    matchingViewModel = new OscilloscopeSettingsViewModel(currentDataEntry);
                    _oscilloscopeSettingsViewModels.Add(entryId, matchingViewModel);
                }

                // Adding ViewModel to current system view models.
                _currentSystemOscilloscopeSettingsViewModels.Add(matchingViewModel);
            }

            // This is raised in addition to the collection's own notifications, although the
            // collection instance never changes.
            OnPropertyChanged(nameof(CurrentSystemOscilloscopes));
        }

        /// <summary>
        /// With targetSystem set, it removes view models owned by that system whose entry is no
        /// longer in its Oscilloscopes. With no target but a project, it removes those whose owner
        /// system has left the project. With no project, it removes all of them.
        /// </summary>
        private void RemoveNonExistentOscilloscopesViewModels(PnDSystem? targetSystem = null)
        {
            if (!PropertyChangedPublisher.IsMainThreadContext())
            {
                return;
            }

            // With an empty cache there is nothing to prune.
            if (_oscilloscopeSettingsViewModels.Count < 1)
            {
                return;
            }

            // IDs are collected first and removed afterwards, because changing a Dictionary while
            // enumerating it throws.
            List<Guid> idsToRemove = new List<Guid>();

            if (targetSystem is not null)
            {
                // Check only oscilloscopes in target system.
                List<OscilloscopeSettingsDataEntry> systemOscilloscopes = targetSystem.Oscilloscopes.Cast<OscilloscopeSettingsDataEntry>().ToList();

                // Example: the cache holds A and B owned by S1 and C owned by S2, and S1 now lists
                // only A. B is collected, while C is skipped by this filter.
                foreach (KeyValuePair<Guid, OscilloscopeSettingsViewModel> currentViewModelPair in _oscilloscopeSettingsViewModels.Where(
                    e => e.Value.DataEntry.SystemOwner == targetSystem))
                {
                    OscilloscopeSettingsDataEntry scopeDataEntry = currentViewModelPair.Value.DataEntry;

                    if (systemOscilloscopes.IndexOf(scopeDataEntry) < 0)
                    {
                        idsToRemove.Add(scopeDataEntry.ID);
                    }
                }
            }
            else if (_currentProject is not null)
            {
                // Check whole project.
                List<PnDSystem> systems = _currentProject.SystemsEnumerable.ToList();

                foreach (KeyValuePair<Guid, OscilloscopeSettingsViewModel> currentViewModelPair in _oscilloscopeSettingsViewModels)
                {
                    OscilloscopeSettingsDataEntry scopeDataEntry = currentViewModelPair.Value.DataEntry;
                    PnDSystem ownSystem = scopeDataEntry.SystemOwner;

                    // An owner system missing from the project's system list marks that view model
                    // as stale.
                    if (systems.IndexOf(ownSystem) < 0)
                    {
                        idsToRemove.Add(scopeDataEntry.ID);
                    }
                }
            }
            else
            {
                // Remove all because there is no project.
                _oscilloscopeSettingsViewModels.ToList().ForEach(e => idsToRemove.Add(e.Key));
            }

            if (idsToRemove.Count > 0)
            {
                // Every stale view model is detached before any removal, so each indexer lookup
                // still finds its key.
                idsToRemove.ForEach(id => _oscilloscopeSettingsViewModels[id].Detach());
                idsToRemove.ForEach(id => _oscilloscopeSettingsViewModels.Remove(id));
            }
        }
    }
}
