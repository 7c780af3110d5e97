/*
 * Shows the notification service's messages in a bound list, seeded newest first and grown at the
 * front as new notifications arrive through the messenger. Marking a message read happens in the
 * service, after which the list is refilled and the unread count recounted. Opening a message also
 * raises NotificationActionTriggered with the message's action.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.model.enums.notification;
using lanbenia.pnds.service.notification;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.wpfbase.utils;
using Notification = lanbenia.pnds.model.modules.notification.NotificationMessage;

namespace lanbenia.pnds.viewmodel.application.areas.notification;

/// <summary>
/// The notifications window: every notification the notification service holds, newest first,
/// with the count of unread ones; opening one marks it read and triggers its action.
/// </summary>
public partial class NotificationsListViewModel : ObservableRecipient, IRecipient<Notification>
{
    private readonly NotificationService _notificationService;

    public NotificationsListViewModel(NotificationService notificationService)
    {
        _notificationService = notificationService;
        Messages = new ObservableCollection<Notification>(notificationService.Messages.OrderByDescending(message => message.Timestamp));
        IsActive = true;
        UpdateUnreadCount();
    }

    public event NotificationActionTriggeredEventHandler? NotificationActionTriggered;

    public ObservableCollection<Notification> Messages { get; }

    [ObservableProperty] private int _unreadCount;

    public void Receive(Notification message)
    {
        // The messenger may deliver on any thread; the change to the bound list always runs on the
        // UI thread.
        WpfApplicationInvoker.Invoke(() =>
        {
            // Index 0 keeps newest first, matching the constructor's order.
            Messages.Insert(0, message);
            UpdateUnreadCount();
        });
    }

    [RelayCommand]
    private void OpenMessage(Notification message)
    {
        _notificationService.ReadMessage(message);
        RefreshMessages();
        // Subscribers get the action first; an error-list action also opens the error list area.
        NotificationActionTriggered?.Invoke(message.Action);
        if (message.Action == NotificationMessageAction.NavigateToErrorList)
            WeakReferenceMessenger.Default.Send(new OpenAreaMessage { Type = AreaType.ErrorList });
    }

    [RelayCommand]
    private void MarkAllAsRead()
    {
        // Each unread message is read through the service, and the list is refilled once
        // afterwards rather than per message.
        foreach (var message in Messages.Where(message => !message.IsRead))
        {
            _notificationService.ReadMessage(message);
        }

        RefreshMessages();
    }

    [RelayCommand]
    private void WindowClosed()
    {
        WeakReferenceMessenger.Default.Send(new WindowStateMessage { State = WindowStateInformation.Closed, WindowType = GetType() });
    }

    /// <summary>
    /// The messages are plain objects, so a read flag shows only once the list is refilled.
    /// </summary>
    private void RefreshMessages()
    {
        // The copy is taken before Clear, so the same items come back in the same order.
        var messages = Messages.ToList();
        Messages.Clear();
        messages.ForEach(Messages.Add);
        UpdateUnreadCount();
    }

    private void UpdateUnreadCount() => UnreadCount = Messages.Count(message => !message.IsRead);
}
