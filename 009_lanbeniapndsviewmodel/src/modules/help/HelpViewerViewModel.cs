using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.core;

namespace lanbenia.pnds.viewmodel.modules.help;

public class HelpViewerViewModel : ObservableRecipient
{
    /// <summary>
    /// Starts on the index page inside the configured help content folder, so the viewer never
    /// begins without a page.
    /// </summary>
    private string _helpUrl = System.IO.Path.Combine(AppConfig.Paths.HelpContentFolder, "index.html");

    /// <summary>
    /// Constructor
    /// </summary>
    public HelpViewerViewModel()
    {
    }

    /// <summary>
    ///  Get or set the Html-Url which has to be shown.
    /// </summary>
    public string HelpUrl
    {
        get => _helpUrl;
        set
        {
            // No equality check, so assigning the same URL still raises a change notification and
            // the view reloads it.
            _helpUrl = value;
            OnPropertyChanged(nameof(HelpUrl));
        }
    }
}
