using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.service.files;
using lanbenia.pnds.service.files.objects;
using Serilog;

namespace lanbenia.pnds.viewmodel.files.project;

/// <summary>
/// The start-up assistant's news: the active items the cloud service publishes for today, loaded
/// once when the section is made.
/// </summary>
public partial class NewsViewModel : ObservableObject, ILoadableViewModel
{
    [ObservableProperty] private bool _isLoading;

    [ObservableProperty] private string _loadingText = "Loading news...";

    [ObservableProperty] private bool _isEmpty;

    [ObservableProperty] private string _emptyText = "No news available.";

    [ObservableProperty] private List<NewsItem> _newsItems = [];

    public NewsViewModel(ICloudAssetService cloudAssetService)
    {
        // The load is not awaited, so the constructor returns before it ends; its exceptions are
        // caught inside.
        _ = LoadNewsAsync(cloudAssetService);
    }

    private async Task LoadNewsAsync(ICloudAssetService cloudAssetService)
    {
        IsLoading = true;
        try
        {
            // Now is taken before the await, so items are filtered against the time of the request
            // even when the download is slow.
            var now = DateTime.Now;
            var items = await cloudAssetService.GetNews() ?? [];
            // Both ends are inclusive, so an item whose End equals now is still shown.
            NewsItems = items.Where(item => item.Active && item.Start <= now && now <= item.End).ToList();
        }
        catch (Exception e)
        {
            Log.Warning(e, "News could not be loaded");
            NewsItems = [];
        }
        finally
        {
            IsEmpty = NewsItems.Count == 0;
            IsLoading = false;
        }
    }
}
