using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.model.files;
using lanbenia.pnds.service.files.objects;
using lanbenia.pnds.viewmodel.files.project;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.wpfbase.messages;
using lanbenia.wpfbase.dialogs;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
namespace lanbenia.pnds.viewmodel.application.startup
{
    /// <summary>
    /// ViewModel backing the start-up assistant window.
    /// </summary>
    public partial class StartUpAssistantViewModel : ObservableRecipient
    {
        private readonly IModelessDialogService _modelessDialogService;

        /// <summary>
        /// Descriptions longer than this many characters set the overflow flag; 141 characters sets
        /// it, 140 does not.
        /// </summary>
        private const int NewsDescriptionOverflowThreshold = 140;

        /// <summary>
        /// Initializes the start-up assistant sections (recent files, create from template, news, and updates).
        /// </summary>
        /// <param name="recentFiles">The section showing the list of recently opened project files.</param>
        /// <param name="createFromTemplate">The section offering one-click creation of a project from a template.</param>
        /// <param name="news">The section showing the current news feed entries.</param>
        /// <param name="updates">The section showing available software and firmware updates.</param>
        /// <param name="modelessDialogService">Service used to open modeless dialogs (e.g. release notes, news stories).</param>
        public StartUpAssistantViewModel(RecentFilesViewModel recentFiles, CreateFromTemplateViewModel createFromTemplate, NewsViewModel news, ReleaseInformationViewModel updates, IModelessDialogService modelessDialogService)
        {
            // Activating the recipient runs its OnActivated step, which is where message
            // registration happens.
            IsActive = true;

            RecentFiles = recentFiles;
            RecentFiles.PropertyChanged += OnRecentFilesPropertyChanged;

            CreateFromTemplate = createFromTemplate;


            News = news;
            News.PropertyChanged += OnNewsPropertyChanged;

            Updates = updates;
            Updates.PropertyChanged += OnUpdatesPropertyChanged;

            _modelessDialogService = modelessDialogService;

            // The sections may already hold data before these subscriptions exist, so every
            // derived display is computed once here.
            UpdateFilteredRecentFiles();
            UpdateLastOpenedProject();
            UpdateNewsDisplay();
            UpdateUpdatesDisplay();
        }

        /// <summary>
        /// Gets the section showing the list of recently opened project files.
        /// </summary>
        public RecentFilesViewModel RecentFiles { get; }

        /// <summary>
        /// Gets the section offering one-click creation of a project from a template.
        /// </summary>
        public CreateFromTemplateViewModel CreateFromTemplate { get; }

        /// <summary>
        /// Gets the section showing the current news feed entries.
        /// </summary>
        public NewsViewModel News { get; }

        /// <summary>
        /// Gets the section showing available software and firmware updates.
        /// </summary>
        public ReleaseInformationViewModel Updates { get; }

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(PreviousNewsItemCommand))]
        [NotifyCanExecuteChangedFor(nameof(NextNewsItemCommand))]
        public partial int NewsItemIndex { get; set; }

        [ObservableProperty]
        public partial string UpdatesStatusText { get; set; } = string.Empty;

        [ObservableProperty]
        public partial bool HasUpdateAvailable { get; set; }

        [ObservableProperty]
        public partial string NewsStatusText { get; set; } = string.Empty;

        [ObservableProperty]
        public partial bool HasNewsItems { get; set; }

        [ObservableProperty]
        public partial NewsItem? CurrentNewsItem { get; set; }

        [ObservableProperty]
        public partial bool HasNewsDescriptionOverflow { get; set; }

        [ObservableProperty]
        public partial string NewsCounterText { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the text used to filter the displayed recent files.
        /// </summary>
        [ObservableProperty]
        public partial string FilterText { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the recently opened files that match the current filter text.
        /// </summary>
        [ObservableProperty]
        public partial ObservableCollection<NprjFile> FilteredRecentFiles { get; set; } = new();

        /// <summary>
        /// Gets or sets the most recently opened project file.
        /// </summary>
        [ObservableProperty]
        public partial NprjFile? LastOpenedProject { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a last-opened project is available.
        /// </summary>
        [ObservableProperty]
        public partial bool HasLastOpenedProject { get; set; }

        private void OnRecentFilesPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Both the filtered list and the last-opened project derive only from FileList, so
            // other section properties are ignored.
            if (e.PropertyName != nameof(RecentFilesViewModel.FileList))
                return;

            UpdateFilteredRecentFiles();
            UpdateLastOpenedProject();
        }

        private void UpdateFilteredRecentFiles()
        {
            // A filter of only whitespace trims to empty and shows every recent file.
            string filter = FilterText?.Trim() ?? string.Empty;

            // Matches ignore case against either the project name or the path; a null name or path
            // never matches.
            IEnumerable<NprjFile> items = string.IsNullOrEmpty(filter)
                ? RecentFiles.FileList
                : RecentFiles.FileList.Where(file =>
                    (file.ProjectName?.Contains(filter, StringComparison.OrdinalIgnoreCase) ?? false)
                    || (file.FilePath?.Contains(filter, StringComparison.OrdinalIgnoreCase) ?? false));

            // Assigning a new collection, rather than editing the old one, raises the property
            // change that rebinds the list.
            FilteredRecentFiles = new ObservableCollection<NprjFile>(items);
        }

        private void UpdateLastOpenedProject()
        {
            // The first FileList entry counts as the last opened; an empty list yields null and
            // clears the flag.
            LastOpenedProject = RecentFiles.FileList.FirstOrDefault();
            HasLastOpenedProject = LastOpenedProject != null;
        }

        private void OnNewsPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is not (nameof(NewsViewModel.IsLoading)
                or nameof(NewsViewModel.IsEmpty)
                or nameof(NewsViewModel.NewsItems)))
                return;

            // Only a new item list restarts paging at the first item, so loading or empty toggles
            // keep the current position.
            if (e.PropertyName == nameof(NewsViewModel.NewsItems))
                NewsItemIndex = 0;

            UpdateNewsDisplay();
        }

        private void UpdateNewsDisplay()
        {
            // Items stay hidden while loading even if the list has entries; a null list counts as
            // empty.
            HasNewsItems = !News.IsLoading && (News.NewsItems?.Count ?? 0) > 0;

            if (!HasNewsItems)
            {
                // The loading text takes precedence over the empty text.
                NewsStatusText = News.IsLoading ? News.LoadingText : News.EmptyText;
                CurrentNewsItem = null;
                NewsCounterText = string.Empty;
            }
            else
            {
                // Pulls the index back into range when the list shrank; index 5 with 3 items
                // becomes 2, shown as "3/3".
                NewsItemIndex = Math.Clamp(NewsItemIndex, 0, News.NewsItems.Count - 1);
                CurrentNewsItem = News.NewsItems[NewsItemIndex];
                NewsCounterText = $"{NewsItemIndex + 1}/{News.NewsItems.Count}";
            }

            // A null item or description counts as length 0, so no overflow.
            HasNewsDescriptionOverflow = (CurrentNewsItem?.Description?.Length ?? 0) > NewsDescriptionOverflowThreshold;

            // Can-execute also depends on HasNewsItems and the item count, which change without
            // the index changing.
            PreviousNewsItemCommand.NotifyCanExecuteChanged();
            NextNewsItemCommand.NotifyCanExecuteChanged();
        }

        private void OnUpdatesPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is not (nameof(ReleaseInformationViewModel.IsLoading)
                or nameof(ReleaseInformationViewModel.IsEmpty)
                or nameof(ReleaseInformationViewModel.ReleaseInformation)))
                return;

            UpdateUpdatesDisplay();
        }

        private void UpdateUpdatesDisplay()
        {
            // While loading, any release information is hidden; otherwise a non-null
            // ReleaseInformation means an update is offered.
            HasUpdateAvailable = !Updates.IsLoading && Updates.ReleaseInformation != null;

            if (Updates.IsLoading)
                UpdatesStatusText = Updates.LoadingText;
            else if (HasUpdateAvailable)
                UpdatesStatusText = $"Version {Updates.ReleaseInformation!.Version} available";
            else
                UpdatesStatusText = Updates.EmptyText;
        }

        [RelayCommand]
        private void ShowReleaseNotes()
        {
            _modelessDialogService.Show(Updates, topMost: true, asChildWindow: false);
        }

        [RelayCommand]
        private void ShowNewsStory()
        {
            _modelessDialogService.Show(CurrentNewsItem, topMost: true, asChildWindow: false);
        }

        private bool CanGoToPreviousNewsItem() => NewsItemIndex > 0;

        [RelayCommand(CanExecute = nameof(CanGoToPreviousNewsItem))]
        private void PreviousNewsItem()
        {
            // The index setter refreshes can-execute; the display refresh moves the current item
            // and counter.
            NewsItemIndex--;
            UpdateNewsDisplay();
        }

        /// <summary>
        /// HasNewsItems is checked first, so NewsItems is not read while loading or empty.
        /// </summary>
        private bool CanGoToNextNewsItem() => HasNewsItems && NewsItemIndex < News.NewsItems.Count - 1;

        [RelayCommand(CanExecute = nameof(CanGoToNextNewsItem))]
        private void NextNewsItem()
        {
            NewsItemIndex++;
            UpdateNewsDisplay();
        }

        [RelayCommand]
        private static void OpenGuidedSetup()
        {
            // Sent through the default messenger, so no instance state is needed.
            WeakReferenceMessenger.Default.Send(new OpenGuidedStartupWindowMessage { IsOpened = true });
        }

        [RelayCommand]
        private void LoadedWindow(Window window)
        {
            window.Closing += OnWindowClosing;
        }

        private void OnWindowClosing(object? sender, CancelEventArgs e)
        {
            // Closing this window is relayed as a request to close the main window.
            WeakReferenceMessenger.Default.Send(new CloseMainWindowMessage());
        }

        /// <summary>
        /// Runs on every filter change, so the list refilters as the user types.
        /// </summary>
        partial void OnFilterTextChanged(string value) => UpdateFilteredRecentFiles();
    }
}
