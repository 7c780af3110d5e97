using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.model.files;
using lanbenia.pnds.service.files;
using lanbenia.wpfbase.messages;

namespace lanbenia.pnds.viewmodel.files.project;

/// <summary>
/// The start-up assistant's list of recently opened projects, most recent first; it follows the
/// changes the recent projects service announces.
/// </summary>
public partial class RecentFilesViewModel : ObservableRecipient, IRecipient<RecentFilesChangedMessage>
{
    private readonly IRecentProjectsManagementService _recentProjectsService;

    [ObservableProperty] private ObservableCollection<NprjFile> _fileList;

    public RecentFilesViewModel(IRecentProjectsManagementService recentProjectsService)
    {
        _recentProjectsService = recentProjectsService;
        // Copied into a new collection, so changes to the service's list appear only after a
        // message or a removal.
        _fileList = new ObservableCollection<NprjFile>(recentProjectsService.GetRecentFiles());
        IsActive = true;
    }

    /// <summary>
    /// The message's collection replaces the list as it is, without a copy.
    /// </summary>
    public void Receive(RecentFilesChangedMessage message) => FileList = message.Value;

    [RelayCommand]
    private static void OpenRecentFile(NprjFile file) => WeakReferenceMessenger.Default.Send(new LoadProjectMessage(file));

    [RelayCommand]
    private void RemoveRecentFile(NprjFile file)
    {
        _recentProjectsService.RemoveRecentFile(file);
        // The list is reread after removal rather than edited locally, so it keeps the service's
        // order and content.
        FileList = new ObservableCollection<NprjFile>(_recentProjectsService.GetRecentFiles());
    }

    [RelayCommand]
    private static void OpenProject() => WeakReferenceMessenger.Default.Send(new OpenProjectMessage());
}
