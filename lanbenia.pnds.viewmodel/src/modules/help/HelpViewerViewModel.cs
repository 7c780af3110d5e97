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
    private static readonly string IndexPage = System.IO.Path.Combine(AppConfig.Paths.HelpContentFolder, "index.html");
    private string _helpUrl = IndexPage;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="topic">The topic a control asks for (ShowHelpByIndex), shown here when its page exists.</param>
    public HelpViewerViewModel(HelpViewModel topic)
    {
        Topic = topic;
        topic.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(HelpViewModel.WebBrowserSource))
            {
                HelpUrl = topic.BrowserVisible && System.IO.File.Exists(topic.WebBrowserSource)
                    ? topic.WebBrowserSource
                    : IndexPage;
            }
        };
    }

    /// <summary>
    /// The topic's caption and the way back through the topics shown.
    /// </summary>
    public HelpViewModel Topic { get; }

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
