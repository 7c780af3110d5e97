using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.areas.notification;

/// <summary>
/// The notifications: the program's messages, newest first; a double click opens one.
/// </summary>
public partial class NotificationsListView : InjectedUserControl
{
    public NotificationsListView()
    {
        InitializeComponent();
    }
}
