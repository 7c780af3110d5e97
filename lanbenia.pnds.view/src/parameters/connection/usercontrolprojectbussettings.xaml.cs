/*
 * Code-behind for a project bus settings control whose only logic sends a hyperlink's navigation
 * request to the system browser.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.parameters.connection;

/// <summary>
///   Interaktionslogik für UserControlProjectBusSettings.xaml
/// </summary>
public partial class UserControlProjectBusSettings
{
    public UserControlProjectBusSettings()
    {
        InitializeComponent();
    }

    private void OnNpcapDownloadRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        application.startup.HtmlLinkTextBehavior.OpenInBrowser(e.Uri);
        // Marking the event handled keeps WPF's own hyperlink navigation from acting on the same
        // URI.
        e.Handled = true;
    }
}
