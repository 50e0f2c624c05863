// Stand-in for the game server: one short scripted match between the player and a bot.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Server
{
    /// <summary>
    /// MatchmakingRequest → LevelInfo; first Ready (maps and scenes loaded) → GameInfo, MercenaryIn
    /// for each mercenary, MatchmakingComplete; second Ready → after the start countdown GameStart,
    /// GameResume, MatchSeconds of mercenary updates (the bot walks a circle), then GameEnd with the
    /// player's team winning. Observers and ghosts watch two bots.
    /// </summary>
    public class Match
    {
        private const byte StartSeconds = 3;
        private const int MatchSeconds = 5;
        private const int TicksPerSecond = 10;
        private const int UserMercenaryId = 1;
        private const string BotName = "Bot";

        private readonly GameServer.Session session;
        private readonly Senso.Model.Net.UserAuthResponse player;
        private GameMode gameMode;
        private GameUserMode gameUserMode;
        private Packets.Mercenary[] mercenaries;
        private int readyCount;

        internal Match(GameServer.Session session, Senso.Model.Net.UserAuthResponse player)
        {
            this.session = session;
            this.player = player;
        }

        private ModelData Model => session.Server.Model;

        private bool IsPlayer => gameUserMode == GameUserMode.Player;

        public void Request(byte mode, byte userMode, string classId)
        {
            gameMode = (GameMode)mode;
            gameUserMode = (GameUserMode)userMode;
            readyCount = 0;

            // A player's class must be one they own; otherwise their first mercenary plays.
            string userClassId = player.Mercenaries.Any(m => m.ClassId == classId) ? classId : player.Mercenaries[0].ClassId;
            string botClassId = (string)Model.All("Classes").Select(c => c["Id"]).First(id => (string)id != userClassId);

            mercenaries = new[]
            {
                NewMercenary(UserMercenaryId, 0, IsPlayer ? userClassId : botClassId, IsPlayer ? player.Mercenaries.First(m => m.ClassId == userClassId).Level : 1, IsPlayer ? player.Name : BotName + " 1"),
                NewMercenary(UserMercenaryId + 1, 1, IsPlayer ? botClassId : userClassId, 1, IsPlayer ? BotName : BotName + " 2"),
            };

            JsonObject arena = Model.Arena(player.ArenaIndex);
            session.SendReliable(Packets.LevelInfo((string)arena["Id"], (string)arena["MatchmakingMap"], (string)arena[gameMode == GameMode.Survival ? "SurvivalMap" : "SupplyMap"]));
        }

        /// <summary>
        /// Mercenary n has entity id n; its weapons are 2n + 1 and 2n + 2.
        /// </summary>
        private Packets.Mercenary NewMercenary(int id, byte team, string classId, uint level, string name)
        {
            Point spawn = Maps.ArenaSpawns[team];
            return new Packets.Mercenary
            {
                Id = id,
                Level = level,
                Team = team,
                ClassId = classId,
                Name = name,
                Position = spawn,
                Angle = team == 0 ? 45 : 225,
                Energy = (float)(double)Model.Find("Classes", classId)["Energy"],
                WeaponId = 2 * id + 1,
                SpecialWeaponId = 2 * id + 2,
            };
        }

        public void Ready()
        {
            if (mercenaries == null)
            {
                return;
            }

            readyCount++;
            if (readyCount == 1)
            {
                session.SendReliable(Packets.GameInfo(2, (byte)mercenaries.Length, IsPlayer ? UserMercenaryId : -1));
                foreach (Packets.Mercenary mercenary in mercenaries)
                {
                    session.SendReliable(Packets.MercenaryIn(mercenary));
                }
                bool deployPath = gameMode == GameMode.Survival && gameUserMode != GameUserMode.Observer;
                session.SendReliable(Packets.MatchmakingComplete(StartSeconds, deployPath, new Point(2, 0, 2), new Point(21, 0, 21), 3, 5));
            }
            else if (readyCount == 2)
            {
                new Thread(Play) { IsBackground = true, Name = "GameServer.Match" }.Start();
            }
        }

        public void Deploy(Point position)
        {
            if (IsPlayer)
            {
                session.SendReliable(Packets.DeploymentPosition(UserMercenaryId, position));
            }
        }

        private void Play()
        {
            Thread.Sleep(StartSeconds * 1000);
            session.SendReliable(Packets.GameStart(0, mercenaries));
            session.SendReliable(Packets.GameResume());
            session.Log("game started");

            Packets.Mercenary bot = mercenaries[1];
            Point centre = bot.Position;
            for (int tick = 1; tick <= MatchSeconds * TicksPerSecond && !session.Closed; tick++)
            {
                float turn = tick * 0.2f;
                var position = new Point(centre.X + 1.5f * MathF.Cos(turn), 0, centre.Z + 1.5f * MathF.Sin(turn));
                bot.Speed = position - bot.Position;
                bot.Position = position;
                bot.Angle = bot.Speed.Angle();

                foreach (Packets.Mercenary mercenary in mercenaries)
                {
                    session.SendUnreliable(Packets.MercenaryUpdate(tick, mercenary));
                }
                if (tick == TicksPerSecond && gameMode == GameMode.Supply)
                {
                    session.SendReliable(Packets.SupplyTeamItemCountUpdate(0, 1, 8));
                }
                Thread.Sleep(1000 / TicksPerSecond);
            }

            if (!session.Closed)
            {
                session.SendReliable(Packets.GameEnd(WebService.Json(Result()), string.Empty, 0, MatchSeconds));
                session.Log("game ended");
            }
        }

        /// <summary>
        /// Team 0 wins. A player's row is applied to their record; bots have user id 0.
        /// </summary>
        private GameResultResponse Result()
        {
            var results = mercenaries.Select(mercenary =>
            {
                int gameResult = mercenary.Team == 0 ? (int)GameResult.Win : (int)GameResult.Lose;
                if (IsPlayer && mercenary.Id == UserMercenaryId)
                {
                    lock (session.Server.Players.Sync)
                    {
                        return session.Server.Players.ApplyMatchResult(player, mercenary.ClassId, mercenary.Team, gameResult);
                    }
                }
                return new UserGameResultResponseData
                {
                    UserId = 0,
                    ClassId = mercenary.ClassId,
                    UserName = mercenary.Name,
                    UserLevel = 1,
                    GameResult = gameResult,
                    TeamIndex = mercenary.Team,
                    TeamRank = mercenary.Team + 1,
                    MercenaryRank = mercenary.Team + 1,
                    Mercenaries = new MercenaryMedalData[0],
                    Rewards = new RewardData[0],
                    UserUpdateData = new UserUpdateData { VictoryRewardDate = string.Empty },
                };
            });
            return new GameResultResponse { Results = results.ToArray() };
        }
    }
}
