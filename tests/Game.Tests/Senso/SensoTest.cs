using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Reflection;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Utils;
using Xunit;
using SensoGame = Pellabex.Senso.Model.Game;

namespace Game.Tests.Senso
{
    /// <summary>
    /// Builds matches as the game's code does: the model read from the web service's JSON (stubs/Server/data/model.json)
    /// and post-processed, a map built by the test, a World and a Supply or Survival game,
    /// mercenaries spawned and started by ProcessMatchmakingComplete, then one ServerUpdate a tick at 10 Hz.
    /// </summary>
    public abstract class SensoTest : EngineTest
    {
        protected const int Hz = 10;
        protected readonly ConfigModel Model = LoadModel();
        private readonly Config previousConfig = ConfigManager.Config;

        protected SensoTest()
        {
            // Entities read the client config (Prediction off, as in the server stand-in's config.json).
            SetClientConfig(new Config());
            Seed(1);
        }

        /// <summary>The game's random numbers from a fixed seed, so that every run deals the same crates, drops and spawns.</summary>
        protected static void Seed(int seed)
        {
            typeof(RandomUtils).GetField("rnd", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Random(seed));
        }

        public override void Dispose()
        {
            SetClientConfig(previousConfig);
            base.Dispose();
        }

        private static void SetClientConfig(Config config)
        {
            typeof(ConfigManager).GetProperty(nameof(ConfigManager.Config)).SetValue(null, config);
        }

        /// <summary>As ConfigManager takes the model/{Version} body: WebServiceManager's JSON reader, then PostProcess.</summary>
        public static ConfigModel LoadModel()
        {
            var json = File.ReadAllText(RepoFile("stubs", "Server", "data", "model.json"));
            var model = (ConfigModel)ReflectionUtils.JsonUtilityFromJsonByType(typeof(ConfigModel), json);
            model.PostProcess();
            return model;
        }

        /// <summary>
        /// One string a row of tiles, row z, column x: '#' wall, '.' ground, 'b' breakable wall that regrows after 1 s,
        /// '~' water, 'c' cover, '1' and '2' ground of those types (Survival crate spots).
        /// </summary>
        protected static Map MapOf(params string[] rows)
        {
            var map = new Map
            {
                Width = rows[0].Length,
                Height = rows.Length,
                Tiles = new Tile[rows[0].Length, rows.Length],
                BorderTile = new Tile { Height = 16 },
                SpawnAreas = new SpawnArea[0],
                DropTargets = new Shape[0],
            };
            for (var z = 0; z < rows.Length; z++)
            {
                for (var x = 0; x < rows[z].Length; x++)
                {
                    map.Tiles[x, z] = rows[z][x] switch
                    {
                        '#' => new Tile { Height = 16 },
                        'b' => new Tile { Breakable = true, Regeneration = 1, Height = 16 },
                        '~' => new Tile(),
                        'c' => new Tile { Walkable = true, Cover = true },
                        '1' => new Tile { Walkable = true, Type = 1 },
                        '2' => new Tile { Walkable = true, Type = 2 },
                        _ => new Tile { Walkable = true },
                    };
                }
            }
            return map;
        }

        protected static Map Open(int size)
        {
            return MapOf(Enumerable.Range(0, size).Select(z => z == 0 || z == size - 1 ? new string('#', size) : "#" + new string('.', size - 2) + "#").ToArray());
        }

        /// <summary>A box shape; size 0 makes every random point in it the centre.</summary>
        protected static T Area<T>(float x, float z, float size = 0) where T : Shape, new()
        {
            return new T { Type = Shape.ShapeType.Box, Position = new Point(x, 0, z), Size = new Point(size, 1, size) };
        }

        protected static SpawnArea Spawn(byte team, float x, float z, float size = 0)
        {
            var area = Area<SpawnArea>(x, z, size);
            area.TeamIndex = team;
            area.Initial = true;
            return area;
        }

        protected GameConfig GameConfigFor(Map map, GameMode mode, int teams, int mercenariesPerTeam)
        {
            return new GameConfig
            {
                TeamCount = teams,
                MercenaryCount = mercenariesPerTeam,
                World = new World("test", map, teams, false, 1),
                ConfigModel = Model,
                GameMode = mode,
                MaxItemsPerEntity = -1,
                BeginCountdown = 0,
                ServerUpdateFrequency = Hz,
                SpawnInvulnerabilityTicks = 5,
            };
        }

        protected SupplyDropGame Supply(Map map, int dropInterval = 100000, int respawnTicks = 20, int teams = 2, int perTeam = 1)
        {
            return new SupplyDropGame(GameConfigFor(map, GameMode.Supply, teams, perTeam), dropInterval, respawnTicks);
        }

        /// <summary>Shrinks as (time s, duration s, size %); the end countdown, warning and damage interval as given.</summary>
        protected SurvivalGame Survival(Map map, int perTeam = 1, int teams = 2, int endTicks = 5, float shrinkDamage = 100, float warningSeconds = 0.5f, float damageSeconds = 0.5f, params (float time, float duration, float size)[] shrinks)
        {
            var arena = Model.GetArenaByIndex(0);
            arena.SurvivalShrinks = shrinks.Select(s => new CMShrink { Time = s.time, Duration = s.duration, Size = s.size }).ToArray();
            return new SurvivalGame(GameConfigFor(map, GameMode.Survival, teams, perTeam), endTicks, arena, shrinkDamage, warningSeconds, damageSeconds);
        }

        protected Mercenary Join(SensoGame game, string classId, byte team, float x = 1, float z = 1, int rank = 0)
        {
            var mercenary = new Mercenary(Entity.GetNewId(), 1, Model.GetClassById(classId, 1), game, classId, team, 0);
            mercenary.SurvivalDeploymentPoint = new Point(x, 0, z);
            game.Server_SpawnMercenary(mercenary, new Point(x, 0, z), new Point(), 0, 0);
            mercenary.SetController(new MercenaryController(), rank);
            return mercenary;
        }

        /// <summary>Matchmaking complete with no countdown: StartGame on the first tick, Playing on the second.</summary>
        protected static void Start(SensoGame game)
        {
            game.ProcessMatchmakingComplete(game.World.GetMap(), false, 0, 0);
            Tick(game, 2);
            if (game.State != GameState.Playing)
            {
                throw new InvalidOperationException("not playing: " + game.State);
            }
        }

        /// <summary>Stands the mercenary at (x, z) facing angle, as Game.StartGameInPositions does.</summary>
        protected static void Place(Mercenary mercenary, float x, float z, float angle = 0)
        {
            mercenary.Respawn(0, new Point(x, 0.001f, z), angle);
        }

        protected static List<GameUpdate> Tick(SensoGame game, int ticks = 1)
        {
            var updates = new List<GameUpdate>();
            for (var i = 0; i < ticks; i++)
            {
                updates.AddRange(game.ServerUpdate());
            }
            return updates;
        }

        /// <summary>Ticks until the condition holds, at most maxTicks; returns every update sent meanwhile.</summary>
        protected static List<GameUpdate> TickUntil(SensoGame game, Func<bool> condition, int maxTicks = 200)
        {
            var updates = new List<GameUpdate>();
            for (var i = 0; i < maxTicks && !condition(); i++)
            {
                updates.AddRange(game.ServerUpdate());
            }
            if (!condition())
            {
                throw new InvalidOperationException("condition not reached in " + maxTicks + " ticks");
            }
            return updates;
        }

        /// <summary>Ticks until an update of type T is sent, at most maxTicks; returns every update sent meanwhile.</summary>
        protected static List<GameUpdate> TickUntilUpdate<T>(SensoGame game, int maxTicks = 200) where T : GameUpdate
        {
            var updates = new List<GameUpdate>();
            for (var i = 0; i < maxTicks && !updates.OfType<T>().Any(); i++)
            {
                updates.AddRange(game.ServerUpdate());
            }
            Assert.Contains(updates, u => u is T);
            return updates;
        }
    }
}
