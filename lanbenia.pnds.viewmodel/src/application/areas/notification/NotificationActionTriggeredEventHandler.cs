/*
 * Handler signature for a triggered notification action, receiving that NotificationMessageAction.
 */
using lanbenia.pnds.model.enums.notification;

namespace lanbenia.pnds.viewmodel.application.areas.notification;

public delegate void NotificationActionTriggeredEventHandler(NotificationMessageAction action);
