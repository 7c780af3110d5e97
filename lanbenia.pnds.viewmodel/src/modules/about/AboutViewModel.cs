/*
 * Backs an about view. The constructor loads the component list, selects the first entry, reads
 * the version and starts a thread that fetches release notes. Selecting an entry copies its
 * license URL into LicenseDescription. Until the notes arrive, ReleaseInfos is null and HasNotes
 * is false.
 */
#nullable enable
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

using CommunityToolkit.Mvvm.ComponentModel;

using lanbenia.pnds.core;
using lanbenia.pnds.model.project.about;
using lanbenia.pnds.service.about;
using lanbenia.pnds.service.files.objects;
using lanbenia.pnds.service.ui;

namespace lanbenia.pnds.viewmodel.modules.about;

public partial class AboutViewModel : ObservableRecipient
{
    /// <summary>
    /// When null, the component list stays empty and the release notes are never loaded.
    /// </summary>
    private readonly IApplicationInformationService? _aboutService;
    private ApplicationComponentInformation? _selectedEntry;

    public UIControlService? UiControlService { get; set; }

    public string Version { get; }

    public string LicenseDescription
    {
        get => _licenseDescription;
        set
        {
            _licenseDescription = value;
            OnPropertyChanged();
        }
    }

    private List<ApplicationComponentInformation> _entries = [];
    private string _licenseDescription = string.Empty;

    public List<ApplicationComponentInformation> PndsEntries
    {
        get => _entries;
        set
        {
            _entries = value;
            OnPropertyChanged();
        }
    }

    public ApplicationComponentInformation? SelectedEntry
    {
        get => _selectedEntry;
        set
        {
            _selectedEntry = value;
            // A null selection, for example from an empty list, sets the description to null. That
            // notification fires before SelectedEntry's own.
            LicenseDescription = _selectedEntry?.LicenseUrl;
            OnPropertyChanged();
        }
    }


    private bool _hasNotes;
    public bool HasNotes
    {
        get => _hasNotes;
        set
        {
            _hasNotes = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The toolkit generates a notifying ReleaseInfos property from this field, which starts out
    /// null.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<ReleaseInfo> _releaseInfos;
    public AboutViewModel(IApplicationInformationService? aboutService)
    {
        IsActive = true;
        _aboutService = aboutService;
        // Runs synchronously, so entries and the selection exist before the constructor returns.
        GetComponents();

        Version = AppConfig.Version;
        // The thread runs the method only up to its first await. After that the method continues
        // wherever the task completes, so ReleaseInfos and HasNotes may be set off the thread that
        // built the view model.
        var thread = new Thread(GetReleaseInfos);
        thread.Start();
    }

    private void GetComponents()
    {
        if (_aboutService == null) return;

        PndsEntries = _aboutService.LoadComponents();
        SelectedEntry = PndsEntries?.FirstOrDefault();
    }

    private async void GetReleaseInfos()
    {
        if (_aboutService == null) return;

        IEnumerable<ReleaseInfo>? releaseInfos = null;
        // Any exception, including one thrown before a task is returned, is swallowed and treated
        // as having no notes.
        try
        {
            releaseInfos = await _aboutService.LoadReleaseInfos();
        }
        catch
        {
            releaseInfos = null;
        }
        if (releaseInfos != null)
        {
            ReleaseInfos = new ObservableCollection<ReleaseInfo>(releaseInfos);
            HasNotes = true;
        }
        else
        {
            // After a failed or null load, an empty collection replaces null, so bindings see a
            // list.
            ReleaseInfos = new ObservableCollection<ReleaseInfo>();
            HasNotes = false;
        }
    }
}
