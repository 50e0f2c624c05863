// Stand-in for the game's web service: the model (data/model.json) served by model/{Version}, and its look-ups.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Pellabex.Server
{
    /// <summary>
    /// Served as it is written: references are ids (WeaponId, ProjectileId, ...) that the game's
    /// ConfigModel.PostProcess resolves. Arenas also name their maps (MatchmakingMap, SupplyMap,
    /// SurvivalMap) for the game server's LevelInfo.
    /// </summary>
    public class ModelData
    {
        private readonly JsonObject raw;

        public string Json { get; }

        public ModelData(string path)
        {
            Json = File.ReadAllText(path);
            raw = JsonNode.Parse(Json).AsObject();
        }

        public JsonObject Find(string collection, string id)
        {
            return raw[collection]?.AsArray().OfType<JsonObject>().FirstOrDefault(o => (string)o["Id"] == id);
        }

        public IEnumerable<JsonObject> All(string collection)
        {
            return raw[collection]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();
        }

        public JsonObject Reward(string rewardId)
        {
            return Find("Rewards", rewardId);
        }

        public JsonObject RewardOfType(string type)
        {
            return All("Rewards").FirstOrDefault(r => (string)r["Type"] == type);
        }

        public JsonObject Arena(uint index)
        {
            return All("Arenas").FirstOrDefault(a => (uint)a["Index"] == index) ?? All("Arenas").First();
        }

        public JsonObject ClassRarityOf(string classId)
        {
            return Find("ClassRarities", (string)Find("Classes", classId)?["ClassRarityId"] ?? string.Empty);
        }

        /// <summary>
        /// A value scaled by arena (CMScaledValue): Base + PerArena * arenaIndex.
        /// </summary>
        public static uint Scaled(JsonNode value, uint arenaIndex)
        {
            if (value == null)
            {
                return 0;
            }
            return (uint)Math.Max(0, (double)value["Base"] + (double)value["PerArena"] * arenaIndex);
        }

        /// <summary>
        /// Highest user level whose LevelXp the given xp reaches.
        /// </summary>
        public uint UserLevelForXp(uint xp)
        {
            uint level = 1;
            foreach (JsonObject userLevel in All("UserLevels"))
            {
                if (xp >= (uint)userLevel["LevelXp"])
                {
                    level = Math.Max(level, (uint)userLevel["Level"]);
                }
            }
            return level;
        }
    }
}
