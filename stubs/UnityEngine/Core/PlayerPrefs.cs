// Stand-in for Unity's PlayerPrefs: int, float and string values by key, kept in PlayerPrefs.json under
// Application.persistentDataPath (read at first use, written by Save and at Application.Quit).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_Values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (var pair in JObject.Parse(File.ReadAllText(FilePath)))
                        {
                            switch (pair.Value.Type)
                            {
                                case JTokenType.Integer:
                                    s_Values[pair.Key] = (int)pair.Value;
                                    break;
                                case JTokenType.Float:
                                    // Floats read from the file are kept, but this stub has no
                                    // GetFloat, SetFloat or DeleteAll, which Unity's PlayerPrefs
                                    // provides.
                                    s_Values[pair.Key] = (float)pair.Value;
                                    break;
                                default:
                                    s_Values[pair.Key] = (string)pair.Value;
                                    break;
                            }
                        }
                    }
                }
                return s_Values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;

        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void SetString(string key, string value) => Values[key] = value ?? string.Empty;

        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            var json = new JObject();
            foreach (var pair in Values)
            {
                json[pair.Key] = JToken.FromObject(pair.Value);
            }
            File.WriteAllText(FilePath, json.ToString(Formatting.Indented));
        }
    }
}
