/*
 * Finds a match and gathers what the game needs before it starts. Init asks a web service for a
 * game server; then the TatamiClient connects, authenticates with the app user's id and token, and
 * sends a matchmaking request. Each step starts from the previous step's callback, and the results
 * are kept in fields. A LevelInfo message loads the matchmaking map and then the game map, after
 * which the game view loads its scenes and Ready is sent. A GameInfo message completes the run
 * with a MatchmakingGameConfig, while network, authentication and map-load failures, or a Cancel
 * message, end it with a MatchmakingErrorType.
 */
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using BestHTTP;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Net;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.Reflection;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using UnityEngine;

namespace Pellabex.Outpost.Game
{
    /// <summary>
    /// Read-only bundle of matchmaking results, built in ProcessComplete and handed to
    /// MatchmakingComplete listeners.
    /// </summary>
    public class MatchmakingGameConfig
    {
        public MatchmakingGameConfig(
            CMArena cMArena,
            Map matchmakingMap,
            Map gameMap,
            int teamCount,
            int mercenaryCount,
            int userMercenaryId,
            string gameMapName)
        {
            CMArena = cMArena;
            MatchmakingMap = matchmakingMap;
            GameMap = gameMap;
            TeamCount = teamCount;
            MercenaryCount = mercenaryCount;
            UserMercenaryId = userMercenaryId;
            GameMapName = gameMapName;
        }

        public CMArena CMArena { get; }

        public Map MatchmakingMap { get; }

        public Map GameMap { get; }

        public int TeamCount { get; }
        
        public int MercenaryCount { get; }

        public int UserMercenaryId { get; }

        public string GameMapName { get; }
    }

    public class MatchmakingManager
    {
        /// <summary>
        /// Names passed to EventManager.Dispatch. The completion dispatch carries no payload, and
        /// the error dispatch carries the MatchmakingErrorType.
        /// </summary>
        public const string EventMatchmakingComplete = "MatchmakingManager.MatchmakingComplete";

        public const string EventMatchmakingError = "MatchmakingManager.MatchmakingError";

        public delegate void MatchmakingCompleteEventHandler(MatchmakingManager source, MatchmakingGameConfig matchmakingGameConfig);

        public delegate void MatchmakingErrorEventHandler(MatchmakingManager source, MatchmakingErrorType errorType);

        public event MatchmakingErrorEventHandler MatchmakingError;

        public event MatchmakingCompleteEventHandler MatchmakingComplete;
        
        private GameMode gameMode;

        private GameUserMode gameUserMode;
        
        private TatamiClient tatamiClient;

        private AppUser appUser;

        /// <summary>
        /// Both names come from the LevelInfo message and form the download paths under
        /// StaticBaseUri/maps/; gameMapName is also passed on in the config.
        /// </summary>
        private string matchmakingMapName;

        private string gameMapName;
        
        private CMArena cMArena;

        private Map matchmakingMap;

        private Map gameMap;

        /// <summary>
        /// Filled from the GameInfo message just before completion.
        /// </summary>
        private int teamCount;

        private int mercenaryCount;

        private int userMercenaryId;
        
        /// <summary>
        /// Starts the chain and returns before any result; the outcome arrives later through
        /// MatchmakingComplete or MatchmakingError.
        /// </summary>
        public void Init(GameMode gameMode, GameUserMode gameUserMode)
        {
            this.gameMode = gameMode;
            this.gameUserMode = gameUserMode;
            
            tatamiClient = GameController.Instance.TatamiClient;

            appUser = AppUser.Instance;

            // Replaces the process-wide System.Net certificate callback, so every later
            // ServicePointManager-based request in the app accepts a certificate only when there
            // were no SSL policy errors.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            WebServiceManager.Shared.Request("game/server", OnGameServerComplete, OnGameServerError);
        }

        private void OnGameServerComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            // A response of any other type makes the as cast yield null, which is treated as a
            // network error.
            GameServerResponse gameServerResponse = data as GameServerResponse;
            if (gameServerResponse != null)
            {
                // Client handlers are subscribed only here, once a server is known; the ports are
                // cast to int for Connect.
                tatamiClient.StateChanged += TatamiClientOnStateChanged;
                tatamiClient.Error += TatamiClientOnError;
                tatamiClient.Connected += TatamiClientOnConnected;
                tatamiClient.Disconnected += TatamiClientOnDisconnected;
                tatamiClient.MessageReceived += TatamiClientOnMessageReceived;
                tatamiClient.AuthenticationResult += TatamiClientOnAuthenticationResult;

                tatamiClient.Connect(gameServerResponse.HostIPV4, (int) gameServerResponse.TcpPort, (int) gameServerResponse.UdpPort);
            }
            else
            {
                Debug.LogError("[MatchmakingManager.OnGameServerComplete] null gameServerResponse");

                ProcessError(MatchmakingErrorType.Network);
            }
        }

        private void OnGameServerError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            LogError(string.Format("[MatchmakingManager.OnGameServerComplete] error {0}", error));
            
            ProcessError(MatchmakingErrorType.Network);
        }

        private void TatamiClientOnStateChanged(TatamiClient tatamiClient, TatamiClientState state)
        {
            Log(string.Format("[MatchmakingController.TatamiClientOnStateChanged] state {0}", state));
        }

        private void TatamiClientOnError(TatamiClient tatamiClient, string error)
        {
            LogError(string.Format("[MatchmakingController.TatamiClientOnError] error {0}", error));
            
            ProcessError(MatchmakingErrorType.Network);
        }

        private void TatamiClientOnConnected(TatamiClient tatamiClient)
        {
            Log(string.Format("[MatchmakingController.TatamiClientOnConnected] UDP supported {0}", tatamiClient.IsUdpSupported));

            // Authentication starts only after the connection is up, with the user id cast to int.
            tatamiClient.SendAuthRequest(((int) appUser.Id)/*HACK*/, appUser.Token);
        }

        private void TatamiClientOnDisconnected(TatamiClient tatamiClient)
        {
            // A disconnect before completion or an earlier error counts as a network error. After
            // either of those, the handlers are removed and later disconnects go unnoticed here.
            Log("[MatchmakingController.TatamiClientOnDisconnected]");
            
            ProcessError(MatchmakingErrorType.Network);
        }

        private void TatamiClientOnMessageReceived(TatamiClient tatamiClient, ushort type, BinaryReader binaryReader)
        {
            // This first switch only decides what to log and skips the frequent gameplay messages.
            // The second switch acts on the three matchmaking messages and ignores every other
            // type.
            switch ((ServerMessageCode) type)
            {
                case ServerMessageCode.Ping:
                case ServerMessageCode.Pong:
                case ServerMessageCode.MercenaryUpdate:
                case ServerMessageCode.ProjectileUpdate:
                case ServerMessageCode.ItemUpdate:
                case ServerMessageCode.WeaponUpdate:
                case ServerMessageCode.Shrink:
                case ServerMessageCode.CrateEnergyUpdate:
                case ServerMessageCode.CrateUpdate:
                    break;
                default:
                    Log(string.Format("[GameController.TatamiClientOnMessageReceived] message type {0}", (ServerMessageCode) type));
                    break;
            }

            switch ((ServerMessageCode) type)
            {
                case ServerMessageCode.Cancel:
                    ProcessError(MatchmakingErrorType.Cancel);
                    break;
                case ServerMessageCode.LevelInfo:
                    ProcessLevelInfoMessage(binaryReader);
                    break;
                case ServerMessageCode.GameInfo:
                    ProcessGameInfoMessage(binaryReader);
                    break;
            }
        }

        private void TatamiClientOnAuthenticationResult(TatamiClient tatamiClient, bool authenticated)
        {
            Log(string.Format("[MatchmakingController.TatamiClientOnAuthenticated] authenticated {0}", authenticated));

            // A rejected login ends the run; an accepted one moves on to the matchmaking request.
            if (!authenticated)
            {
                ProcessError(MatchmakingErrorType.Authentication);
            }
            else
            {
                SendMatchmakingRequest(gameUserMode);
            }
        }

        private void SendMatchmakingRequest(GameUserMode gameUserMode)
        {
            // Only Player mode sends the selected mercenary's class id; every other mode sends
            // null.
            tatamiClient.SendBinary(TatamiMessage.GetMatchmakingRequestMessage(gameMode, gameUserMode, gameUserMode == GameUserMode.Player ? AppUser.Instance.SelectedMercenary.ClassId : null));
        }

        private void RemoveEventHandlers()
        {
            tatamiClient.StateChanged -= TatamiClientOnStateChanged;
            tatamiClient.Error -= TatamiClientOnError;
            tatamiClient.Connected -= TatamiClientOnConnected;
            tatamiClient.Disconnected -= TatamiClientOnDisconnected;
            tatamiClient.MessageReceived -= TatamiClientOnMessageReceived;
            tatamiClient.AuthenticationResult -= TatamiClientOnAuthenticationResult;
        }

        /// <summary>
        /// Handlers are removed before anything is reported, so no later client callback, such as a
        /// Disconnected, can raise a second error for the same run. EventManager listeners hear of
        /// the error first, then MatchmakingError subscribers.
        /// </summary>
        private void ProcessError(MatchmakingErrorType errorType)
        {
            RemoveEventHandlers();

            EventManager.Dispatch(this, EventMatchmakingError, errorType);

            MatchmakingError?.Invoke(this, errorType);
        }
        
        /// <summary>
        /// Renumbers spawn areas by position only when there is more than one. Three areas get
        /// TeamIndex 0, 1 and 2, while a single area keeps the index it was deserialized with.
        /// </summary>
        private void HackMapSpawnAreaTeamIndices(Map map)
        {
            if (map.SpawnAreas.Length > 1)
            {
                for (int i = 0; i < map.SpawnAreas.Length; i++)
                {
                    map.SpawnAreas[i].TeamIndex = (byte) i;
                }
            }
        }

        /// <summary>
        /// Reads three strings in a fixed order: arena id, matchmaking map name, then game map
        /// name. Only the matchmaking map download starts here; the game map follows from its
        /// callback.
        /// </summary>
        private void ProcessLevelInfoMessage(BinaryReader binaryReader)
        {
            string arenaId = binaryReader.ReadString();

            cMArena = ConfigManager.ConfigModel.GetArenaById(arenaId);

            matchmakingMapName = binaryReader.ReadString();

            gameMapName = binaryReader.ReadString();

            UnityObjectUtils.LoadWithBestHTTP (
                $"{ConfigManager.Config.StaticBaseUri}/maps/{matchmakingMapName}", MatchmakingMapLoaded);
        }

        /// <summary>
        /// Maps load one after another. The game map is requested only once the matchmaking map has
        /// arrived and been deserialized, and a failed download ends the run as a network error.
        /// </summary>
        private void MatchmakingMapLoaded(bool success, object data)
        {
            if (!success)
            {
                ProcessError(MatchmakingErrorType.Network);
                return;
            }

            matchmakingMap = SerializationUtils.DeserializeObject<Map>(new MemoryStream(data as byte[]));
            HackMapSpawnAreaTeamIndices(matchmakingMap);

            UnityObjectUtils.LoadWithBestHTTP (
                $"{ConfigManager.Config.StaticBaseUri}/maps/{gameMapName}", GameMapLoaded);
        }

        private void GameMapLoaded(bool success, object data)
        {
            if (!success)
            {
                ProcessError(MatchmakingErrorType.Network);
                return;
            }

            gameMap = SerializationUtils.DeserializeObject<Map>(new MemoryStream(data as byte[]));
            HackMapSpawnAreaTeamIndices(gameMap);

            GameView gameView = GameView.Instance;
            // Subscribes to SceneLoaded before starting the load, so the handler is in place
            // whenever the event fires; the arena is set before LoadScenes.
            gameView.SceneLoaded += GameViewOnSceneLoaded;
            gameView.SetArena(cMArena);
            gameView.LoadScenes(gameMode);
        }

        private void GameViewOnSceneLoaded(GameView source)
        {
            // Unsubscribes itself first, so later scene loads on the same view do not send Ready
            // again.
            source.SceneLoaded -= GameViewOnSceneLoaded;
            
            tatamiClient.SendBinaryCacheMessage(CachedMessageKey.Ready);
        }

        /// <summary>
        /// Reads two bytes and then a 32-bit int, so the team and mercenary counts range from 0 to
        /// 255.
        /// </summary>
        private void ProcessGameInfoMessage(BinaryReader binaryReader)
        {
            teamCount = (int) binaryReader.ReadByte();
            
            mercenaryCount = (int) binaryReader.ReadByte();
            
            userMercenaryId = binaryReader.ReadInt32();
            
            ProcessComplete();
        }

        private void ProcessComplete()
        {
            // The config is built before the handlers are removed and before either notification.
            // EventManager listeners are told first, without the config, and then
            // MatchmakingComplete subscribers receive it.
            MatchmakingGameConfig matchmakingGameConfig = new MatchmakingGameConfig(cMArena, matchmakingMap, gameMap, teamCount, mercenaryCount, userMercenaryId, gameMapName);
            
            RemoveEventHandlers();

            EventManager.Dispatch(this, EventMatchmakingComplete);

            MatchmakingComplete?.Invoke(this, matchmakingGameConfig);
        }
        
        public static void Log(object message)
        {
        }

        public static void LogWarning(object message)
        {
        }

        public static void LogError(object message)
        {
        }
    }
}
