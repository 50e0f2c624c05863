// Stand-in for the game's web service: the model (data/model.json) as served by model/{Version}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Pellabex.Server
{
    /// <summary>
    /// The data file names its references by id (WeaponId, ProjectileId, ...). The served body keeps
    /// those ids and also carries each referenced object in the field without the "Id" suffix
    /// (Weapon, Projectile, ...), so the game's model reads either form.
    /// </summary>
    public class ModelData
    {
        private static readonly Dictionary<string, string> ReferenceCollections = new Dictionary<string, string>
        {
            { "Weapon", "Weapons" },
            { "SpecialWeapon", "Weapons" },
            { "DeployWeapon", "Weapons" },
            { "Projectile", "Projectiles" },
            { "Explosion", "Explosions" },
            { "OwnerEffect", "Effects" },
            { "TeamEffect", "Effects" },
            { "EnemyEffect", "Effects" },
            { "ExpireEffect", "Effects" },
            { "TriggerEffect", "Effects" },
            { "DamageEffect", "Effects" },
            { "SpecialDamageEffect", "Effects" },
            { "ClassRarity", "ClassRarities" },
        };

        private readonly JsonObject raw;

        public string Json { get; }

        public ModelData(string path)
        {
            raw = JsonNode.Parse(File.ReadAllText(path)).AsObject();
            JsonObject served = raw.DeepClone().AsObject();
            foreach (var collection in served.ToList())
            {
                if (collection.Value is JsonArray array)
                {
                    foreach (JsonNode item in array)
                    {
                        Expand(item, 0);
                    }
                }
            }
            Json = served.ToJsonString();
        }

        private void Expand(JsonNode node, int depth)
        {
            if (!(node is JsonObject obj) || depth > 8)
            {
                return;
            }

            foreach (var field in obj.ToList())
            {
                if (field.Key.EndsWith("Id") && field.Value is JsonValue value && value.TryGetValue(out string id) && id.Length > 0
                    && ReferenceCollections.TryGetValue(field.Key.Substring(0, field.Key.Length - 2), out string collection))
                {
                    JsonObject target = Find(collection, id);
                    if (target != null)
                    {
                        JsonObject copy = target.DeepClone().AsObject();
                        Expand(copy, depth + 1);
                        obj[field.Key.Substring(0, field.Key.Length - 2)] = copy;
                    }
                }
            }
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
        /// A value scaled by arena: Base + Increment * arenaIndex.
        /// </summary>
        public static uint Scaled(JsonNode value, uint arenaIndex)
        {
            if (value == null)
            {
                return 0;
            }
            return (uint)Math.Max(0, (double)value["Base"] + (double)value["Increment"] * arenaIndex);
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
