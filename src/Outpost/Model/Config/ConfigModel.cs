/*
 * Loads remote client settings at startup. Initialize reads the admin asset from Resources, picks
 * the environment at CurrentEnvironmentIndex, and sends two requests, one to the config route and
 * one to the model route, each suffixed with the admin version. The two completion handlers may
 * arrive in either order. Each stores its result and announces initialization only if the other
 * result is already present, so Init is raised by whichever arrives second. Either error handler
 * logs the message and raises InitError on its own, whatever state the other request is in.
 */
using System;
using UnityEngine;
using BestHTTP;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.Event;
using Pellabex.Senso.Model.Config;
using Pellabex.Outpost.Model.Admin;

namespace Pellabex.Outpost.Model.Config
{
    /// <summary>
    /// Filled from the config route's response through the type registered for that route in
    /// Initialize.
    /// </summary>
    [Serializable]
    public class Config
    {
        public string ITunesAppId;
        public string GoogleConsoleProjectId;

        public bool RunInBackground;
        public int TargetFrameRate;
        public int VSyncCount;
        public int SleepTimeout;

        public string StaticBaseUri;
        public string BushidoBaseUri;
        public int[] BushidoCustomErrorStatusCodes;

        public bool IOSIAPEnabled;
        public bool AndroidIAPEnabled;

        public string ServerTime;

        public string FacebookUri;
        public string DiscordUri;
        public string ForumUri;

        public int ServerUpdateFrequency;

        public bool EntityViewInterpolation;
        public float EntityViewPositionIF;
        public float EntityViewRotationIF;
        public float ProjectileViewPositionIF;
        public float ProjectileViewRotationIF;
        public float UserMercenaryViewPositionIF;
        public float UserMercenaryViewRotationIF;
        public float EntityViewPositionIFT;
        public float EntityViewRotationIFT;

        public bool Prediction;
        public float PredictionPositionIF;
        public float PredictionAngleIF;
        public float PredictionVectorLength;
        public float PredictionTargetLinearSpeedIF;
        public float PredictionUpdateAngleIF;
        public float PredictionUpdateTargetLinearSpeedIF;

        public float ReconciliationPositionIF;
        public float ReconciliationPositionIFT;
        public float ReconciliationAngleIF;
        public float ReconciliationAngleIFT;
        public float ReconciliationTargetLinearSpeedIF;
        public float ReconciliationSpeedIF;

        public float ViewOptimisationDistance;

        public bool ShopEnabled;

        public int OrderTickThreshold;
        public int MaxProcessedUnreliableMessage;

        public int BadConnectionPingThreshold;
        public int HighLatencyCounterThreshold;

        public int TimeBetweenNotificationPermissionRequest;

        public int VictoryRewardTimeout;
        public int VictoryRewardPoints;
    }

    public static class ConfigManager
    {
        public const string EventInit = "ConfigManager.Init";
        public const string EventInitError = "ConfigManager.InitError";

        public delegate void InitEventHandler();
        public static event InitEventHandler Init;

        public delegate void InitErrorEventHandler(string error);
        public static event InitErrorEventHandler InitError;

        public static AdminModel AdminModel
        {
            get;
            private set;
        }

        public static Config Config
        {
            get;
            private set;
        }

        public static ConfigModel ConfigModel
        {
            get;
            private set;
        }

        public static void Initialize()
        {
            // Requires the asset at this Resources path and a CurrentEnvironmentIndex within the
            // range of Environments; the environment's Uri becomes the base for both requests.
            ConfigManager.AdminModel = Resources.Load("Data/Admin/AdminModel") as AdminModel;
            OutpostEnvironment outpostEnvironment = ConfigManager.AdminModel.Environments[ConfigManager.AdminModel.CurrentEnvironmentIndex];

            WebServiceManager webServiceManager = new WebServiceManager(outpostEnvironment.Uri, null);

            // Each route gets its type registered before its request is sent, and the completion
            // handlers cast data back to that type.
            webServiceManager.AddRouteTypeMap(string.Format("config/{0}", AdminModel.Version), typeof(Config));
            webServiceManager.Request(string.Format("config/{0}", AdminModel.Version), OnConfigRequestComplete, OnConfigRequestError, -1, null);

            webServiceManager.AddRouteTypeMap(string.Format("model/{0}", AdminModel.Version), typeof(ConfigModel));
            webServiceManager.Request(string.Format("model/{0}", AdminModel.Version), OnModelRequestComplete, OnModelRequestError, -1, null);
        }

        /// <summary>
        /// Stores the config and stops there if the model has not arrived yet; the model handler
        /// then finishes initialization.
        /// </summary>
        private static void OnConfigRequestComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            ConfigManager.Config = data as Config;
            
            if (ConfigManager.ConfigModel == null)
            {
                return;
            }

            // Announces through both the global EventManager and the static Init event, so
            // listeners of either kind are told.
            EventManager.Dispatch(null, ConfigManager.EventInit, null, null);

            if (ConfigManager.Init != null)
            {
                ConfigManager.Init();
            }
        }

        /// <summary>
        /// Failure of either request is reported on its own; a success of the other request still
        /// stores its result.
        /// </summary>
        private static void OnConfigRequestError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            Debug.LogError(string.Format("[ConfigManager.OnConfigRequestError] error {0}", message));

            EventManager.Dispatch(null, ConfigManager.EventInitError, message, null);

            if (ConfigManager.InitError != null)
            {
                ConfigManager.InitError(message);
            }
        }

        private static void OnModelRequestComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            ConfigManager.ConfigModel = data as ConfigModel;
            // PostProcess runs as soon as the model arrives, even when the config is still
            // pending; the null-conditional skips it when the cast gave null.
            ConfigManager.ConfigModel?.PostProcess();

            if (ConfigManager.Config == null)
            {
                return;
            }

            EventManager.Dispatch(null, ConfigManager.EventInit, null, null);

            if (ConfigManager.Init != null)
            {
                ConfigManager.Init();
            }
        }

        /// <summary>
        /// Same reporting as OnConfigRequestError, with this handler's name in the log.
        /// </summary>
        private static void OnModelRequestError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            Debug.LogError(string.Format("[ConfigManager.OnModelRequestError] error {0}", message));

            EventManager.Dispatch(null, ConfigManager.EventInitError, message, null);

            if (ConfigManager.InitError != null)
            {
                ConfigManager.InitError(message);
            }
        }
    }
}
