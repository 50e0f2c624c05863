// Stand-in for Unity's JsonUtility: hands on to Newtonsoft.Json with Unity's rules (public and [SerializeField] fields of
// serializable types, no properties, no dictionaries; ToJson writes null strings as "" and null objects as empty ones).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // FromJson<T> is declared first: the game's ReflectionUtils takes the first FromJson member and makes it generic.
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            // Parsing is done by Newtonsoft, so a top-level JSON array read into an array or list
            // type is accepted in this stub, while Unity's JsonUtility throws unless the JSON
            // represents an object.
            return JsonConvert.DeserializeObject(json, type, UnityJson.Settings);
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            var type = obj.GetType();
            if (type.IsPrimitive || obj is string || type.IsArray || (obj is IEnumerable && type.Namespace != null && type.Namespace.StartsWith("System")))
            {
                // Unity serializes the public fields of these, and they have none.
                return "{}";
            }
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, UnityJson.Settings);
        }
    }

    // Newtonsoft settings shared by JsonUtility and Resources.
    internal static class UnityJson
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Converters = { new ObjectReferenceConverter() }
        };

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);
    }

    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
            {
                contract.DefaultCreator = () => Cloner.CreateInstance(objectType);
            }
            return contract;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var properties = new List<JsonProperty>();
            var names = new HashSet<string>();
            foreach (var field in Cloner.SerializedFields(type))
            {
                if (!names.Add(field.Name))
                {
                    continue;
                }
                var property = CreateProperty(field, memberSerialization);
                property.PropertyName = field.Name;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                property.ValueProvider = new UnityValueProvider(field);
                properties.Add(property);
            }
            return properties;
        }

        // Writes what Unity writes for null: "" for a string, [] for a list or array, an empty object for a serializable class.
        private sealed class UnityValueProvider : IValueProvider
        {
            private readonly FieldInfo m_Field;

            internal UnityValueProvider(FieldInfo field)
            {
                m_Field = field;
            }

            public void SetValue(object target, object value) => m_Field.SetValue(target, value);

            public object GetValue(object target)
            {
                var value = m_Field.GetValue(target);
                if (value != null)
                {
                    return value;
                }
                var type = m_Field.FieldType;
                if (type == typeof(string))
                {
                    return string.Empty;
                }
                if (type.IsArray)
                {
                    return Array.CreateInstance(type.GetElementType(), 0);
                }
                if (typeof(Object).IsAssignableFrom(type) || !Cloner.IsSerializableType(type) || IsRecursive(type))
                {
                    return null;
                }
                return Cloner.CreateInstance(type);
            }

            private static readonly Dictionary<Type, bool> s_Recursive = new Dictionary<Type, bool>();

            // Whether the type holds itself through its serialized fields; such nulls stay null instead of looping forever.
            private static bool IsRecursive(Type type)
            {
                lock (s_Recursive)
                {
                    if (!s_Recursive.TryGetValue(type, out var recursive))
                    {
                        recursive = Reaches(type, type, new HashSet<Type>());
                        s_Recursive[type] = recursive;
                    }
                    return recursive;
                }
            }

            private static bool Reaches(Type from, Type target, HashSet<Type> seen)
            {
                foreach (var field in Cloner.SerializedFields(from))
                {
                    var type = field.FieldType;
                    if (type.IsArray || type.IsGenericType)
                    {
                        continue;
                    }
                    if (type == target || (type.IsClass && !typeof(Object).IsAssignableFrom(type) && type != typeof(string) && seen.Add(type) && Reaches(type, target, seen)))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    // Object references in JSON. JsonUtility writes {"instanceID":n}. Resources files write {"ref":"Child/Sub","component":"Type"}
    // for an object inside the prefab being loaded, or {"asset":"Path/In/Resources"} for another asset.
    internal sealed class ObjectReferenceConverter : JsonConverter
    {
        [ThreadStatic] internal static GameObject s_PrefabRoot;

        public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type != JTokenType.Object)
            {
                return null;
            }
            var asset = (string)token["asset"];
            if (asset != null)
            {
                return Resources.Load(asset, objectType);
            }
            var path = (string)token["ref"];
            if (path == null || s_PrefabRoot == null)
            {
                return null;
            }
            var target = path == string.Empty ? s_PrefabRoot.transform : s_PrefabRoot.transform.Find(path);
            if (target == null)
            {
                Debug.LogWarning("Resources: no object '" + path + "' in prefab '" + s_PrefabRoot.name + "'");
                return null;
            }
            var componentName = (string)token["component"];
            var componentType = componentName != null ? Resources.FindType(componentName) : objectType;
            return Resources.Pick(target.gameObject, componentType ?? objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("instanceID");
            writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
            writer.WriteEndObject();
        }
    }
}
