/*
 * Runs the app's start-up as a chain of stages: config, asset bundles, in-app purchases, social
 * sign-in, user login and push notifications. The static field step holds the stage last started.
 * Each stage method sets it, does its work, often through an asynchronous callback, and then calls
 * ProcessStep. ProcessStep reports progress and switches on step to start the following stage. On
 * failure ProcessError reports the current stage and the caller rewinds step to the stage before,
 * so calling Boostrap again re-runs the stage that failed. The user stage runs its own LoginState
 * machine: platform credentials first, then the stored id/uid pair, then creating a new account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Pellabex.Analytics;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Net;
using Pellabex.Parzival.Analytics;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Audio;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.Notifications;
using Pellabex.Parzival.Platform;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Pellabex.Outpost.Bootstrap
{
    /// <summary>
    /// All state lives in static fields shared by every caller. Overlapping runs would therefore
    /// read and write the same step, asset-bundle queue and login state.
    /// </summary>
    public static class BootstrapManager
    {
        // EVENTS
        public const string EventBootstrapProgress = "BootstrapManager.BootstrapProgress";
        /// <summary>
        /// Dispatched through EventManager with only the step and the WWW; the combined fraction
        /// across all bundles is passed only to the DownloadProgress C# event.
        /// </summary>
        public const string EventDownloadProgress = "BootstrapManager.DownloadProgress";
        /// <summary>
        /// Dispatched with no arguments once the PushNotifications stage has finished and
        /// ProcessStep has run for it.
        /// </summary>
        public const string EventBootsrapComplete = "BootstrapManager.BootstrapComplete";
        /// <summary>
        /// Dispatched with the step current when the error happened and the error text; callers
        /// rewind step only after this dispatch.
        /// </summary>
        public const string EventBootstrapError = "BootstrapManager.BootstrapError";
        
        // EVENT HANDLERS
        public delegate void BootstrapProgressEventHandler(BootstrapStep step, float time);
        /// <summary>
        /// Raised at every ProcessStep, together with the EventManager dispatch; time is the
        /// seconds of unscaled time since the previous ProcessStep.
        /// </summary>
        public static event BootstrapProgressEventHandler BootstrapProgress;
        /// <summary>
        /// progress is the fraction of the current asset-bundle run, from 0 to 1, counting finished
        /// bundles plus the share of the one loading.
        /// </summary>
        public delegate void BootstrapDownloadProgressEventHandler(BootstrapStep step, WWW www, float progress);
        public static event BootstrapDownloadProgressEventHandler DownloadProgress;
        public delegate void BootstrapCompleteEventHandler();
        /// <summary>
        /// Raised after the final stage, right after the EventBootsrapComplete dispatch.
        /// </summary>
        public static event BootstrapCompleteEventHandler BootstrapComplete;
        public delegate void BootstrapErrorEventHandler(BootstrapStep step, string error);
        /// <summary>
        /// Raised after the EventBootstrapError dispatch with the same step and error text.
        /// </summary>
        public static event BootstrapErrorEventHandler BootstrapError;

        /// <summary>
        /// Matches the seven named cases in ProcessStep's switch, from Default to
        /// PushNotifications.
        /// </summary>
        public const uint TotalSteps = 7;
        /// <summary>
        /// The stage last started, not the next one. ProcessStep reads it to pick what runs next,
        /// and error paths rewind it so a retry repeats the failed stage.
        /// </summary>
        private static BootstrapStep step;
        /// <summary>
        /// Unscaled time at the last ProcessStep. It starts at 0, so the first reported delta is
        /// the unscaled time since the game started.
        /// </summary>
        private static float time;
        
        // ASSETBUNDLE VARIABLES
        private static List<Tuple<string, int, bool, PostLoadAssetBundleActionType>> pendingAssetBundleData;
        /// <summary>
        /// Tuple fields are bundle id, version, embedded flag and post-load action. The bundle now
        /// loading stays at the head of pendingAssetBundleData until it loads, so
        /// OnAssetBundleLoaded can remove it by reference.
        /// </summary>
        private static Tuple<string, int, bool, PostLoadAssetBundleActionType> currentAssetBundleData;
        /// <summary>
        /// Size of the queue when the current asset-bundle run began; it is the denominator for
        /// combined download progress.
        /// </summary>
        private static int totalAssetBundleCount;
        
        // LOGIN VARIABLES
        private static LoginState login = LoginState.Default;

        
        /// <summary>
        /// Resumes from whatever step holds. On the first call step is Default, so config runs.
        /// After an error, the rewound step makes this re-run the stage that failed.
        /// </summary>
        public static void Boostrap()
        {
            ProcessStep();
        }


        /// <summary>
        /// Pass the stage that is already done, not the one to run. For example,
        /// BootstrapFrom(BootstrapStep.Config) starts with asset bundles, and
        /// BootstrapFrom(BootstrapStep.User) runs only push notifications.
        /// </summary>
        public static void BootstrapFrom(BootstrapStep step)
        {
            BootstrapManager.step = step;
            Boostrap();
        }
        

        /// <summary>
        /// Called once at the end of every stage and once at the start. It reports the finished
        /// step, then launches the next stage, which sets step itself and calls back here when
        /// done.
        /// </summary>
        private static void ProcessStep()
        {
            // The local shadows the field. The delta must be taken before the field is overwritten
            // on the next line.
            float time = UnityEngine.Time.unscaledTime - BootstrapManager.time;
            BootstrapManager.time = UnityEngine.Time.unscaledTime;
            
            Log($"[BootstrapManager.ProcessStep] {step} with delta time {time}");
            
            // Progress goes out on both channels: the string-keyed EventManager and the static C#
            // event.
            EventManager.Dispatch(null, BootstrapManager.EventBootstrapProgress, step, time);
            if (BootstrapProgress != null) BootstrapProgress(step, time);
            
            // Each case is the stage that just ended, and it starts the one after it. For example,
            // step == Social starts BootstrapUser.
            switch (step)
            {
                case BootstrapStep.Default:
                    BootstrapConfig();
                    break;
                
                case BootstrapStep.Config:
                    BootstrapAssetBundles();
                    break;

                case BootstrapStep.AssetBundles:
                    BootstrapIAP();
                    break;

                case BootstrapStep.IAP:
                    BootstrapSocial();
                    break;

                case BootstrapStep.Social:
                    BootstrapUser();
                    break;

                case BootstrapStep.User:
                    BootstrapPushNotifications();
                    break;

                // No stage method runs after this, so step stays PushNotifications; a further
                // Boostrap call would only re-raise completion.
                case BootstrapStep.PushNotifications:
                    EventManager.Dispatch(null, BootstrapManager.EventBootsrapComplete);
                    // Without subscribers the C# event is skipped; the EventManager dispatch above
                    // has already gone out.
                    if (BootstrapComplete == null) return;
                    BootstrapComplete();
                    break;
                
                // Any other step value only reports progress and starts nothing.
                default:
                    break;
            }
        }

        
        /// <summary>
        /// Only reports; it does not change step or retry. Each caller rewinds step itself after
        /// calling this, so subscribers see the stage that failed.
        /// </summary>
        private static void ProcessError(string error)
        {
            LogError($"[BootstrapManager.ProcessError] error {error}");
            
            EventManager.Dispatch(null, BootstrapManager.EventBootstrapError, step, error);
            if (BootstrapError == null) return;
            BootstrapError(step, error);
        }
        
        #region Bootstrap Config
        
        /// <summary>
        /// Starts the asynchronous config load. ConfigManagerOnInit or ConfigManagerOnInitError
        /// continues from there.
        /// </summary>
        private static void BootstrapConfig()
        {
            step = BootstrapStep.Config;

            Log("[BootstrapManager.BootstrapConfig] bootstrapping config");
            
            // The handlers are attached before Initialize, so a completion raised during
            // Initialize is still caught. Both are removed in either callback, so a retry can
            // attach them again without doubling.
            ConfigManager.Init += ConfigManagerOnInit;
            ConfigManager.InitError += ConfigManagerOnInitError;
            
            ConfigManager.Initialize();
        }

        
        /// <summary>
        /// Once config is loaded, sets the server clock offset and initialises every system that
        /// reads config. Then it advances from Config to asset bundles.
        /// </summary>
        private static void ConfigManagerOnInit()
        {
            // The offset is local UTC minus server UTC. For example, local 12:00:05 with server
            // 12:00:00 gives +5 seconds, passed to DateUtils.SetServerDateOffset.
            DateTime serverMomentUTC = DateTime.Parse(ConfigManager.Config.ServerTime).ToUniversalTime();
            TimeSpan serverUTCOffset = DateUtils.UtcNow - serverMomentUTC;
            DateUtils.SetServerDateOffset(serverUTCOffset);
            
            // These calls read ConfigManager.Config or ConfigModel, which is why they run only
            // inside the Init callback. Localisation comes last among them.
            BootstrapApp();
            BootstrapTimeManager();
            BootstrapWebServiceManager();
            BootstrapAds();
            BootstrapAnalytics();
            BootstrapAudio();
            BootstrapLocalisation();
            
            // Detached so a later config init does not run this setup a second time.
            ConfigManager.Init -= ConfigManagerOnInit;
            ConfigManager.InitError -= ConfigManagerOnInitError;
            
            // step is still Config here, so ProcessStep starts BootstrapAssetBundles.
            ProcessStep();
        }

        
        /// <summary>
        /// Detaches both handlers and reports the error, then rewinds so Boostrap() retries config
        /// from the start.
        /// </summary>
        private static void ConfigManagerOnInitError(string error)
        {
            ConfigManager.Init -= ConfigManagerOnInit;
            ConfigManager.InitError -= ConfigManagerOnInitError;
            
            ProcessError(error);
            // Rewinding to Default makes the next ProcessStep call BootstrapConfig again.
            step = BootstrapStep.Default;
        }

        
        /// <summary>
        /// Copies run-in-background, target frame rate, vsync count and sleep timeout from config
        /// into Unity's global settings.
        /// </summary>
        private static void BootstrapApp()
        {
            Application.runInBackground = ConfigManager.Config.RunInBackground;
            Application.targetFrameRate = ConfigManager.Config.TargetFrameRate;
            
            QualitySettings.vSyncCount = ConfigManager.Config.VSyncCount;

            // Config value -1 maps to NeverSleep and 0 maps to SystemSetting. Any other value is
            // passed to Screen.sleepTimeout unchanged.
            switch (ConfigManager.Config.SleepTimeout)
            {
                case -1:
                    Screen.sleepTimeout = SleepTimeout.NeverSleep;
                    break;
                case 0:
                    Screen.sleepTimeout = SleepTimeout.SystemSetting;
                    break;
                default:
                    Screen.sleepTimeout = ConfigManager.Config.SleepTimeout;
                    break;
            }
        }


        private static void BootstrapTimeManager()
        {
            // Registers a timer under this id with TimeManager; other code can refer to it by the
            // same id.
            TimeManager.StartTimer("TimeManager.OneSecondTimer", 1);
        }


        /// <summary>
        /// Builds the web-service client from config and installs it as the shared instance. The
        /// login calls later in this class use WebServiceManager.Shared, so this must run before
        /// the user stage.
        /// </summary>
        private static void BootstrapWebServiceManager()
        {
            Log("[BootstrapManager.BootstrapWebServiceManager] bootstrapping ads");
            
            string uri = ConfigManager.Config.BushidoBaseUri;
            // The same list is checked again in OnUserAuthError and OnUserCreateError to decide
            // whether OutpostWebServiceManager handles an error.
            int[] errorStatusCodes = ConfigManager.Config.BushidoCustomErrorStatusCodes;
            
            var wsManager = new WebServiceManager(uri, new HashSet<int>(errorStatusCodes));
            wsManager.AddHeader("content-type", "application/json");

            // Each route is mapped to a response type. The auth and create callbacks treat any
            // data that is not a UserAuthResponse or UserCreateResponse as an error, so
            // "user/auth" and "user/create" must stay mapped to those types.
            wsManager.AddRouteTypeMap("game/server", typeof(GameServerResponse));
            wsManager.AddRouteTypeMap("news", typeof(NewsResponse));
            wsManager.AddRouteTypeMap("mercenary/upgrade", typeof(MercenaryUpgradeResponse));
            wsManager.AddRouteTypeMap("reward/unlock", typeof(RewardUnlockResponse));
            wsManager.AddRouteTypeMap("reward/force/cost", typeof(RewardForceCostResponse));
            wsManager.AddRouteTypeMap("reward/force", typeof(RewardForceResponse));
            wsManager.AddRouteTypeMap("reward/open", typeof(RewardOpenResponse));
            wsManager.AddRouteTypeMap("shop", typeof(ShopResponse));
            wsManager.AddRouteTypeMap("shop/mercenary", typeof(ShopMercenaryResponse));
            wsManager.AddRouteTypeMap("shop/reward", typeof(ShopRewardResponse));
            wsManager.AddRouteTypeMap("shop/soft", typeof(ShopSoftResponse));
            wsManager.AddRouteTypeMap("shop/soft/amount", typeof(ShopSoftAmountResponse));
            wsManager.AddRouteTypeMap("shop/hard", typeof(ShopHardResponse));
            wsManager.AddRouteTypeMap("user/create", typeof(UserCreateResponse));
            wsManager.AddRouteTypeMap("user/auth", typeof(UserAuthResponse));
            
            // From here on, WebServiceManager.Shared returns this instance.
            WebServiceManager.InitSharedWebServiceManager(wsManager);
        }


        /// <summary>
        /// Only logs; nothing is set up for ads.
        /// </summary>
        private static void BootstrapAds()
        {
            Log("[BootstrapManager.BootstrapAds] bootstrapping ads");
        }
        

        /// <summary>
        /// AnalyticManager is initialised before OutpostAnalyticManager; ProcessUser later passes
        /// the user id to AnalyticManager.
        /// </summary>
        private static void BootstrapAnalytics()
        {
            Log("[BootstrapManager.BootstrapAnalytics] bootstrapping analytics");
            
            AnalyticManager.Init();
            OutpostAnalyticManager.Init();
        }


        /// <summary>
        /// Initialises the shared AudioManager and then OutpostAudioMananger.
        /// </summary>
        private static void BootstrapAudio()
        {
            Log("[BootstrapManager.BootstrapAudio] bootstrapping audio");
            
            AudioManager.Instance.Init(5, 10);
            OutpostAudioMananger.Init();
        }


        /// <summary>
        /// Registers twelve language ids, loads every translation from the config model and then
        /// selects the saved language.
        /// </summary>
        private static void BootstrapLocalisation()
        {
            Log("[BootstrapManager.BootstrapLocalisation] bootstrapping localisation");
            
            // Languages are added before any locale, so AddLocale below always targets a
            // registered language id.
            LocalisationManager.AddLanguage("En");
            LocalisationManager.AddLanguage("Es");
            LocalisationManager.AddLanguage("Fr");
            LocalisationManager.AddLanguage("De");
            LocalisationManager.AddLanguage("It");
            LocalisationManager.AddLanguage("Tr");
            LocalisationManager.AddLanguage("Ru");
            LocalisationManager.AddLanguage("Pt");
            LocalisationManager.AddLanguage("Ko");
            LocalisationManager.AddLanguage("Ja");
            LocalisationManager.AddLanguage("ZhSi");
            LocalisationManager.AddLanguage("ZhTr");

            // Each CMLocale row holds one string id with one field per language. Only non-empty
            // translations are added, so a row with only En and Fr set adds two entries.
            CMLocale[] locales = ConfigManager.ConfigModel.Locales;
            foreach (CMLocale locale in locales)
            {
                if (!string.IsNullOrEmpty(locale.En))
                {
                    LocalisationManager.AddLocale("En", locale.Id, locale.En);
                }
                
                if (!string.IsNullOrEmpty(locale.Es))
                {
                    LocalisationManager.AddLocale("Es", locale.Id, locale.Es);
                }
                
                if (!string.IsNullOrEmpty(locale.Fr))
                {
                    LocalisationManager.AddLocale("Fr", locale.Id, locale.Fr);
                }
                
                if (!string.IsNullOrEmpty(locale.De))
                {
                    LocalisationManager.AddLocale("De", locale.Id, locale.De);
                }
                
                if (!string.IsNullOrEmpty(locale.It))
                {
                    LocalisationManager.AddLocale("It", locale.Id, locale.It);
                }
                
                if (!string.IsNullOrEmpty(locale.Tr))
                {
                    LocalisationManager.AddLocale("Tr", locale.Id, locale.Tr);
                }
                
                if (!string.IsNullOrEmpty(locale.Ru))
                {
                    LocalisationManager.AddLocale("Ru", locale.Id, locale.Ru);
                }
                
                if (!string.IsNullOrEmpty(locale.Pt))
                {
                    LocalisationManager.AddLocale("Pt", locale.Id, locale.Pt);
                }
                
                if (!string.IsNullOrEmpty(locale.Ko))
                {
                    LocalisationManager.AddLocale("Ko", locale.Id, locale.Ko);
                }
                
                if (!string.IsNullOrEmpty(locale.Ja))
                {
                    LocalisationManager.AddLocale("Ja", locale.Id, locale.Ja);
                }
                
                if (!string.IsNullOrEmpty(locale.ZhSi))
                {
                    LocalisationManager.AddLocale("ZhSi", locale.Id, locale.ZhSi);
                }
                
                if (!string.IsNullOrEmpty(locale.ZhTr))
                {
                    LocalisationManager.AddLocale("ZhTr", locale.Id, locale.ZhTr);
                }
            }
            
            // The language saved by the last SetLanguage, English when none is saved, whatever the
            // device locale is. CreateUser later sends this language id.
            LocalisationManager.SetLanguage(PlayerPrefs.GetString("selected_language_id", "En"));
        }
        
        #endregion

        
        #region Bootstrap Asset Bundles
        
        /// <summary>
        /// Builds the queue of initial bundles on the first call, then loads them one after
        /// another. The queue survives errors, so a retry skips bundles that already loaded.
        /// </summary>
        private static void BootstrapAssetBundles()
        {
            step = BootstrapStep.AssetBundles;
            
            Log("[BootstrapManager.BootstrapAssetBundles] bootstrapping asset bundles");

            // Built only when null. On a retry after a failed load the list already holds the
            // remaining bundles and is reused as is.
            if (pendingAssetBundleData == null)
            {
                int clientVersion = ConfigManager.AdminModel.Version;
            
                CMAssetBundle[] assetBundles = ConfigManager.ConfigModel.AssetBundles;
                
                pendingAssetBundleData = new List<Tuple<string, int, bool, PostLoadAssetBundleActionType>>();
                foreach (CMAssetBundle assetBundle in assetBundles)
                {
                    // The client version must lie in the inclusive range [MinClientVersion,
                    // MaxClientVersion]. For example, with version 5, a bundle with Min 3 and Max
                    // 5 is kept and one with Max 4 is skipped.
                    if (assetBundle.MinClientVersion > clientVersion || assetBundle.MaxClientVersion < clientVersion) continue;
                    // Only bundles that are both Initial and Active load at start-up, and the next
                    // line also drops Development bundles.
                    if (!assetBundle.Initial || !assetBundle.Active) continue;

                    if (assetBundle.Development) continue; 
                    
                    var assetBundleName = assetBundle.Id;
                    var assetBundleVersion = assetBundle.VersionIOS;
                    var assetBundleIsEmbed = assetBundle.Embed;
                    // Every start-up bundle gets the same post-load action.
                    var assetBundlePostActionType = PostLoadAssetBundleActionType.CacheAndLoadAllAsync;
                    
                    pendingAssetBundleData.Add(new Tuple<string, int, bool, PostLoadAssetBundleActionType>(assetBundleName,
                        assetBundleVersion, assetBundleIsEmbed, assetBundlePostActionType));
                }    
            }

            // Taken from the current queue, so after a retry the progress range covers only the
            // bundles still pending.
            totalAssetBundleCount = pendingAssetBundleData.Count;
            ProcessNextPendingAssetBundle();
        }


        /// <summary>
        /// Loads the head of the queue, or advances to the next stage once the queue is empty.
        /// OnAssetBundleLoaded calls back here, which makes the loads strictly sequential.
        /// </summary>
        private static void ProcessNextPendingAssetBundle()
        {
            if (pendingAssetBundleData.Count > 0)
            {
                // Read, not removed; the entry stays in the queue until its load succeeds.
                currentAssetBundleData = pendingAssetBundleData[0];
                
                string url = string.Empty;
                // Embedded bundles come from StreamingAssets; the others come from the static base
                // URI. Both paths are split by platform id and end with the bundle id.
                if (currentAssetBundleData.Item3)
                {
                    url = $"{Application.streamingAssetsPath}/EmbeddedAssetBundles/{PlatformUtils.PlatformId}/{currentAssetBundleData.Item1}";
                } else
                {
                    string uri = ConfigManager.Config.StaticBaseUri;
                    url = $"{uri}/asset_bundles/{PlatformUtils.PlatformId}/{currentAssetBundleData.Item1}";
                }
                
                AssetManager.LoadAssetBundle(url, currentAssetBundleData.Item4, currentAssetBundleData.Item2, OnAssetBundleLoaded, OnAssetBundleLoadProgress);
            } else
            {
                // Also reached at once when no bundle passed the filters; step is AssetBundles, so
                // IAP starts.
                ProcessStep();
            }
        }


        /// <summary>
        /// On success removes the loaded bundle from the queue and starts the next one. On error
        /// the queue is left intact so the same bundle is tried again.
        /// </summary>
        private static void OnAssetBundleLoaded(WWW www, AssetBundle bundle)
        {
            if (!string.IsNullOrEmpty(www.error))
            {
                ProcessError(www.error);
                // Rewinding to Config makes Boostrap() re-enter BootstrapAssetBundles, which
                // reuses the queue with the failed bundle still at its head.
                step = BootstrapStep.Config;
                return;
            }

            pendingAssetBundleData.Remove(currentAssetBundleData); 
            currentAssetBundleData = null;
            
            ProcessNextPendingAssetBundle();
        }


        /// <summary>
        /// Combines per-bundle progress into one fraction. With 4 bundles, 3 still queued (the
        /// loading one included) and progress 0.5: individual share 0.25, processed 1, total (1 +
        /// 0.5) × 0.25 = 0.375.
        /// </summary>
        private static void OnAssetBundleLoadProgress(WWW www, float progress)
        {
            var individualProgress = 1f / totalAssetBundleCount;
            var processedAssetBundleCount = totalAssetBundleCount - pendingAssetBundleData.Count;
            var totalProgress = (processedAssetBundleCount + progress) * individualProgress;
            
            EventManager.Dispatch(null, EventDownloadProgress, step, www);
            if (DownloadProgress == null) return;
            DownloadProgress(step, www, totalProgress);
        }
        
        #endregion

        
        #region Bootstrap IAP
        
        /// <summary>
        /// Only sets the step and logs, then advances straight to the social stage.
        /// </summary>
        private static void BootstrapIAP()
        {
            step = BootstrapStep.IAP;
            
            Log("[BootstrapManager.BootstrapIAP] bootstrapping in-app purchases");

            ProcessStep();
        }
        
        #endregion
        
        
        #region Bootstrap Push Notifications
        
        /// <summary>
        /// Last stage. Afterwards ProcessStep, with step set to PushNotifications, raises
        /// completion.
        /// </summary>
        private static void BootstrapPushNotifications()
        {
            step = BootstrapStep.PushNotifications;
            
            Log("[BootstrapManager.BootstrapPushNotifications] bootstrapping push notifications");

            // The pref defaults to 0, so NotificationManager is initialised only after something
            // stores 1 under "notifications_enabled".
            if (PlayerPrefs.GetInt("notifications_enabled", 0) == 1)
            {
                NotificationManager.Init();    
            }
            
            ProcessStep();
        }
        
        #endregion
        
        
        #region Bootstrap Social
        
        /// <summary>
        /// Asks the platform to sign in; OnPlatformUtilsAuthenticate continues the chain whatever
        /// the result.
        /// </summary>
        private static void BootstrapSocial()
        {
            step = BootstrapStep.Social;
            
            Log("[BootstrapManager.BootstrapSocial] bootstrapping social platform");
            
            PlatformUtils.Authenticate(OnPlatformUtilsAuthenticate);
        }


        /// <summary>
        /// On success, stores the platform id and name that AuthUserByPlatformCredentials and
        /// CreateUser read later. On failure nothing is cleared, so values saved in an earlier
        /// session stay and are still used.
        /// </summary>
        private static void OnPlatformUtilsAuthenticate(bool authenticated)
        {
            if (authenticated)
            {
                ILocalUser platformUser = Social.localUser;
                Log($"[BootstrapManager.OnPlatformUtilsAuthenticate] authenticated with id {platformUser.id} and name {platformUser.userName}");
                    
                PlayerPrefs.SetString("platform_user_id", platformUser.id);
                PlayerPrefs.SetString("platform_user_name", platformUser.userName);
                PlayerPrefs.Save();    
            } else
            {
                Log($"[BootstrapManager.OnPlatformUtilsAuthenticate] not authenticated");
            }
            
            // Both branches advance; step is Social, so the user stage starts.
            ProcessStep();
        }
        
        #endregion
        
        
        #region Bootstrap User
        
        /// <summary>
        /// Runs login through ProcessLogin. The login field is reset to Default on every error
        /// path, so a retried user stage starts again with platform credentials.
        /// </summary>
        private static void BootstrapUser()
        {
            step = BootstrapStep.User;
            
            Log("[BootstrapManager.BootstrapUser] bootstrapping user");
            
            ProcessLogin();
        }


        /// <summary>
        /// Advances the login state machine by one step: Default tries platform credentials,
        /// PlatformCredentials falls back to id/uid, and IdUid creates a new user. Logged hands
        /// control back to ProcessStep, which starts push notifications.
        /// </summary>
        private static void ProcessLogin()
        {
            switch (login)
            {
                case LoginState.Default:
                    login = LoginState.PlatformCredentials;
                    AuthUserByPlatformCredentials();
                    break;
                
                case LoginState.PlatformCredentials:
                    login = LoginState.IdUid;
                    AuthUserByIdUid();
                    break;

                case LoginState.IdUid:
                    Log("[BootstrapManager.ProcessLogin] no user credential stored, creating new user");
                    CreateUser();
                    break;

                case LoginState.Logged:
                    ProcessStep();
                    break;
            }
        }
        
        #region Auth

        /// <summary>
        /// Asks the server for the account linked to the stored platform user, sending the device
        /// id and client version too. Without both stored keys it falls through to ProcessLogin,
        /// which from PlatformCredentials moves on to id/uid.
        /// </summary>
        private static void AuthUserByPlatformCredentials()
        {
            Log("[BootstrapManager.AuthUserByPlatformCredentials] loging using platform credentials");
            
            if (PlayerPrefs.HasKey("platform_user_id") && PlayerPrefs.HasKey("platform_user_name"))
            {
                string device_uid = SystemInfo.deviceUniqueIdentifier;
                string platform_user_id = PlayerPrefs.GetString("platform_user_id", string.Empty);
                string platform_user_name = PlayerPrefs.GetString("platform_user_name", string.Empty);
                int version = ConfigManager.AdminModel.Version;
                
                var userAuthRequest = new UserAuthRequestByPlatformCredentials(device_uid, platform_user_id, platform_user_name, version);
                WebServiceManager.Shared.Request("user/auth", userAuthRequest, OnUserAuthComplete, OnUserAuthError);
            } else
            {
                Log($"[BootstrapManager.AuthUserByPlatformCredentials] undefined platform credentials");
                ProcessLogin();
            }
        }


        /// <summary>
        /// Signs in with the id and uid saved by ProcessUser on an earlier run. Without both keys
        /// ProcessLogin moves from IdUid to creating a new user.
        /// </summary>
        private static void AuthUserByIdUid()
        {
            Log("[BootstrapManager.AuthUserByIdUid] loging using Id and Uid");
            
            if (PlayerPrefs.HasKey("user_id") && PlayerPrefs.HasKey("user_uid"))
            {
                // The id is stored as an int and read back as a uint, mirroring the (int) cast
                // when it is saved.
                uint id = (uint) PlayerPrefs.GetInt("user_id", -1);
                string uid = PlayerPrefs.GetString("user_uid", string.Empty);
                int version = ConfigManager.AdminModel.Version;
                
                var userAuthRequest = new UserAuthRequestByIdUid(id, uid, version);
                WebServiceManager.Shared.Request("user/auth", userAuthRequest, OnUserAuthComplete, OnUserAuthError);
            } else
            {
                Log("[BootstrapManager.AuthUserByIdUid] Id and Uid undefined");
                ProcessLogin();
            }
        }
        
        #endregion
        
        
        #region Auth/Create callbacks

        /// <summary>
        /// Decides, by the login state of the request, whether to accept the returned account or
        /// resolve a conflict between the device's saved user and the platform-linked user.
        /// </summary>
        private static void OnUserAuthComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            var userAuthResponse = data as UserAuthResponse;
            if (userAuthResponse != null)
            {
                // 0 and an empty uid mean no local user was saved, so no conflict can arise from
                // that side.
                var id = (uint) PlayerPrefs.GetInt("user_id", 0);
                var uid = PlayerPrefs.GetString("user_uid", string.Empty);

                switch (login)
                {
                    // A conflict exists only when a local user is saved and differs from the
                    // returned account. For example, saved uid "a" against returned uid "b" is a
                    // conflict, while an empty saved uid with id 0 is accepted as is.
                    case LoginState.PlatformCredentials:
                        // remote user that came from platform credentials is not local user
                        if ((!string.IsNullOrEmpty(uid) && uid != userAuthResponse.Uid) ||  
                            (id != 0 && id != userAuthResponse.Id))
                        {
                            login = LoginState.LocalUserConflict;
                            // Signs in as the saved local user so the next case can see whether
                            // that account is already tied to a platform user.
                            AuthUserByIdUid();    
                        } else
                        {
                            ProcessUserResponse(userAuthResponse);
                        }

                        break;
                    
                    // Here the response is the saved local account. If it already has platform
                    // data, the platform-linked account is used instead; otherwise the player is
                    // asked which account to keep.
                    case LoginState.LocalUserConflict:
                        if (!string.IsNullOrEmpty(userAuthResponse.PlatformUserId) || !string.IsNullOrEmpty(userAuthResponse.PlatformUserName))
                        {
                            login = LoginState.LocalUserConflictResolved;
                            AuthUserByPlatformCredentials();
                        } else
                        {
                            PopupView popupView = UIManager.ShowErrorPopup("general_error_title".ToLocale(), "local_user_conflict".ToLocale(), "option_yes".ToLocale(), "option_no".ToLocale());
                            // The local account's response rides on the popup, so the option
                            // handler can accept it without another request.
                            popupView.ExtraData = userAuthResponse;
                            popupView.Closed += OnClosedPopupView;
                            popupView.OptionSelected += LocalUserConflictOnOptionSelected;    
                        }

                        break;
                    
                    // A plain id/uid login. If the device has platform credentials, the account is
                    // linked when it has none, the player is asked when it is linked to a
                    // different platform id, and it is accepted when the ids match.
                    case LoginState.IdUid:
                        var platformUserId = PlayerPrefs.GetString("platform_user_id", string.Empty);
                        var platformUserName = PlayerPrefs.GetString("platform_user_name", string.Empty);

                        if (!string.IsNullOrEmpty(platformUserId) || !string.IsNullOrEmpty(platformUserName))
                        {
                            if (string.IsNullOrEmpty(userAuthResponse.PlatformUserId))
                            {
                                AssociateLocalUserToPlatformUser();
                                ProcessUserResponse(userAuthResponse);    
                            } else if (platformUserId != userAuthResponse.PlatformUserId)
                            {
                                // Raised when the saved account belongs to a different platform
                                // user than the one signed in on the device.
                                PopupView popupView = UIManager.ShowErrorPopup("general_error_title".ToLocale(), "social_platform_conflict".ToLocale(), "option_yes".ToLocale(), "option_no".ToLocale());
                                popupView.ExtraData = userAuthResponse;
                                popupView.Closed += OnClosedPopupView;
                                popupView.OptionSelected += PlatformConflictOnOptionSelected;    
                            } else
                            {
                                ProcessUserResponse(userAuthResponse);
                            }
                        } else
                        {
                            ProcessUserResponse(userAuthResponse);
                        }

                        break;
                    
                    // The conflict is settled, so whichever account was returned is taken.
                    case LoginState.LocalUserConflictResolved:
                        ProcessUserResponse(userAuthResponse);   
                        break;
                }
            } else
            {
                // A response of the wrong type or null ends the user stage with an error.
                // Rewinding to Social makes a retry run BootstrapUser with login back at Default.
                login = LoginState.Default;
                ProcessError($"[BootstrapManager.OnUserAuthComplete] userAuthResponse is null");
                step = BootstrapStep.Social;
            }
        }


        /// <summary>
        /// Sends the device's platform id and name to be linked to the signed-in account. No
        /// callbacks are passed, so login goes on without waiting for the result.
        /// </summary>
        private static void AssociateLocalUserToPlatformUser()
        {
            string platformUserId = PlayerPrefs.GetString("platform_user_id", string.Empty);
            string platformUserName = PlayerPrefs.GetString("platform_user_name", string.Empty);
            var userUpdatePlatformRequest = new UserUpdatePlatformRequest(platformUserId, platformUserName);
            WebServiceManager.Shared.Request("user/update/platform", userUpdatePlatformRequest);
        }


        /// <summary>
        /// Closing either conflict popup, as opposed to choosing an option, quits the application.
        /// </summary>
        private static void OnClosedPopupView(PopupView source)
        {
            Application.Quit();
        }
        
        
        /// <summary>
        /// Option 0 signs in as the platform-linked account and drops the local one. Option 1 links
        /// the local account to the platform user and keeps it.
        /// </summary>
        private static void LocalUserConflictOnOptionSelected(PopupView popupView, uint optionIndex)
        {
            popupView.OptionSelected -= LocalUserConflictOnOptionSelected;
                    
            switch (optionIndex)
            {
                case 0:
                    Log("[BootstrapManager.LocalUserConflictOnOptionSelected] recovering remote user associated with platform credentials");
                    
                    login = LoginState.LocalUserConflictResolved;
                    AuthUserByPlatformCredentials();
                    
                    break;
                
                case 1:
                    Log("[BootstrapManager.LocalUserConflictOnOptionSelected] associating local user to platform credentials");
                    
                    AssociateLocalUserToPlatformUser();
                                
                    login = LoginState.LocalUserConflictResolved;
                    // The popup's ExtraData holds the local account response set when the popup
                    // was shown.
                    ProcessUserResponse((UserAuthResponse) popupView.ExtraData);
                    
                    break;
            }
        }


        /// <summary>
        /// Option 0 links the saved account to the current platform user and keeps it. Option 1
        /// abandons that account and creates a new one.
        /// </summary>
        private static void PlatformConflictOnOptionSelected(PopupView popupView, uint optionIndex)
        {
            popupView.OptionSelected -= PlatformConflictOnOptionSelected;
                    
            switch (optionIndex)
            {
                case 0:
                    Log("[BootstrapManager.PlatformConflictOnOptionSelected] associating local user to platform credentials");
                    
                    AssociateLocalUserToPlatformUser();
                    
                    login = LoginState.PlatformUserConflictResolved;
                    ProcessUserResponse((UserAuthResponse) popupView.ExtraData);
                    
                    break;
                
                case 1:
                    Log("[BootstrapManager.PlatformConflictOnOptionSelected] create new user");
                    
                    login = LoginState.PlatformUserConflictResolved;
                    CreateUser();
                    
                    break;
            }
        }


        /// <summary>
        /// Custom status codes that OutpostWebServiceManager handles stop here with no state
        /// change. Otherwise a failed id/uid or conflict lookup ends the stage with an error, and a
        /// failed platform lookup falls through to the next login method.
        /// </summary>
        private static void OnUserAuthError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            if (ConfigManager.Config.BushidoCustomErrorStatusCodes.Contains(statusCode))
            {
                if (OutpostWebServiceManager.ProcessCustomError(statusCode, message))
                {
                    return;
                }
            }
            
            Log($"[BootstrapManager.OnUserAuthError] there was a problem when loging with {login.ToString()}");
            
            if (login == LoginState.IdUid || login == LoginState.LocalUserConflict)
            {
                login = LoginState.Default;
                ProcessError($"[BootstrapManager.OnUserAuthError] user does not exist");
                step = BootstrapStep.Social;
            } else
            {
                // From PlatformCredentials this moves on to id/uid login.
                ProcessLogin();
            }
        }
        
        
        /// <summary>
        /// Registers a new account with the platform identity if known, device id, client version,
        /// current language and time zone. OnUserCreateComplete then saves it as the local user.
        /// </summary>
        private static void CreateUser()
        {
            // The null defaults mean a player never signed in to the platform is sent without
            // platform id or name.
            string platform_user_id = PlayerPrefs.GetString("platform_user_id", null);
            string platform_user_name = PlayerPrefs.GetString("platform_user_name", null);
            string platform_id = PlatformUtils.PlatformId;
            string device_uid = SystemInfo.deviceUniqueIdentifier;
            uint version = (uint) ConfigManager.AdminModel.Version;
            string lang = LocalisationManager.CurrentLanguageId;
            // Only the whole-hours part of the UTC offset is sent. UTC+5:30 gives 5 and UTC−3:30
            // gives −3.
            int tzOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
            var userCreateRequest = new UserCreateRequest(platform_user_id, platform_user_name, platform_id,
                device_uid, version, lang, tzOffset);
            WebServiceManager.Shared.Request("user/create", userCreateRequest, OnUserCreateComplete, OnUserCreateError);
        }


        /// <summary>
        /// Same rule as the auth callback: anything other than a UserCreateResponse ends the user
        /// stage with an error and rewinds to Social.
        /// </summary>
        private static void OnUserCreateComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            var userCreateResponse = data as UserCreateResponse;
            if (userCreateResponse != null)
            {
                ProcessUserResponse(userCreateResponse);    
            } else
            {
                login = LoginState.Default;
                ProcessError($"[BootstrapManager.OnUserCreateComplete] userCreateResponse is null");
                step = BootstrapStep.Social;
            }
        }


        /// <summary>
        /// Custom status codes that OutpostWebServiceManager handles stop here. Any other failure
        /// resets login and rewinds to Social so a retry starts the user stage over.
        /// </summary>
        private static void OnUserCreateError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            if (ConfigManager.Config.BushidoCustomErrorStatusCodes.Contains(statusCode))
            {
                if (OutpostWebServiceManager.ProcessCustomError(statusCode, message))
                {
                    return;
                }
            }
            
            login = LoginState.Default;
            ProcessError(message);
            step = BootstrapStep.Social;
        }


        /// <summary>
        /// Both overloads fill AppUser.Instance from their response type and then share
        /// ProcessUser.
        /// </summary>
        private static void ProcessUserResponse(UserAuthResponse response)
        {
            AppUser.FromUserAuthResponse(response);
            ProcessUser();
        }


        private static void ProcessUserResponse(UserCreateResponse response)
        {
            AppUser.FromUserCreateResponse(response);
            ProcessUser();
        }


        /// <summary>
        /// Saves the account as the device's local user and tags analytics with its id. It then
        /// marks login done, which returns control to the stage chain.
        /// </summary>
        private static void ProcessUser()
        {
            AppUser appUser = AppUser.Instance;
            
            // Saving id and uid lets the next launch sign in through AuthUserByIdUid, and lets
            // OnUserAuthComplete detect conflicts against this account.
            PlayerPrefs.SetInt("user_id", (int) appUser.Id);
            PlayerPrefs.SetString("user_uid", appUser.Uid);
            AnalyticManager.SetUserId(appUser.Id.ToString());
            
            Log($"[BootstrapManager.ProcessUser] user {AppUser.Instance}");
            
            // With the state set to Logged, ProcessLogin calls ProcessStep, which moves on from
            // User to push notifications.
            login = LoginState.Logged;
            ProcessLogin();
        }
        #endregion
        #endregion

        #region Log

        /// <summary>
        /// Log, LogWarning and LogError forward to the matching UnityEngine.Debug calls, so all
        /// bootstrap output goes to the Unity console.
        /// </summary>
        public static void Log(object message)
        {
            UnityEngine.Debug.Log(message);
        }


        public static void LogWarning(object message)
        {
            UnityEngine.Debug.LogWarning(message);
        }


        public static void LogError(object message)
        {
            UnityEngine.Debug.LogError(message);
        }
        #endregion
    }
}
