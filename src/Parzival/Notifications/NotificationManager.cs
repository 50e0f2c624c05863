/*
 * Links Firebase push messaging and the in-game notification permission popup to the rest of the
 * app. Once Init subscribes to Firebase, each new token is posted to the server through
 * WebServiceManager.Shared and announced by an EventManager event. Incoming messages are announced
 * by message id only. The popup handlers record the user's choice and the time of the request in
 * PlayerPrefs, then dispatch a permission event with "yes", "no" or "closed". Choosing "notify me"
 * is what calls Init.
 */
using System;
using Firebase.Messaging;
using Pellabex.Outpost.Model.Net;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.Platform;
using Pellabex.Parzival.UI;
using UnityEngine;

namespace Pellabex.Parzival.Notifications
{
  public class NotificationManager
  {
    public const string EventPushNotificationToken = "NotificationManager.PushNotificationToken";
    public const string EventPushNotificationMessage = "NotificationManager.PushNotificationMessage";
    public const string EventRequestNotificationPermission =
      "NotificationManager.RequestNotificationPermission";

    public static void Init()
    {
      FirebaseMessaging.TokenReceived += OnFirebaseMessagingTokenReceived;
      FirebaseMessaging.MessageReceived += OnFirebaseMessagingMessageReceived;
    }

    private static void OnFirebaseMessagingTokenReceived(object sender, TokenReceivedEventArgs token)
    {
      Debug.Log(string.Format("[NotificationManager.OnFirebaseMessagingTokenReceived] token {0}", token.Token));

      UpdateNotificationToken(token.Token);

      // The token itself is not part of the event; listeners only learn that a new token was
      // received and sent.
      EventManager.Dispatch(null, EventPushNotificationToken, null, null);
    }

    private static void OnFirebaseMessagingMessageReceived(object sender, MessageReceivedEventArgs e)
    {
      Debug.Log(string.Format("[NotificationManager.OnFirebaseMessagingMessageReceived] message id {0}", e.Message.MessageId));

      EventManager.Dispatch(null, EventPushNotificationMessage, e.Message.MessageId, null);
    }

    public static void EnableNotificationsPopup()
    {
      UIManager.ShowNotificationPermissionPopup(EnableNotificationOnClose,
        EnableNotificationOnOptionSelected);
    }

    /// <summary>
    /// Dismissing the popup counts as a request too: the time is stored as UTC ticks in text form,
    /// so code comparing it must parse it back to a long.
    /// </summary>
    public static void EnableNotificationOnClose()
    {
      PlayerPrefs.SetString("last_notification_request", DateTime.UtcNow.Ticks.ToString());

      EventManager.Dispatch(null, EventRequestNotificationPermission, "closed", DateTime.UtcNow.Ticks);
    }

    /// <summary>
    /// Index 0 is cancel and 1 is notify me. Any other index changes nothing and dispatches no
    /// event.
    /// </summary>
    public static void EnableNotificationOnOptionSelected(uint optionIndex)
    {
      switch (optionIndex)
      {
        // CANCEL
        case 0:
        {
          PlayerPrefs.SetInt("notifications_enabled", 0);
          PlayerPrefs.SetString("last_notification_request", DateTime.UtcNow.Ticks.ToString());

          // Declining also clears every local notification already scheduled on the device.
          PlatformUtils.CancelAllLocalNotifications();

          EventManager.Dispatch(null, EventRequestNotificationPermission, "no", DateTime.UtcNow.Ticks);
          break;
        }
        // NOTIFY ME
        case 1:
        {
          PlayerPrefs.SetInt("notifications_enabled", 1);
          PlayerPrefs.SetString("last_notification_request", DateTime.UtcNow.Ticks.ToString());

          EventManager.Dispatch(null, EventRequestNotificationPermission, "yes", DateTime.UtcNow.Ticks);

          Init();
          break;
        }
      }
    }

    private static void UpdateNotificationToken(string token)
    {
      Debug.Log("SENDING request to update notification token");
      UserUpdateNotificationsRequest request = new UserUpdateNotificationsRequest(token);
      // Sent as a JSON POST body through the WebServiceRequestData overload. No callbacks are
      // given, so the result is seen only through WebServiceManager's events.
      WebServiceManager.Shared.Request("user/update/notifications", request);
    }
  }
}
