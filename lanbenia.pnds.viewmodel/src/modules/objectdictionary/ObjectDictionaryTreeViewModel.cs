using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;

namespace lanbenia.pnds.viewmodel.modules.objectdictionary
{
    /// <summary>
    /// ViewModel for the Object Dictionary tree view.
    /// Provides a tree of OdGroups and OdElements from the ObjectDictionaryService,
    /// supports text and delegate-based filtering, and answers a
    /// NotificationMessageAction with the selected DataEntry objects.
    /// </summary>
    public class ObjectDictionaryTreeViewModel : ObservableRecipient
    {
        private readonly IObjectDictionaryService _odService;
        private bool _expandAll;
        private OdElementFilterDelegate? _odElementFilter = null;
        private OdGroupFilterDelegate? _odGroupFilter = null;
        private ObservableCollection<OdItem> _items;
        private ObservableCollection<OdItem> _selectedItems;
        private string _textFilter = string.Empty;

        public ObjectDictionaryTreeViewModel(IProjectService projectService)
        {
            // Setting IsActive activates the ObservableRecipient. The registration below uses the
            // weak-reference messenger, so it does not keep this instance alive.
            IsActive = true;
            OdGroups = new ObservableCollection<OdItem>();
            SelectedItems = new ObservableCollection<OdItem>();
            BindSelectionChanged();
            ProjectService = projectService;
            _odService = IocHandler.Instance.ServiceProvider.GetRequiredService<IObjectDictionaryService>();

            // Handle messages from other class instances that request the selected data entries
            WeakReferenceMessenger.Default.Register<NotificationMessageAction<ObservableCollection<DataEntryBase>>>(this, (recipient, message) =>
            {
                NotifyDataEntryChange(message);
            });
        }

        // Subscribe to collection changes for OdElement selection within the tree
        private void BindSelectionChanged()
        {
            // Removing first keeps repeated calls from attaching the handler twice to the same
            // collection.
            SelectedItems.CollectionChanged -= SelectedItems_CollectionChanged;
            SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
        }

        /// <summary>
        /// Command executed when an item is double-clicked in the OD tree.
        /// </summary>
        public static ICommand ItemDoubleClickedCommand
        {
            // Each read returns a new command instance. Its action is static and only sends a
            // message, so it holds no per-instance state.
            get => new RelayCommand(OnItemDoubleClickedCommand);
        }

        /// <summary>
        /// Command executed when the OD tree view is loaded.
        /// </summary>
        public ICommand LoadingCommand
        {
            get => new RelayCommand<RoutedEventArgs>(OnLoadingCommand);
        }

        /// <summary>
        /// Collection of OD groups displayed in the tree.
        /// </summary>
        public ObservableCollection<OdItem> OdGroups
        {
            get => _items;
            set
            {
                _items = value;
                OnPropertyChanged(nameof(OdGroups));
            }
        }

        /// <summary>
        /// Text filter applied to name and index string.
        /// </summary>
        public string TextFilter
        {
            get => _textFilter;
            set
            {
                _textFilter = value;
                OnPropertyChanged(nameof(TextFilter));
                // Filters are re-run on every change of the text, so each keystroke re-evaluates
                // the whole tree.
                ApplyFilters();
            }
        }

        /// <summary>
        /// When true, all groups in the tree are expanded.
        /// </summary>
        public bool ExpandAll
        {
            get => _expandAll;
            set
            {
                if (_expandAll != value)
                {
                    _expandAll = value;
                    if (OdGroups is not null)
                    {
                        // Only top-level groups are expanded or collapsed. Elements are untouched.
                        OdGroups.ToList().ForEach(g => { g.IsExpanded = _expandAll; });
                    }
                    OnPropertyChanged(nameof(ExpandAll));
                }
            }
        }

        private IProjectService ProjectService { get; }

        /// <summary>
        /// Collection of items (groups and elements) currently selected in the tree.
        /// </summary>
        public ObservableCollection<OdItem> SelectedItems
        {
            get => _selectedItems;
            set
            {
                _selectedItems = value;
                OnPropertyChanged(nameof(SelectedItems));
            }
        }

        /// <summary>
        /// Handles the NotificationMessageAction for DataEntryBase retrieval.
        /// Returns the DataEntryBase objects of all selected OdElements.
        /// </summary>
        private void NotifyDataEntryChange(NotificationMessageAction<ObservableCollection<DataEntryBase>> notificationMessageAction)
        {
            // Only this exact notification is answered, and all others are ignored. The reply goes
            // through the message's callback, and it is an empty collection when no element is
            // selected.
            if (notificationMessageAction.Notification == "GetSelectedObjectDictionEntry")
            {
                ObservableCollection<DataEntryBase> items = new ObservableCollection<DataEntryBase>();
                foreach (OdItem item in SelectedItems)
                {
                    // The check matches the exact type, so selected groups, and any type derived
                    // from OdElement, are left out.
                    if (item.GetType() == typeof(OdElement))
                    {
                        items.Add(((OdElement)item).DataEntry);
                    }
                }
                notificationMessageAction.Execute(items);
            }
        }

        // Apply text and delegate filters to the IsVisible property of every group and element.
        private void ApplyFilters()
        {
            // With an empty text and only an element filter set, all groups start visible. The
            // pass below then hides any group left with no visible element.
            if (string.IsNullOrEmpty(TextFilter) && _odGroupFilter is null)
            {
                OdGroups.ToList().ForEach(g => { g.IsVisible = true; });
            }
            else
            {
                OdGroups.ToList().ForEach(g =>
                {
                    // A group stays visible only if its name or index string contains the text,
                    // ignoring case, and it also passes the group filter. Every item in OdGroups
                    // must be an OdGroup, or the cast throws.
                    g.IsVisible = (((OdGroup)g).Name.ToLower().Contains(TextFilter.ToLower())
                                   || ((OdGroup)g).IndexString.ToLower().Contains(TextFilter.ToLower()))
                                  && (_odGroupFilter is null || _odGroupFilter.Invoke((OdGroup)g));
                });
            }

            if (string.IsNullOrEmpty(TextFilter) && _odElementFilter is null)
            {
                OdGroups.SelectMany(g => ((OdGroup)g).Elements).ToList().ForEach(g => { g.IsVisible = true; });
            }
            else
            {
                OdGroups.SelectMany(g => ((OdGroup)g).Elements).ToList().ForEach(g =>
                {
                    g.IsVisible = (g.Name.ToLower().Contains(TextFilter.ToLower())
                                   || g.IndexString.ToLower().Contains(TextFilter.ToLower()))
                                  && (_odElementFilter is null || _odElementFilter.Invoke(g));
                });
            }

            // This query is lazy, so the Count below re-runs it after empty groups were hidden and
            // counts only groups still visible. Materializing it earlier would count groups hidden
            // in the loop.
            IEnumerable<OdItem> visibleGroups = OdGroups.Where(odg => odg.IsVisible);
            foreach (OdItem odItem in visibleGroups)
            {
                if (odItem is OdGroup grp)
                {
                    // A group whose own text matches but none of whose elements do is hidden as
                    // well.
                    if (!grp.Elements.Any(e => e.IsVisible))
                    {
                        grp.IsVisible = false;
                    }
                }
            }

            // Expand the single visible group and auto-select the first suitable element.
            if (visibleGroups.Count() == 1)
            {
                // Example: filtering by text that matches elements of one group only leaves one
                // visible group. That group is expanded and its first visible ReadOnly or
                // ReadWrite element is selected.
                if (visibleGroups.FirstOrDefault() is OdGroup selectedGroup)
                {
                    selectedGroup.IsExpanded = true;
                    OdItem? odFirstElement = selectedGroup.Elements
                                                          .FirstOrDefault(e => IsAutoSelectable(e.Access, e.IsVisible));
                    if (odFirstElement is not null)
                    {
                        odFirstElement.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Auto-select applies only to read-only or read-write access on a visible element.
        /// </summary>
        internal static bool IsAutoSelectable(model.enums.ObjectAccess access, bool isVisible)
        {
            // The "or" pattern binds tighter than &&, so this reads as isVisible && (access is
            // ReadOnly or ReadWrite).
            return isVisible && access is model.enums.ObjectAccess.ReadOnly or model.enums.ObjectAccess.ReadWrite;
        }

        /// <summary>
        /// Assigns element and group filters. Null means "do not filter".
        /// </summary>
        public void DefineEntryFilters(Func<OdElement, bool>? elementFilterFunction, Func<OdGroup, bool>? groupFilterFunction)
        {
            // A null function clears that filter, and ApplyFilters then treats that level as
            // unfiltered.
            _odElementFilter = elementFilterFunction is not null
                             ? new OdElementFilterDelegate(elementFilterFunction)
                             : null;
            _odGroupFilter = groupFilterFunction is not null
                           ? new OdGroupFilterDelegate(groupFilterFunction)
                           : null;
            ApplyFilters();
        }

        public static bool AllowPrivateObjects { get; set; }

        /// <summary>
        /// Loads OD groups and elements from the ObjectDictionaryService into the tree model.
        /// </summary>
        private void LoadOdData()
        {
            OdGroups = new ObservableCollection<OdItem>();
            // Get filtered list in the form of OdItems
            var kOdGroups = _odService.GetSelectableOdGroups();
            // Cast to OdGroups
            foreach (var item in kOdGroups)
            {
                if (item is OdGroup grp)
                {
                    // Get filtered list of elements for this group
                    var kElements = _odService.GetSelectableOdElements(grp);
                    // Add any elements that are not in this particular group to the group
                    foreach (var element in kElements)
                    {
                        // The service may return group objects that already hold elements. The
                        // Contains check keeps a reload from adding the same element twice.
                        if (element is OdElement elem && !grp.Elements.Contains(elem))
                        {
                            // New elements are added unselected so a reload does not carry an old
                            // selection into the tree.
                            elem.IsSelected = false;
                            grp.Elements.Add(elem);
                        }
                    }

                    // Set up for nominal operation
                    grp.IsSelected = false;
                    grp.IsExpanded = false;
                    OdGroups.Add(grp);
                }
            }

            // Until OnLoadingCommand replaces it, SelectedItems refers to the same collection as
            // OdGroups.
            SelectedItems = OdGroups;
            BindSelectionChanged();
        }

        /// <summary>
        /// List of OD elements currently selected in the tree.
        /// Sends a notification message telling whether any elements are selected.
        /// </summary>
        public List<OdElement> SelectedElements
        {
            get
            {
                // Reading this property sends a message each time. Because SelectionChanged raises
                // PropertyChanged for it, bindings that re-read it announce every selection
                // change.
                List<OdElement>? selectedElements = SelectedItems.Where(i => i is OdElement).Select(e => e as OdElement).ToList();
                if (selectedElements is not null && selectedElements.Count > 0)
                {
                    WeakReferenceMessenger.Default.Send(new NotificationMessage("OdElementsSelected"));
                }
                else
                {
                    WeakReferenceMessenger.Default.Send(new NotificationMessage("OdNoElementsSelected"));
                }
                return selectedElements;
            }
        }

        private void OnLoadingCommand(RoutedEventArgs e)
        {
            LoadOdData();
            ApplyFilters();
            // After loading, the selection starts empty. The handler is then attached to this new
            // collection, because replacing the property does not carry subscriptions over.
            SelectedItems = new ObservableCollection<OdItem>();
            BindSelectionChanged();
        }

        private void SelectedItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Raising this prompts bound readers to fetch SelectedElements, which in turn sends
            // the selected or none-selected message.
            OnPropertyChanged(nameof(SelectedElements));
        }

        private static void OnItemDoubleClickedCommand()
        {
            WeakReferenceMessenger.Default.Send(new NotificationMessage("ODDataGridDoubleClickCommand"));
        }
    }
}
