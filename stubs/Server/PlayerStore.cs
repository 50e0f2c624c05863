// Stand-in for the game's web service: the in-memory player records and what the routes do to them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Pellabex.Outpost.Model.Net;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Server
{
    /// <summary>
    /// A refused request: the web service answers Status with Message as a plain text body.
    /// </summary>
    public class RouteException : Exception
    {
        public int Status { get; }

        public RouteException(int status, string message) : base(message)
        {
            Status = status;
        }
    }

    /// <summary>
    /// Players live only while the server runs. A reward with an empty UnlockEndDate has not been
    /// started; one whose UnlockEndDate has passed can be opened. Dates are ISO 8601 UTC.
    /// </summary>
    public class PlayerStore
    {
        private readonly object sync = new object();
        private readonly JsonObject template;
        private readonly ModelData model;
        private readonly Dictionary<uint, UserAuthResponse> players = new Dictionary<uint, UserAuthResponse>();
        private readonly Random random = new Random(1);
        private uint nextUserId = 1;
        private uint nextMercenaryId = 1;
        private uint nextRewardId = 1;

        public object Sync => sync;

        /// <summary>
        /// The push notification token that each player's device sent last, by player id.
        /// </summary>
        public Dictionary<uint, string> NotificationTokens { get; } = new Dictionary<uint, string>();

        /// <summary>
        /// The player that last signed in, for requests that name nobody.
        /// </summary>
        public UserAuthResponse Current { get; private set; }

        public PlayerStore(string templatePath, ModelData model)
        {
            template = JsonNode.Parse(File.ReadAllText(templatePath)).AsObject();
            this.model = model;
        }

        public static string Date(DateTime utc)
        {
            return utc.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture);
        }

        private static DateTime ParseDate(string date)
        {
            return DateTime.Parse(date, null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
        }

        public UserAuthResponse Get(uint id)
        {
            return players.TryGetValue(id, out UserAuthResponse player) ? player : null;
        }

        public UserAuthResponse Find(Func<UserAuthResponse, bool> match)
        {
            return players.Values.FirstOrDefault(match);
        }

        public UserAuthResponse SignIn(UserAuthResponse player)
        {
            Current = player;
            return player;
        }

        public UserAuthResponse Create(uint id, string uid, string platformUserId, string platformUserName)
        {
            var player = new UserAuthResponse
            {
                Id = id != 0 ? id : nextUserId,
                Uid = string.IsNullOrEmpty(uid) ? Guid.NewGuid().ToString("N") : uid,
                Token = Guid.NewGuid().ToString("N"),
                Name = (string)template["Name"],
                SoftCurrency = (uint)template["SoftCurrency"],
                HardCurrency = (uint)template["HardCurrency"],
                PlatformUserId = platformUserId ?? string.Empty,
                PlatformUserName = platformUserName ?? string.Empty,
                Xp = (uint)template["Xp"],
                Level = (uint)template["Level"],
                Elo = (uint)template["Elo"],
                ArenaIndex = (uint)template["ArenaIndex"],
                TutorialComplete = (bool)template["TutorialComplete"],
                VictoryRewardPoints = (uint)template["VictoryRewardPoints"],
                VictoryRewardDate = string.Empty,
                Medals = (uint)template["Medals"],
            };
            nextUserId = Math.Max(nextUserId, player.Id + 1);
            player.PublicId = $"P{player.Id:D6}";
            player.Name = $"{player.Name}{player.Id}";

            player.Mercenaries = template["Mercenaries"].AsArray().Select(m => new MercenaryData
            {
                Id = nextMercenaryId++,
                ClassId = (string)m["ClassId"],
                Xp = (uint)m["Xp"],
                Level = (uint)m["Level"],
                Medals = (uint)m["Medals"],
            }).ToArray();

            player.Rewards = template["Rewards"].AsArray().Select(r => NewReward(player, (string)r["RewardId"], (string)r["Type"], (int)r["UnlockSeconds"])).ToArray();

            players[player.Id] = player;
            return player;
        }

        private RewardData NewReward(UserAuthResponse player, string rewardId, string type, int unlockSeconds)
        {
            return new RewardData
            {
                Id = nextRewardId++,
                RewardId = rewardId,
                Type = type,
                UnlockEndDate = unlockSeconds < 0 ? string.Empty : Date(DateTime.UtcNow.AddSeconds(unlockSeconds)),
                UserLevel = player.Level,
            };
        }

        private RewardData FindReward(UserAuthResponse player, uint id)
        {
            return player.Rewards.FirstOrDefault(r => r.Id == id) ?? throw new RouteException(404, $"reward {id} not found");
        }

        private double RemainingSeconds(RewardData reward)
        {
            if (string.IsNullOrEmpty(reward.UnlockEndDate))
            {
                return (double?)model.Reward(reward.RewardId)?["UnlockTime"] ?? 0;
            }
            return Math.Max(0, (ParseDate(reward.UnlockEndDate) - DateTime.UtcNow).TotalSeconds);
        }

        public RewardUnlockResponse Unlock(UserAuthResponse player, uint id)
        {
            RewardData reward = FindReward(player, id);
            if (!string.IsNullOrEmpty(reward.UnlockEndDate))
            {
                throw new RouteException(409, $"reward {id} is already unlocking");
            }
            if (player.Rewards.Any(r => r.Type == reward.Type && r != reward && !string.IsNullOrEmpty(r.UnlockEndDate) && RemainingSeconds(r) > 0))
            {
                throw new RouteException(409, "another reward is unlocking");
            }
            reward.UnlockEndDate = Date(DateTime.UtcNow.AddSeconds(RemainingSeconds(reward)));
            return new RewardUnlockResponse { Reward = reward };
        }

        /// <summary>
        /// One hard currency for each started 600 seconds left, as the game's Reward counts it.
        /// </summary>
        public uint ForceCost(UserAuthResponse player, uint id)
        {
            return (uint)Math.Ceiling(RemainingSeconds(FindReward(player, id)) / 600);
        }

        public RewardForceResponse Force(UserAuthResponse player, uint id)
        {
            uint cost = ForceCost(player, id);
            if (player.HardCurrency < cost)
            {
                throw new RouteException(402, $"reward {id} costs {cost}, player has {player.HardCurrency}");
            }
            player.HardCurrency -= cost;
            RewardData reward = FindReward(player, id);
            var response = new RewardForceResponse { HardCurrencyCost = cost, RewardId = id };
            response.RewardContent = Grant(player, reward, out response.UserUpdateData, out response.MercenaryUpdateData);
            response.UserUpdateData.UpdateHardCurrency = true;
            response.UserUpdateData.HardCurrency = player.HardCurrency;
            return response;
        }

        public RewardOpenResponse Open(UserAuthResponse player, uint id)
        {
            RewardData reward = FindReward(player, id);
            if (string.IsNullOrEmpty(reward.UnlockEndDate) || RemainingSeconds(reward) > 0)
            {
                throw new RouteException(409, $"reward {id} is still locked");
            }
            var response = new RewardOpenResponse { RewardId = id };
            response.RewardContent = Grant(player, reward, out response.UserUpdateData, out response.MercenaryUpdateData);
            if (reward.Type == "free")
            {
                JsonObject free = model.RewardOfType("free");
                response.FreeReward = NewReward(player, (string)free["Id"], "free", (int)free["UnlockTime"]);
                player.Rewards = player.Rewards.Append(response.FreeReward).ToArray();
            }
            if (reward.Type == "victory")
            {
                player.VictoryRewardDate = Date(DateTime.UtcNow);
                response.UserUpdateData.UpdateVictoryRewardDate = true;
                response.UserUpdateData.VictoryRewardDate = player.VictoryRewardDate;
            }
            return response;
        }

        /// <summary>
        /// Removes the reward and gives its content: currencies between the reward's bounds for the
        /// player's arena, and cards of one or two classes of the reward's rarities.
        /// </summary>
        private RewardContentData Grant(UserAuthResponse player, RewardData reward, out UserUpdateData userUpdate, out MercenaryData[] mercenaryUpdate)
        {
            player.Rewards = player.Rewards.Where(r => r != reward).ToArray();

            JsonObject cmReward = model.Reward(reward.RewardId);
            uint arena = player.ArenaIndex;
            uint minSoft = ModelData.Scaled(cmReward?["MinSoftCurrency"], arena);
            uint maxSoft = Math.Max(minSoft, ModelData.Scaled(cmReward?["MaxSoftCurrency"], arena));
            var content = new RewardContentData
            {
                SoftCurrency = (uint)random.Next((int)minSoft, (int)maxSoft + 1),
                HardCurrency = ModelData.Scaled(cmReward?["HardCurrency"], arena),
            };

            var rarities = cmReward?["ClassRarityIds"]?.AsArray().Select(r => (string)r).ToList() ?? new List<string>();
            var classes = model.All("Classes").Where(c => rarities.Contains((string)c["ClassRarityId"])).Select(c => (string)c["Id"]).ToList();
            uint maxXp = Math.Max(1, ModelData.Scaled(cmReward?["MaxMercenaryXp"], arena));
            var cards = new List<RewardMercenaryData>();
            var updates = new List<MercenaryData>();
            for (int i = 0; i < Math.Min(2, classes.Count); i++)
            {
                string classId = classes[random.Next(classes.Count)];
                if (cards.Any(c => c.ClassId == classId))
                {
                    continue;
                }
                var card = new RewardMercenaryData { ClassId = classId, Xp = (uint)random.Next(1, (int)maxXp + 1) };
                MercenaryData mercenary = player.Mercenaries.FirstOrDefault(m => m.ClassId == classId);
                if (mercenary == null)
                {
                    card.IsNew = true;
                    mercenary = new MercenaryData { Id = nextMercenaryId++, ClassId = classId, Level = 1 };
                    player.Mercenaries = player.Mercenaries.Append(mercenary).ToArray();
                }
                mercenary.Xp += card.Xp;
                cards.Add(card);
                updates.Add(mercenary);
            }
            content.Mercenaries = cards.ToArray();
            mercenaryUpdate = updates.ToArray();

            player.SoftCurrency += content.SoftCurrency;
            player.HardCurrency += content.HardCurrency;
            userUpdate = new UserUpdateData
            {
                UpdateSoftCurrency = true,
                SoftCurrency = player.SoftCurrency,
                UpdateHardCurrency = true,
                HardCurrency = player.HardCurrency,
                VictoryRewardDate = string.Empty,
            };
            return content;
        }

        /// <summary>
        /// The class rarity's LevelXps[level] is the card count a mercenary needs to reach the next
        /// level; UpgradeSoftCurrencyCosts[level - 1] is the price.
        /// </summary>
        public MercenaryUpgradeResponse Upgrade(UserAuthResponse player, uint mercenaryId)
        {
            MercenaryData mercenary = player.Mercenaries.FirstOrDefault(m => m.Id == mercenaryId) ?? throw new RouteException(404, $"mercenary {mercenaryId} not found");
            JsonObject rarity = model.ClassRarityOf(mercenary.ClassId) ?? throw new RouteException(404, $"class {mercenary.ClassId} not found");
            JsonArray levelXps = rarity["LevelXps"].AsArray();
            JsonArray costs = rarity["UpgradeSoftCurrencyCosts"].AsArray();
            if (mercenary.Level >= levelXps.Count || mercenary.Level > costs.Count || mercenary.Xp < (uint)levelXps[(int)mercenary.Level])
            {
                throw new RouteException(409, $"mercenary {mercenaryId} is not upgradable");
            }
            uint cost = (uint)costs[(int)mercenary.Level - 1];
            if (player.SoftCurrency < cost)
            {
                throw new RouteException(402, $"upgrade costs {cost}, player has {player.SoftCurrency}");
            }
            player.SoftCurrency -= cost;
            mercenary.Level++;
            return new MercenaryUpgradeResponse
            {
                SoftCurrencyCost = cost,
                Mercenary = mercenary,
                UserUpdateData = new UserUpdateData { UpdateSoftCurrency = true, SoftCurrency = player.SoftCurrency, VictoryRewardDate = string.Empty },
            };
        }

        /// <summary>
        /// A finished match: currency, xp, medals and a victory point; a win also brings a default
        /// chest while fewer than four are held, and the tenth victory point a victory chest.
        /// gameResult follows GameResult (1 = Win, 2 = Lose, 3 = Draw).
        /// </summary>
        public UserGameResultResponseData ApplyMatchResult(UserAuthResponse player, string classId, byte teamIndex, int gameResult)
        {
            bool win = gameResult == 1;
            uint soft = win ? 30u : 10u;
            int medals = win ? 5 : gameResult == 2 ? -2 : 0;
            var rewards = new List<RewardData>();

            player.SoftCurrency += soft;
            player.Xp += win ? 20u : 5u;
            player.Level = model.UserLevelForXp(player.Xp);
            player.Medals = (uint)Math.Max(0, player.Medals + medals);
            MercenaryData mercenary = player.Mercenaries.FirstOrDefault(m => m.ClassId == classId);
            if (mercenary != null)
            {
                mercenary.Medals = (uint)Math.Max(0, mercenary.Medals + medals);
            }

            uint points = win ? 1u : 0u;
            player.VictoryRewardPoints += points;
            if (player.VictoryRewardPoints >= 10 && !player.Rewards.Any(r => r.Type == "victory"))
            {
                rewards.Add(NewReward(player, (string)model.RewardOfType("victory")["Id"], "victory", 0));
                player.VictoryRewardPoints = 0;
            }
            if (win && player.Rewards.Count(r => r.Type == "default") < 4)
            {
                rewards.Add(NewReward(player, (string)model.RewardOfType("default")["Id"], "default", -1));
            }
            player.Rewards = player.Rewards.Concat(rewards).ToArray();

            return new UserGameResultResponseData
            {
                UserId = player.Id,
                ClassId = classId,
                UserName = player.Name,
                UserLevel = player.Level,
                UserMedals = player.Medals,
                GameResult = gameResult,
                Score = win ? 10u : 2u,
                MVP = win,
                TeamIndex = teamIndex,
                MercenaryIndex = 0,
                TeamRank = win ? 1 : 2,
                MercenaryRank = win ? 1 : 2,
                MedalIncrement = medals,
                VictoryRewardPointIncrement = points,
                SoftCurrencyIncrement = soft,
                Mercenaries = mercenary == null ? new MercenaryMedalData[0] : new[] { new MercenaryMedalData { ClassId = classId, Medals = mercenary.Medals, MedalChange = medals } },
                Rewards = rewards.ToArray(),
                UserUpdateData = new UserUpdateData
                {
                    UpdateXp = true, Xp = player.Xp,
                    UpdateLevel = true, Level = player.Level,
                    UpdateSoftCurrency = true, SoftCurrency = player.SoftCurrency,
                    UpdateMedals = true, Medals = player.Medals,
                    UpdateVictoryRewardPoints = true, VictoryRewardPoints = player.VictoryRewardPoints,
                    VictoryRewardDate = string.Empty,
                },
            };
        }
    }
}
