using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.model.enums.notification;
using lanbenia.pnds.service.notification;
using Notification = lanbenia.pnds.model.modules.notification.NotificationMessage;

namespace lanbenia.pnds.tests.viewmodel.application;

/// <summary>
/// The notification area as the main window fills it (a refused write or store adds a message
/// pointing at the error list) and the notifications window reads it (NotificationsListViewModel
/// receives each new message and marks an opened one read), through the notification service.
/// </summary>
public class NotificationAreaTests
{
    [Fact]
    public void ANewNotificationIsAnnouncedOnceAndAnOpenedOneIsRead()
    {
        var service = new NotificationService();
        var message = new Notification { Title = "Device Errors", Action = NotificationMessageAction.NavigateToErrorList };
        var announced = new List<Notification>();
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<Notification>(recipient, (_, m) => announced.Add(m));

        service.AddMessage(message);
        service.AddMessage(message);
        WeakReferenceMessenger.Default.Unregister<Notification>(recipient);
        service.ReadMessage(message);

        Assert.Same(message, Assert.Single(announced));
        Assert.Same(message, Assert.Single(service.Messages));
        Assert.True(message.IsRead);
        Assert.NotEqual(default, message.Timestamp);
        Assert.Throws<ArgumentException>(() => service.ReadMessage(new Notification { Title = "Other" }));
    }
}
