/*
 * Keeps notifications in a list, stamps and broadcasts each new one, and marks listed ones as
 * read.
 */
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.model.modules.notification;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lanbenia.pnds.service.notification;

public class NotificationService
{
    public List<NotificationMessage> Messages { get; set; } = new List<NotificationMessage>();

    public void AddMessage(NotificationMessage message)
    {
        // Duplicates under the message type's equality are ignored, so the timestamp is set and
        // the message is sent only on the first add.
        if (!Messages.Contains(message))
        {
            message.Timestamp = DateTime.Now;
            Messages.Add(message);

            WeakReferenceMessenger.Default.Send(message);
        }
    }

    public void ReadMessage(NotificationMessage message)
    {

        // Throws ArgumentException when no listed message matches with ==.
        NotificationMessage listMessage = Messages.FirstOrDefault(m => m == message) ?? throw new ArgumentException($"Message '{message.Title}' '{message.Content}' is not found in the service.");

        listMessage.IsRead = true;
    }
}
