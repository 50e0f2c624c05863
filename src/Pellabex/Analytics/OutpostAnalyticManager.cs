/*
 * Records app activity as analytics events: Init installs a property processor and attaches one
 * static handler per bootstrap, notification, scene, panel, reward, mercenary, matchmaking, game
 * and observer event. Each handler turns that event's arguments into key/value pairs and passes
 * them to AnalyticManager.LogEvent under one of the name constants. The three bootstrap events are
 * C# events with typed arguments. The rest arrive through EventManager as an untyped source plus
 * data0 and data1, which the handlers cast or pass through as they are. The class keeps no state
 * of its own. Handlers read only their arguments, AppUser.Instance and OutpostModel.LoadSceneData.
 * Nothing is recorded for an event raised before Init has run.
 */
using System.Collections.Generic;
using Pellabex.Outpost;
using Pellabex.Outpost.Bootstrap;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Game.Message;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.Rewards;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Analytics;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.Notifications;
using UnityEngine.SceneManagement;

namespace Pellabex.Analytics
{
    public class OutpostAnalyticManager
    {
        /// <summary>
        /// Event names passed as the first argument to AnalyticManager.LogEvent; changing a value
        /// changes the name under which that event is recorded.
        /// </summary>
        public const string BootstrapStep = "BootstrapStep";
        public const string BootstrapComplete = "BootstrapComplete";
        public const string BootstrapError = "BootstrapError";
        public const string PushNotificationToken = "PushNotificationToken";
        public const string PushNotificationMessage = "PushNotificationMessage";
        public const string RequestNotifiationPermision = "RequestNotificationPermision";
        public const string SceneChanged = "SceneChanged";
        public const string PanelNavigation = "PanelNavigation";
        public const string WebServiceError = "WebServiceError";
        public const string RewardUnlock = "RewardUnlock";
        public const string RewardUnlockError = "RewardUnlockError";
        public const string RewardForceCost = "RewardForceCost";
        public const string RewardForceCostError = "RewardForceCostError";
        public const string RewardForce = "RewardForce";
        public const string RewardForceError = "RewardForceError";
        public const string RewardOpen = "RewardOpen";
        public const string RewardOpenError = "RewardOpenError";
        public const string MercenaryUpgrade = "MercenaryUpgrade";
        public const string MercenarySelectionClosed = "MercenarySelectionClosed";
        public const string MercenarySelectionAccepted = "MercenarySelectionAccepted";
        public const string MatchmakingComplete = "MatchmakingComplete";
        public const string MatchmakingError = "MatchmakingError";
        public const string GameExit = "GameExit";
        public const string GameCancel = "GameCancel";
        public const string GameMatchmakingComplete = "GameMatchmakingComplete";
        public const string GameStart = "GameStart";
        public const string GameResult = "GameResult";
        public const string GameEnd = "GameEnd";
        public const string ChatMessage = "ChatMessage";
        public const string TeamBet = "TeamBet";
        public const string DeathBet = "DeathBet";
        public const string DeathBetResult = "DeathBetResult";
        public const string WeaponFire = "WeaponFire";
        public const string NewsOpen = "NewsOpen";
        
        /// <summary>
        /// Call once, before the events it listens for are raised. The BootstrapManager hooks use
        /// +=, so a second call would attach those handlers again and log each bootstrap event
        /// twice.
        /// </summary>
        public static void Init()
        {
            AnalyticManager.SetCustomPropertyProcessor(PropertyProcessor);

            // These three are typed delegates rather than the (source, data0, data1) shape of
            // EventManager callbacks, which is why their handlers take a step together with a time
            // or an error string.
            BootstrapManager.BootstrapProgress += BootstrapManagerOnBootstrapProgress;
            BootstrapManager.BootstrapComplete += BootstrapManagerOnBootstrapComplete;
            BootstrapManager.BootstrapError += BootstrapManagerOnBootstrapError;

            // From here on, each handler receives the payload as two untyped objects, and the
            // meaning of data0 and data1 is whatever that event's sender places in them.
            EventManager.On(NotificationManager.EventPushNotificationToken, OnNotificationManagerPushNotificationToken);
            EventManager.On(NotificationManager.EventPushNotificationMessage, OnNotificationManagerPushNotificationMessage);
            EventManager.On(NotificationManager.EventRequestNotificationPermission, OnNotificationManagerRequestNotificationRequest);
            
            EventManager.On(OutpostApp.EventSceneChange, OnOutpostAppSceneChange);
            
            EventManager.On(OutpostView.EventPanelSnapStart, OnOutpostViewPanelSnapStart);
            EventManager.On(WebServiceManager.EventRequestError, OnWebServiceManagerRequestError);
            
            EventManager.On(RewardManager.EventRewardUnlock, OnRewardManagerRewardUnlock);
            EventManager.On(RewardManager.EventRewardUnlockError, OnRewardManagerRewardUnlockError);
            EventManager.On(RewardManager.EventRewardForceCost, OnRewardManagerRewardForceCost);
            EventManager.On(RewardManager.EventRewardForceCostError, OnRewardManagerRewardForceCostError);
            EventManager.On(RewardManager.EventRewardForce, OnRewardManagerRewardForce);
            EventManager.On(RewardManager.EventRewardForceError, OnRewardManagerRewardForceError);
            EventManager.On(RewardManager.EventRewardOpen, OnRewardManagerRewardOpen);
            EventManager.On(RewardManager.EventRewardOpenError, OnRewardManagerRewardOpenError);
            
            EventManager.On(MercenaryInfoPopupView.EventUpgrade, OnMercenaryInfoPopupViewUpgrade);
            EventManager.On(MercenarySelectionPanelView.EventClosed, OnMercenarySelectionPanelViewClosed);
            EventManager.On(MercenarySelectionPanelView.EventAccepted, OnMercenarySelectionPanelViewAccepted);
            
            EventManager.On(MatchmakingManager.EventMatchmakingComplete, OnMatchmakingManagerMatchmakingComplete);
            EventManager.On(MatchmakingManager.EventMatchmakingError, OnMatchmakingManagerMatchmakingError);
            
            EventManager.On(GameUIView.EventExit, OnGameUIVIewExit);
            EventManager.On(GameMessageProcessor.EventGameCancel, OnGameMessageProcessorGameCancel);
            EventManager.On(GameMessageProcessor.EventMatchmakingComplete, OnGameMessageProcessorMatchmakingComplete);
            EventManager.On(GameMessageProcessor.EventGameStart, OnGameMessageProcessorGameStart);
            EventManager.On(GameMessageProcessor.EventGameResult, OnGameMessageProcessorGameResult);
            EventManager.On(GameMessageProcessor.EventGameEnd, OnGameMessageProcessorGameEnd);
            
            EventManager.On(ObserverMessageProcessor.EventChatMessage, OnObserverMessageProcessorChatMessage);
            EventManager.On(ObserverMessageProcessor.EventTeamBet, OnObserverMessageProcessorTeamBet);
            EventManager.On(ObserverMessageProcessor.EventDeathBet, OnObserverMessageProcessorDeathBet);
            EventManager.On(ObserverMessageProcessor.EventDeathBetResult, OnObserverMessageProcessorDeathBetResult);
            
            EventManager.On(NewsPanelView.EventOpen, OnNewsPanelViewOpen);
        }

        /// <summary>
        /// Adds seven user stats, each turned into a string with ToString, under "u:"-prefixed keys
        /// to the dictionary AnalyticManager passes in. When AppUser.Instance is null it returns
        /// early, so events raised before the user exists carry no user stats. Dictionary.Add
        /// throws ArgumentException on an existing key, so the incoming event data must not already
        /// contain any of these keys.
        /// </summary>
        private static void PropertyProcessor(IDictionary<string, object> eventData)
        {
            if (AppUser.Instance == null)
            {
                return;
            }
            
            AppUser appUser = AppUser.Instance;
            eventData.Add("u:xp", appUser.Xp.ToString());
            eventData.Add("u:level", appUser.Level.ToString());
            eventData.Add("u:elo", appUser.Elo.ToString());
            eventData.Add("u:arena", appUser.ArenaIndex.ToString());
            eventData.Add("u:soft", appUser.SoftCurrency.ToString());
            eventData.Add("u:hard", appUser.HardCurrency.ToString());
            eventData.Add("u:tut", appUser.TutorialComplete.ToString());
        }

        private static void BootstrapManagerOnBootstrapProgress(BootstrapStep step, float time)
        {
            AnalyticManager.LogEvent(BootstrapStep, "step", step, "time", time);
        }
        
        private static void BootstrapManagerOnBootstrapComplete()
        {
            AnalyticManager.LogEvent(BootstrapComplete);
        }
        
        private static void BootstrapManagerOnBootstrapError(BootstrapStep step, string error)
        {
            AnalyticManager.LogEvent(BootstrapError, "step", step, "error", error);
        }
        
        private static void OnNotificationManagerPushNotificationToken(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(PushNotificationToken);
        }
        
        private static void OnNotificationManagerPushNotificationMessage(object source, object data0, object data1)
        {
            // data0 as string gives null for a missing or non-string payload, so the id is then
            // logged as null instead of throwing.
            AnalyticManager.LogEvent(PushNotificationMessage, "id", data0 as string);
        }
        
        private static void OnNotificationManagerRequestNotificationRequest(object source, object data0, object data1)
        {
            // (long)data1 unboxes, so data1 must be a boxed long. Null throws
            // NullReferenceException, and any other boxed type, even an int, throws
            // InvalidCastException.
            AnalyticManager.LogEvent(RequestNotifiationPermision, "response", data0 as string, "utcDate", (long)data1);
        }

        /// <summary>
        /// data1 must be a boxed UnityEngine.Scene or the cast throws. Only the Main and Net build
        /// indexes produce an event; loading any other scene logs nothing.
        /// </summary>
        private static void OnOutpostAppSceneChange(object source, object data0, object data1)
        {
            switch (((Scene) data1).buildIndex)
            {
                case (int) OutpostSceneConstants.SceneIndex.Main:
                    // LoadSceneData must hold a MainSceneData when the main scene loads, or this
                    // cast throws InvalidCastException. The exit mode stored there is logged with
                    // the scene name "main".
                    MainSceneData mainSceneData = (MainSceneData) OutpostModel.LoadSceneData;
                    AnalyticManager.LogEvent(SceneChanged, "scene", "main", "exitMode", mainSceneData.GameControllerExitMode);
                    break;
                case (int) OutpostSceneConstants.SceneIndex.Net:
                    // The Net scene likewise expects GameSceneData. It is logged under the scene
                    // name "game" with both its game mode and its user mode.
                    GameSceneData gameSceneData = (GameSceneData) OutpostModel.LoadSceneData;
                    AnalyticManager.LogEvent(SceneChanged, "scene", "game", "gameMode", gameSceneData.GameMode, "userMode", gameSceneData.GameUserMode);
                    break;
            }
        }

        private static void OnOutpostViewPanelSnapStart(object source, object data0, object data1)
        {
            // The old and new panel values are passed through uncast, so whatever the sender put
            // in data0 and data1 is recorded as is.
            AnalyticManager.LogEvent(PanelNavigation, "old", data0, "new", data1);
        }

        private static void OnWebServiceManagerRequestError(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(WebServiceError, "error", data0, "code", data1);
        }

        private static void OnRewardManagerRewardUnlock(object source, object data0, object data1)
        {
            // as yields null for a missing or differently typed payload, so the guard below skips
            // logging instead of throwing. The force-cost, force, open and mercenary-upgrade
            // handlers follow the same pattern.
            RewardUnlockResponse rewardUnlockResponse = data0 as RewardUnlockResponse;

            if (rewardUnlockResponse != null)
            {
                // Only the response itself is checked, so a valid response must carry a non-null
                // Reward for its RewardId to be read.
                AnalyticManager.LogEvent(RewardUnlock, "rewardId", rewardUnlockResponse.Reward.RewardId);
            }
        }

        private static void OnRewardManagerRewardUnlockError(object source, object data0, object data1)
        {
            // The error payload is logged uncast. The other reward and matchmaking error handlers
            // do the same with their data0.
            AnalyticManager.LogEvent(RewardUnlockError, "error", data0);
        }

        private static void OnRewardManagerRewardForceCost(object source, object data0, object data1)
        {
            RewardForceCostResponse rewardForceCostResponse = data0 as RewardForceCostResponse;

            if (rewardForceCostResponse != null)
            {
                // Only the hard-currency cost is recorded; the response's other fields are not
                // logged.
                AnalyticManager.LogEvent(RewardForceCost, "cost", rewardForceCostResponse.HardCurrencyCost);
            }
        }

        private static void OnRewardManagerRewardForceCostError(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(RewardForceCostError, "error", data0);
        }

        private static void OnRewardManagerRewardForce(object source, object data0, object data1)
        {
            RewardForceResponse rewardForceResponse = data0 as RewardForceResponse;

            if (rewardForceResponse != null)
            {
                AnalyticManager.LogEvent(RewardForce, "rewardId", rewardForceResponse.RewardId, "cost", rewardForceResponse.HardCurrencyCost);
            }
        }

        private static void OnRewardManagerRewardForceError(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(RewardForceError, "error", data0);
        }

        private static void OnRewardManagerRewardOpen(object source, object data0, object data1)
        {
            RewardOpenResponse rewardOpenResponse = data0 as RewardOpenResponse;

            if (rewardOpenResponse != null)
            {
                AnalyticManager.LogEvent(RewardOpen, "rewardId", rewardOpenResponse.RewardId);
            }
        }

        private static void OnRewardManagerRewardOpenError(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(RewardOpenError, "error", data0);
        }

        private static void OnMercenaryInfoPopupViewUpgrade(object source, object data0, object data1)
        {
            MercenaryUpgradeResponse mercenaryUpgradeResponse = data0 as MercenaryUpgradeResponse;

            if (mercenaryUpgradeResponse != null)
            {
                // Mercenary is read without its own null check; the class id and the level from
                // the response are recorded.
                AnalyticManager.LogEvent(MercenaryUpgrade, "classId", mercenaryUpgradeResponse.Mercenary.ClassId, "level", mercenaryUpgradeResponse.Mercenary.Level);
            }
        }

        private static void OnMercenarySelectionPanelViewClosed(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(MercenarySelectionClosed);
        }

        private static void OnMercenarySelectionPanelViewAccepted(object source, object data0, object data1)
        {
            // Unlike PropertyProcessor, this reads AppUser.Instance without a null check, so the
            // user and its SelectedMercenary must both be set whenever the accept event fires. The
            // class logged is the one selected at that moment, taken from AppUser rather than from
            // the event payload.
            AnalyticManager.LogEvent(MercenarySelectionAccepted, "classId", AppUser.Instance.SelectedMercenary.ClassId);
        }

        private static void OnMatchmakingManagerMatchmakingComplete(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(MatchmakingComplete, "error", data0, "code", data1);
        }

        private static void OnMatchmakingManagerMatchmakingError(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(MatchmakingError, "error", data0);
        }

        private static void OnGameUIVIewExit(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(GameExit);
        }

        private static void OnGameMessageProcessorGameCancel(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(GameCancel);
        }

        private static void OnGameMessageProcessorMatchmakingComplete(object source, object data0, object data1)
        {
            // data0 is recorded under "observed" without a cast.
            AnalyticManager.LogEvent(GameMatchmakingComplete, "observed", data0);
        }

        private static void OnGameMessageProcessorGameStart(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(GameStart);
        }

        private static void OnGameMessageProcessorGameResult(object source, object data0, object data1)
        {
            // GameResult and GameEnd both record data0 under "success", so the two are told apart
            // only by their event names.
            AnalyticManager.LogEvent(GameResult, "success", data0);
        }

        private static void OnGameMessageProcessorGameEnd(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(GameEnd, "success", data0);
        }

        private static void OnObserverMessageProcessorChatMessage(object source, object data0, object data1)
        {
            // The chat, team-bet and death-bet handlers log only the event name and ignore their
            // payloads. The death-bet result handler below is the only observer handler that
            // records data0.
            AnalyticManager.LogEvent(ChatMessage);
        }

        private static void OnObserverMessageProcessorTeamBet(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(TeamBet);
        }

        private static void OnObserverMessageProcessorDeathBet(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(DeathBet);
        }

        private static void OnObserverMessageProcessorDeathBetResult(object source, object data0, object data1)
        {
            AnalyticManager.LogEvent(DeathBetResult, "result", data0);
        }

        private static void OnWeaponMessageProcessorWeaponFire(object source, object data0, object data1)
        {
        }

        private static void OnNewsPanelViewOpen(object source, object data0, object data1)
        {
            // data0.ToString() throws NullReferenceException when the open event carries no
            // payload, whereas the as-casts in other handlers would log null.
            AnalyticManager.LogEvent(NewsOpen, "id", data0.ToString());
        }
    }
}
