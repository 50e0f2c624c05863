/*
 * Sends reward actions (unlock, force-cost lookup, force, open) to the server through retriable
 * web requests and applies the answers to the local user's reward map. Each public call passes the
 * caller's optional Action<bool> as extraData, so the completion or error handler for that request
 * can report success or failure back to it. Every outcome is reported three ways in a fixed order:
 * the callback first, then an EventManager dispatch under one of the string event names, then the
 * matching static C# event. Unlocking schedules a local notification per reward, while forcing and
 * opening cancel it; the platform notification id is kept in PlayerPrefs so a later cancel can
 * find it.
 */
using System;
using BestHTTP;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Net;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.Notifications;
using Pellabex.Parzival.Platform;
using Pellabex.Senso.Model.Net;
using UnityEngine;

namespace Pellabex.Outpost.Rewards
{
    /// <summary>
    /// Holds no fields of its own; the only state it touches is AppUser.Instance,
    /// ConfigManager.Config and PlayerPrefs.
    /// </summary>
    public static class RewardManager
    {
        /// <summary>
        /// Events come in success/error pairs; each is raised after the request's callback and
        /// after the EventManager dispatch of the same outcome.
        /// </summary>
        public static event RewardUnlockEventHandler RewardUnlock;
        public static event RewardUnlockErrorEventHandler RewardUnlockError;

        public static event RewardForceCostEventHandler RewardForceCost;
        public static event RewardForceCostErrorEventHandler RewardForceCostError;

        public static event RewardForceEventHandler RewardForce;
        public static event RewardForceErrorEventHandler RewardForceError;

        public static event RewardOpenEventHandler RewardOpen;
        public static event RewardOpenErrorEventHandler RewardOpenError;

        /// <summary>
        /// Network-error handlers dispatch a RequestError under the error names, while
        /// handler-detected failures dispatch a string message, so listeners on an error name can
        /// receive either payload type.
        /// </summary>
        public const string EventRewardUnlock = "RewardManager.RewardUnlock";
        public const string EventRewardUnlockError = "RewardManager.RewardUnlockError";

        public const string EventRewardForceCost = "RewardManager.RewardForceCost";
        public const string EventRewardForceCostError = "RewardManager.RewardForceCostError";

        public const string EventRewardForce = "RewardManager.RewardForce";
        public const string EventRewardForceError = "RewardManager.RewardForceError";

        public const string EventRewardOpen = "RewardManager.RewardOpen";
        public const string EventRewardOpenError = "RewardManager.RewardOpenError";

        public delegate void RewardUnlockEventHandler(RewardUnlockResponse rewardUnlockResponse);
        public delegate void RewardUnlockErrorEventHandler(string message);

        public delegate void RewardForceCostEventHandler(RewardForceCostResponse rewardForceCostResponse);
        public delegate void RewardForceCostErrorEventHandler(string message);

        /// <summary>
        /// Force and open pass the local Reward as well, which by then has already been removed
        /// from the user's reward map.
        /// </summary>
        public delegate void RewardForceEventHandler(RewardForceResponse rewardForceResponse, Reward reward);
        public delegate void RewardForceErrorEventHandler(string message);

        public delegate void RewardOpenEventHandler(RewardOpenResponse rewardOpenResponse, Reward reward);
        public delegate void RewardOpenErrorEventHandler(string message);

        /// <summary>
        /// The request is only queued here, so the notification popup check below runs at once and
        /// does not wait for the server's answer.
        /// </summary>
        public static void UnlockReward(Reward reward, Action<bool> callback = null)
        {
            var rewardRequest = new RewardRequest(reward.Id);
            OutpostWebServiceManager.RetriableRequest("reward/unlock", rewardRequest, OnRewardUnlockComplete, OnRewardUnlockError, extraData: callback);

            // Only rewards whose Type is "default" can trigger the notification permission popup.
            if (reward.Type == "default")
            {
                // Display explanation popup for notifications to start the conversion 
                var ticks = DateTime.UtcNow.Ticks;
                // Converts the configured seconds to ticks, for example 3600 s × 10,000,000 ticks
                // per second = 36,000,000,000 ticks.
                var checkDuration = ConfigManager.Config.TimeBetweenNotificationPermissionRequest * TimeSpan.TicksPerSecond;

                // PlayerPrefs has no long type, so the tick count is stored as a string. With no
                // stored value the default "0" makes the difference the whole current tick count,
                // so the popup shows unless the configured wait is larger. A non-numeric stored
                // string makes Convert.ToInt64 throw.
                var lastNotificationRequestTicks = Convert.ToInt64(PlayerPrefs.GetString("last_notification_request", "0"));
                if ((ticks - lastNotificationRequestTicks) > checkDuration)
                {
                    NotificationManager.EnableNotificationsPopup();
                }
            }
        }

        /// <summary>
        /// Changes no local state; the cost response is only handed on through the callback and the
        /// events.
        /// </summary>
        public static void GetForceRewardCost(Reward reward, Action<bool> callback = null)
        {
            var rewardRequest = new RewardRequest(reward.Id);
            OutpostWebServiceManager.RetriableRequest("reward/force/cost", rewardRequest, OnRewardForceCostComplete, OnRewardForceCostError, extraData: callback);
        }

        /// <summary>
        /// The server answer is applied in OnRewardForceComplete, which updates the user and
        /// removes the reward.
        /// </summary>
        public static void ForceReward(Reward reward, Action<bool> callback = null)
        {
            var rewardRequest = new RewardRequest(reward.Id);
            OutpostWebServiceManager.RetriableRequest("reward/force", rewardRequest, OnRewardForceComplete, OnRewardForceError, extraData: callback);
        }

        /// <summary>
        /// The server answer is applied in OnRewardOpenComplete, which can also add a free reward.
        /// </summary>
        public static void OpenReward(Reward reward, Action<bool> callback = null)
        {
            var rewardRequest = new RewardRequest(reward.Id);
            OutpostWebServiceManager.RetriableRequest("reward/open", rewardRequest, OnRewardOpenComplete, OnRewardOpenError, extraData: callback);
        }

        // =========================================================
        // CALLBACKS
        // =========================================================

        private static void OnRewardUnlockComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            // The as-cast gives null both when data is null and when it is another type, and
            // either case falls to the else branch.
            var rewardUnlockResponse = data as RewardUnlockResponse;
            if (rewardUnlockResponse != null)
            {
                var rewardId = rewardUnlockResponse.Reward.Id;
                var appUser = AppUser.Instance;
                // The server's reward id is used to find the local Reward object, so the end date
                // goes onto the instance the rest of the app holds, not onto the response copy.
                if (appUser.RewardMap.ContainsKey(rewardId))
                {
                    var reward = appUser.RewardMap[rewardId];
                    reward.SetUnlockEndDate(Reward.ParseUnlockEndDate(rewardUnlockResponse.Reward.UnlockEndDate));

                    // The callback runs before any event, so a caller sees true before listeners
                    // react.
                    if (extraData is Action<bool>) ((Action<bool>)extraData)(true);

                    EventManager.Dispatch(null, EventRewardUnlock, rewardUnlockResponse);
                    if (RewardUnlock != null) RewardUnlock(rewardUnlockResponse);

                    // A notification is only scheduled when the stored flag is exactly 1, and a
                    // missing key counts as 0.
                    if (PlayerPrefs.GetInt("notifications_enabled", 0) == 1)
                    {
                        ScheduleRewardLocalNotification(reward);
                    }
                }
                else
                {
                    // Reached when the server unlocked a reward that the local map does not hold;
                    // the caller gets false and the unlock error event fires.
                    var message = string.Format("[RewardManager.OnRewardUnlockComplete] missing reward {0}", rewardUnlockResponse.Reward.Id);
                    Debug.LogWarning(message);

                    if (extraData is Action<bool>) ((Action<bool>)extraData)(false);

                    EventManager.Dispatch(null, EventRewardUnlockError, message);
                    if (RewardUnlockError != null) RewardUnlockError(message);
                }
            }
            else
            {
                if (extraData is Action<bool>) ((Action<bool>)extraData)(false);

                ProcessError("[RewardManager.OnRewardUnlockComplete] rewardUnlockResponse is null");
                EventManager.Dispatch(null, EventRewardUnlockError, "[RewardManager.OnRewardUnlockComplete] rewardUnlockResponse is null");
                if (RewardUnlockError != null) RewardUnlockError("[RewardManager.OnRewardUnlockComplete] rewardUnlockResponse is null");
            }
        }

        private static void OnRewardForceCostComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            var rewardForceCostResponse = data as RewardForceCostResponse;
            if (rewardForceCostResponse != null)
            {
                if (extraData is Action<bool>) ((Action<bool>)extraData)(true);

                EventManager.Dispatch(null, EventRewardForceCost, rewardForceCostResponse);
                if (RewardForceCost != null) RewardForceCost(rewardForceCostResponse);
            }
            else
            {
                if (extraData is Action<bool>) ((Action<bool>)extraData)(false);

                ProcessError("[RewardManager.OnRewardForceCostComplete] rewardForceCostResponse is null");
                EventManager.Dispatch(null, EventRewardForceCostError, "[RewardManager.OnRewardForceCostComplete] rewardForceCostResponse is null");
                if (RewardForceCostError != null) RewardForceCostError("[RewardManager.OnRewardForceCostComplete] rewardForceCostResponse is null");
            }
        }

        private static void OnRewardForceComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            var rewardForceResponse = data as RewardForceResponse;
            if (rewardForceResponse != null)
            {
                // The force response carries the id directly as RewardId, unlike the unlock
                // response, which nests it in a Reward.
                var rewardId = rewardForceResponse.RewardId;
                var appUser = AppUser.Instance;
                if (appUser.RewardMap.ContainsKey(rewardId))
                {
                    var reward = appUser.RewardMap[rewardId];
                    // User and mercenary updates are applied before the reward is removed; the
                    // local reference is kept so the events below still receive it.
                    appUser.ProcessUserUpdateData(rewardForceResponse.UserUpdateData);
                    appUser.ProcessMercenaryUpdateData(rewardForceResponse.MercenaryUpdateData);
                    appUser.RemoveReward(reward);

                    if (extraData is Action<bool>) ((Action<bool>)extraData)(true);

                    EventManager.Dispatch(null, EventRewardForce, rewardForceResponse, reward);
                    if (RewardForce != null) RewardForce(rewardForceResponse, reward);

                    // Runs after the events, so a pending unlock notification is dropped once the
                    // reward is gone.
                    CancelRewardLocalNotification(reward);
                }
                else
                {
                    var message = string.Format("[RewardManager.OnRewardForceComplete] missing reward {0}", rewardForceResponse.RewardId);
                    Debug.LogWarning(message);

                    if (extraData is Action<bool>) ((Action<bool>)extraData)(false);

                    EventManager.Dispatch(null, EventRewardForceError, message);
                    if (RewardForceError != null) RewardForceError(message);
                }
            }
            else
            {
                if (extraData is Action<bool>) ((Action<bool>)extraData)(false);

                ProcessError("[RewardManager.OnRewardForceComplete] rewardForceResponse is null");
                EventManager.Dispatch(null, EventRewardForceError, "[RewardManager.OnRewardForceComplete] rewardForceResponse is null");
                if (RewardForceError != null) RewardForceError("[RewardManager.OnRewardForceComplete] rewardForceResponse is null");
            }
        }

        private static void OnRewardOpenComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            var rewardOpenResponse = data as RewardOpenResponse;
            if (rewardOpenResponse != null)
            {
                var rewardId = rewardOpenResponse.RewardId;
                var appUser = AppUser.Instance;
                if (appUser.RewardMap.ContainsKey(rewardId))
                {
                    var reward = appUser.RewardMap[rewardId];
                    appUser.ProcessUserUpdateData(rewardOpenResponse.UserUpdateData);
                    appUser.ProcessMercenaryUpdateData(rewardOpenResponse.MercenaryUpdateData);
                    appUser.RemoveReward(reward);

                    // A free reward is added only when FreeReward exists and its RewardId is
                    // non-empty; a null FreeReward gives null here and is skipped.
                    if (!string.IsNullOrEmpty((rewardOpenResponse.FreeReward != null) ? rewardOpenResponse.FreeReward.RewardId : null))
                    {
                        // Add the free reward
                        appUser.AddReward(Reward.FromRewardData(rewardOpenResponse.FreeReward));
                    }

                    if (extraData is Action<bool>) ((Action<bool>)extraData)(true);

                    EventManager.Dispatch(null, EventRewardOpen, rewardOpenResponse, reward);
                    if (RewardOpen != null) RewardOpen(rewardOpenResponse, reward);

                    // Same cleanup as a forced reward; an opened reward needs no unlock reminder.
                    CancelRewardLocalNotification(reward);
                }
                else
                {
                    var message = string.Format("[RewardManager.OnRewardOpenComplete] missing reward {0}", rewardOpenResponse.RewardId);
                    Debug.LogWarning(message);

                    if (extraData is Action<bool>) ((Action<bool>)extraData)(false);

                    EventManager.Dispatch(null, EventRewardOpenError, message);
                    if (RewardOpenError != null) RewardOpenError(message);
                }
            }
            else
            {
                if (extraData is Action<bool>) ((Action<bool>)extraData)(false);

                ProcessError("[RewardManager.OnRewardOpenComplete] rewardForceResponse is null");
                EventManager.Dispatch(null, EventRewardOpenError, "[RewardManager.OnRewardOpenComplete] rewardForceResponse is null");
                if (RewardOpenError != null) RewardOpenError("[RewardManager.OnRewardOpenComplete] rewardForceResponse is null");
            }
        }

        /// <summary>
        /// The four network-error handlers share this shape. The status code is not used, the
        /// EventManager payload is the RequestError, and the C# event gets the message text.
        /// </summary>
        private static void OnRewardUnlockError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            if (extraData is Action<bool>) ((Action<bool>)extraData)(false);

            ProcessError(message);
            EventManager.Dispatch(null, EventRewardUnlockError, error);
            if (RewardUnlockError != null) RewardUnlockError(message);
        }

        private static void OnRewardForceCostError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            if (extraData is Action<bool>) ((Action<bool>)extraData)(false);

            ProcessError(message);
            EventManager.Dispatch(null, EventRewardForceCostError, error);
            if (RewardForceCostError != null) RewardForceCostError(message);
        }

        private static void OnRewardForceError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            if (extraData is Action<bool>) ((Action<bool>)extraData)(false);

            ProcessError(message);
            EventManager.Dispatch(null, EventRewardForceError, error);
            if (RewardForceError != null) RewardForceError(message);
        }

        private static void OnRewardOpenError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            if (extraData is Action<bool>) ((Action<bool>)extraData)(false);

            ProcessError(message);
            EventManager.Dispatch(null, EventRewardOpenError, error);
            if (RewardOpenError != null) RewardOpenError(message);
        }

        /// <summary>
        /// Only logs; it does not raise events or call the callback, which callers do themselves.
        /// </summary>
        private static void ProcessError(string error)
        {
            Debug.LogError(string.Format("[RewardManager.ProcessError] error {0}", error));
        }

        /// <summary>
        /// Cancels any earlier notification for this reward first, so unlocking again does not
        /// leave two pending reminders. The delay is the remaining unlock time truncated to whole
        /// seconds, for example 90.7 s becomes 90.
        /// </summary>
        public static void ScheduleRewardLocalNotification(Reward reward)
        {
            var id = string.Format("reward_notification_{0}", reward.Id);
            CancelRewardLocalNotification(reward);

            var localNotificationId = PlatformUtils.ScheduleLocalNotification(
                id,
                (int)reward.UnlockRemainingTime.TotalSeconds,
                LocalisationManager.GetLocale("reward_notification_title"),
                LocalisationManager.GetFormattedLocale("reward_notification_subtitle", LocalisationManager.GetLocale(reward.CMReward.LocaleId)),
                "reward_notification_ticker", string.Empty, "small_icon", "large_icon", -1, false
            );

            // The key "reward_notification_<id>" maps to the platform's notification id, which
            // CancelRewardLocalNotification reads back.
            PlayerPrefs.SetInt(id, localNotificationId);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// With a stored platform id it cancels by that number and deletes the key; without one it
        /// falls back to cancelling by the string id.
        /// </summary>
        public static void CancelRewardLocalNotification(Reward reward)
        {
            var id = string.Format("reward_notification_{0}", reward.Id);
            if (PlayerPrefs.HasKey(id))
            {
                var localNotificationId = PlayerPrefs.GetInt(id);
                PlatformUtils.CancelLocalNotification(localNotificationId);

                PlayerPrefs.DeleteKey(id);
                PlayerPrefs.Save();
            }
            else
            {
                PlatformUtils.CancelLocalNotificationById(id);
            }
        }
    }
}
