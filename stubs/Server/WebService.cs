// Stand-in for the game's web service: every route the game requests, over HttpListener on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Pellabex.Outpost.Model.Net;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Server
{
    /// <summary>
    /// One base URI serves the bootstrap routes (config, model), the game web service ("Bushido")
    /// and, under /static, the static files. Bodies are bare JSON objects named as the game's types
    /// name their fields. A player is found by the cookie set at user/auth or user/create, else
    /// it is the one that signed in last.
    /// </summary>
    public class WebService
    {
        private const string PlayerCookie = "outpost_user";

        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true };

        private readonly HttpListener listener = new HttpListener();
        private readonly string dataPath;
        private readonly ModelData model;
        private readonly PlayerStore players;
        private readonly GameServer gameServer;
        private readonly List<Failure> failures = new List<Failure>();

        private class Failure
        {
            public string Route;
            public int Status;
            public int Remaining;
        }

        public string BaseUri { get; }

        public WebService(string host, int port, string dataPath, ModelData model, PlayerStore players, GameServer gameServer, IEnumerable<string> failureSpecs)
        {
            BaseUri = $"http://{host}:{port}";
            this.dataPath = dataPath;
            this.model = model;
            this.players = players;
            this.gameServer = gameServer;
            listener.Prefixes.Add(BaseUri + "/");

            // ROUTE=STATUS or ROUTE=STATUSxCOUNT; a route ending in "/*" matches every route under it.
            foreach (string spec in failureSpecs)
            {
                string[] parts = spec.Split('=', 2);
                string[] status = parts[1].Split('x', 2);
                failures.Add(new Failure { Route = parts[0].Trim('/'), Status = int.Parse(status[0]), Remaining = status.Length > 1 ? int.Parse(status[1]) : -1 });
            }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        private void Handle(HttpListenerContext context)
        {
            string route = context.Request.Url.AbsolutePath.Trim('/');
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            int status = 200;
            byte[] answer;
            string contentType = "application/json";

            try
            {
                lock (players.Sync)
                {
                    Failure failure = failures.FirstOrDefault(f => f.Remaining != 0 && (f.Route == route || (f.Route.EndsWith("/*") && route.StartsWith(f.Route.Substring(0, f.Route.Length - 1)))));
                    if (failure != null)
                    {
                        failure.Remaining--;
                        throw new RouteException(failure.Status, FailureText(failure.Status));
                    }

                    if (route.StartsWith("static/"))
                    {
                        answer = Static(route.Substring("static/".Length));
                        contentType = "application/octet-stream";
                    }
                    else
                    {
                        answer = Encoding.UTF8.GetBytes(Route(route, body, context));
                    }
                }
            }
            catch (RouteException e)
            {
                status = e.Status;
                answer = Encoding.UTF8.GetBytes(e.Message);
                contentType = "text/plain";
            }
            catch (Exception e)
            {
                status = 400;
                answer = Encoding.UTF8.GetBytes(e.Message);
                contentType = "text/plain";
            }

            Console.WriteLine($"[WebService] {context.Request.HttpMethod} /{route} {body} -> {status} ({answer.Length} bytes)");
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The custom error codes of data/config.json: 503 is maintenance, 403 a banned player.
        /// </summary>
        private static string FailureText(int status)
        {
            switch (status)
            {
                case 503: return "maintenance";
                case 403: return "ban";
                default: return $"error {status}";
            }
        }

        private string Route(string route, string body, HttpListenerContext context)
        {
            JsonObject request = string.IsNullOrWhiteSpace(body) ? new JsonObject() : JsonNode.Parse(body).AsObject();

            if (route.StartsWith("config/"))
            {
                JsonObject config = JsonNode.Parse(File.ReadAllText(Path.Combine(dataPath, "config.json"))).AsObject();
                config["ServerTime"] = PlayerStore.Date(DateTime.UtcNow);
                config["BushidoBaseUri"] = BaseUri;
                config["StaticBaseUri"] = BaseUri + "/static";
                return config.ToJsonString();
            }
            if (route.StartsWith("model/"))
            {
                return model.Json;
            }

            switch (route)
            {
                case "user/auth":
                    return Json(SignIn(Auth(request), context));
                case "user/create":
                    return Json(SignIn(players.Create(0, null, Text(request, "PlatformUserId"), Text(request, "PlatformUserName")), context));
                case "user/update/platform":
                {
                    UserAuthResponse player = Player(context);
                    player.PlatformUserId = Text(request, "PlatformUserId") ?? string.Empty;
                    player.PlatformUserName = Text(request, "PlatformUserName") ?? string.Empty;
                    return "{}";
                }
                case "user/update/notifications":
                {
                    UserAuthResponse player = Player(context);
                    players.NotificationTokens[player.Id] = Text(request, "Token");
                    Console.WriteLine($"[WebService] player {player.Id} push token {players.NotificationTokens[player.Id]}");
                    return "{}";
                }
                case "news":
                    return File.ReadAllText(Path.Combine(dataPath, "news.json"));
                case "reward/unlock":
                    return Json(players.Unlock(Player(context), Number(request, "RewardId")));
                case "reward/force/cost":
                    return Json(new RewardForceCostResponse { HardCurrencyCost = players.ForceCost(Player(context), Number(request, "RewardId")) });
                case "reward/force":
                    return Json(players.Force(Player(context), Number(request, "RewardId")));
                case "reward/open":
                    return Json(players.Open(Player(context), Number(request, "RewardId")));
                case "mercenary/upgrade":
                    return Json(players.Upgrade(Player(context), Number(request, "MercenaryId")));
                case "game/server":
                    return Json(new GameServerResponse { HostIPV4 = gameServer.Host, HostIPV6 = "::1", TcpPort = (uint)gameServer.TcpPort, UdpPort = (uint)gameServer.UdpPort });
                default:
                    throw new RouteException(404, $"no route {route}");
            }
        }

        /// <summary>
        /// Mode 0 is id and uid, 1 id and token, 2 platform credentials. An id the server doesn't
        /// know (it keeps players only while it runs) is created again with that id and uid; an
        /// unknown platform account is refused so the game falls back to its stored id.
        /// </summary>
        private UserAuthResponse Auth(JsonObject request)
        {
            uint mode = Number(request, "Mode");
            if (mode == 2)
            {
                string platformUserId = Text(request, "PlatformUserId");
                return players.Find(p => !string.IsNullOrEmpty(platformUserId) && p.PlatformUserId == platformUserId)
                    ?? throw new RouteException(404, "no user for these platform credentials");
            }

            uint id = Number(request, "Id");
            UserAuthResponse player = players.Get(id);
            if (player == null)
            {
                return mode == 0 ? players.Create(id, Text(request, "Uid"), null, null) : throw new RouteException(404, $"no user {id}");
            }
            if (mode == 0 ? player.Uid != Text(request, "Uid") : player.Token != Text(request, "Token"))
            {
                throw new RouteException(401, $"wrong credentials for user {id}");
            }
            return player;
        }

        private UserAuthResponse SignIn(UserAuthResponse player, HttpListenerContext context)
        {
            context.Response.AppendCookie(new Cookie(PlayerCookie, player.Id.ToString(), "/"));
            return players.SignIn(player);
        }

        private UserAuthResponse Player(HttpListenerContext context)
        {
            Cookie cookie = context.Request.Cookies[PlayerCookie];
            UserAuthResponse player = cookie != null && uint.TryParse(cookie.Value, out uint id) ? players.Get(id) : players.Current;
            return player ?? throw new RouteException(401, "no user signed in");
        }

        /// <summary>
        /// maps/{name} is written by Maps; asset_bundles/{platform}/{name} answers for a bundle that the model
        /// lists, 404 for any other (the engine stand-in takes a bundle's assets from its Resources); every
        /// other file comes from data/static.
        /// </summary>
        private byte[] Static(string path)
        {
            if (path.StartsWith("asset_bundles/"))
            {
                string name = path.Substring(path.LastIndexOf('/') + 1);
                return model.Find("AssetBundles", name) != null ? Encoding.UTF8.GetBytes(path) : throw new RouteException(404, $"no asset bundle {name}");
            }
            if (path.StartsWith("maps/"))
            {
                return Maps.Get(path.Substring("maps/".Length)) ?? throw new RouteException(404, $"no map {path}");
            }
            string file = Path.GetFullPath(Path.Combine(dataPath, "static", path));
            if (!file.StartsWith(Path.GetFullPath(Path.Combine(dataPath, "static"))) || !File.Exists(file))
            {
                throw new RouteException(404, $"no file {path}");
            }
            return File.ReadAllBytes(file);
        }

        public static string Json(object value)
        {
            return JsonSerializer.Serialize(value, value.GetType(), JsonOptions);
        }

        private static JsonNode Field(JsonObject request, string name)
        {
            return request[name] ?? request.FirstOrDefault(f => string.Equals(f.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        private static string Text(JsonObject request, string name)
        {
            JsonNode node = Field(request, name);
            return node == null ? null : node.ToString();
        }

        private static uint Number(JsonObject request, string name)
        {
            JsonNode node = Field(request, name);
            return node == null ? 0 : uint.Parse(node.ToString());
        }
    }
}
