using System;
using System.Collections.Generic;
using Google.Impl;
using Prime31;
using UnityEngine;

namespace Pellabex.Parzival.Platform
{
  public class PlatformUtils
  {
    private static readonly Dictionary<int, Action<string[], bool[]>> requestPermissionCallbacks =
      new Dictionary<int, Action<string[], bool[]>>();

    private static bool listeningForRequestPermissions;
    private static int nextRequestPermissionCode;
    private static string platformId;

    private static readonly Dictionary<string, int> localNotificationMap = new Dictionary<string, int>();

    public static string PlatformId
    {
      get
      {
        if (!string.IsNullOrEmpty(platformId)) return platformId;

        platformId = "undefined";

        switch (Application.platform)
        {
          case RuntimePlatform.Android:
            platformId = "android";
            break;

          case RuntimePlatform.IPhonePlayer:
            platformId = "ios";
            break;

          case RuntimePlatform.WindowsPlayer:
            platformId = "win";
            break;

          case RuntimePlatform.OSXPlayer:
            platformId = "osx";
            break;

          case RuntimePlatform.LinuxPlayer:
            platformId = "linux";
            break;

          case RuntimePlatform.WebGLPlayer:
            platformId = "web";
            break;

          default:
            throw new Exception(string.Format("[BootstrapManager.PlatformId] unsupported platform {0}",
              Application.platform));
        }

        return platformId;
      }
    }

    public static void Authenticate(Action<bool> callback)
    {
      #if !UNITY_EDITOR_OSX

      if (GooglePlayGames.PlayGamesPlatform.Instance.localUser.authenticated)
      {
        callback(true);

        return;
      }

      GooglePlayGames.BasicApi.PlayGamesClientConfiguration configuration =
        new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
          .Build();
      GooglePlayGames.PlayGamesPlatform.InitializeInstance(configuration);
      GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
      GooglePlayGames.PlayGamesPlatform.Activate();

      UnityEngine.Social.localUser.Authenticate(callback);
    
      #endif
    }

    public static void RequestPermissions(string[] permissions,
      Action<string[], bool[]> callback = null)
    {
      if (!listeningForRequestPermissions)
      {
        listeningForRequestPermissions = true;
        EtceteraAndroidManager.onRequestPermissionsResultEvent += EtceteraAndroidManagerOnRequestPermissionsResultEvent;
      }

      if (callback != null)
        requestPermissionCallbacks.Add(nextRequestPermissionCode, callback);

      EtceteraAndroid.requestPermissions(permissions, nextRequestPermissionCode++);
    }

    public static bool CheckPermission(string permission)
    {
      return EtceteraAndroid.checkSelfPermission(permission);
    }

    private static void EtceteraAndroidManagerOnRequestPermissionsResultEvent(EtceteraAndroidManager.PermissionsResult obj)
    {
      if (requestPermissionCallbacks.ContainsKey(obj.requestCode))
        requestPermissionCallbacks[obj.requestCode](obj.permissions, obj.grantResults);
    }

    public static void Share(string title, string content, string androidAction, string iOSUrl = null, string filePath = null)
    {
      EtceteraAndroid.shareWithNativeShareIntent(content, title, androidAction, filePath);
    }

    public static void AskForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, float hoursBetweenPrompts, string title, string message, string iOSITunesAppId)
    {
      EtceteraAndroid.askForReview(launchesUntilPrompt, Mathf.RoundToInt(hoursUntilFirstPrompt),
        Mathf.RoundToInt(hoursBetweenPrompts), title, message, false);
    }

    public static void AskForReview(string title, string message, string iOSITunesAppId)
    {
      EtceteraAndroid.askForReviewNow(title, message, false);
    }

    public static void OpenStoreReviewPage(string iOSITunesAppId)
    {
      EtceteraAndroid.openReviewPageInPlayStore(false);
    }

    public static int ScheduleLocalNotification(string id, int secondsFromNow, string title,
      string subtitle, string tickerText, string extraData = "", string smallIcon = "small_icon",
      string largeIcon = "large_icon", int requestCode = -1, bool vibrate = false)
    {
      AndroidNotificationConfiguration configuration = new AndroidNotificationConfiguration(secondsFromNow, title,
        subtitle, tickerText)
      {
        extraData = extraData,
        smallIcon = smallIcon,
        largeIcon = largeIcon,
        requestCode = requestCode,
        vibrate = vibrate
      };

      int localNotificationId = EtceteraAndroid.scheduleNotification(configuration);
      localNotificationMap[id] = localNotificationId;

      return localNotificationId;
    }

    public static bool CancelLocalNotificationById(string id)
    {
      if (!localNotificationMap.ContainsKey(id)) return false;

      CancelLocalNotification(localNotificationMap[id]);
      localNotificationMap.Remove(id);

      return true;
    }

    public static void CancelAllLocalNotifications()
    {
      EtceteraAndroid.cancelAllNotifications();
    }

    public static bool CancelLocalNotification(int localNotificationId)
    {
      bool foundById = false;

      foreach (string id in localNotificationMap.Keys)
      {
        if (localNotificationMap[id] != localNotificationId) continue;

        localNotificationMap.Remove(id);
        foundById = true;

        break;
      }

      EtceteraAndroid.cancelNotification(localNotificationId);

      return foundById;
    }
  }
}
