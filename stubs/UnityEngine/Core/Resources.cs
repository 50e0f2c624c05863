// Stand-in for Unity's Resources: loads assets from the "Resources" folder beside the running program
// (AppContext.BaseDirectory/Resources; the build copies src/Resources there).
//
// Asset form: one JSON file per asset, "<path>.json" (Resources.Load("Data/Admin/AdminModel") reads
// Resources/Data/Admin/AdminModel.json; names match without regard to case if the exact name is missing).
//
// 1. A data asset (a ScriptableObject, or any other engine object type):
//      {"type": "Full.Type.Name", "fields": { "someField": 3, "someList": [1, 2], "nested": {"a": "b"} }}
//    The fields are filled with JsonUtility's rules (public or [SerializeField] fields; not properties). For a type
//    of the engine stand-in itself (UnityEngine.*, TMPro.*, ...) a key may also name a public settable property.
//
// 2. A prefab: a tree of game objects, each
//      {"name": "X", "active": true, "layer": 0, "tag": "Untagged",
//       "components": [ {"type": "Full.Type.Name", "enabled": true, "fields": {...}} ],
//       "children": [ ...same form... ]}
//    Only "name" is required. Every object has a Transform; list {"type": "UnityEngine.RectTransform", ...} to get a
//    RectTransform. Transform fields are its properties: "localPosition", "localEulerAngles", "localScale", and for a
//    RectTransform also "anchoredPosition", "sizeDelta", "anchorMin", "anchorMax" (vectors as {"x":0,"y":0,"z":0}).
//
// A field that holds an engine object (GameObject, a component, an asset) is written as
//      {"ref": "Child/Sub", "component": "Full.Type.Name"}  an object inside the same prefab: the path is relative to
//                                                           the prefab root ("" = the root); "component" is optional
//                                                           (default: the field's type)
//      {"asset": "Path/In/Resources"}                       another asset, loaded with Resources.Load
//      null                                                 nothing
//
// Types are found by full name across all loaded assemblies. A missing path loads as null. A loaded asset is kept and
// the same object is returned on the next load; a prefab is an asset (not in any scene, no messages): Instantiate it.
//
// Example, Resources/Prefabs/Example.json:
//      {"name": "Example",
//       "components": [{"type": "Game.ExampleView", "fields": {"label": {"ref": "Label"}, "speed": 2.5,
//                                                              "config": {"asset": "Data/ExampleConfig"}}}],
//       "children": [{"name": "Label", "active": false, "components": [{"type": "UnityEngine.RectTransform",
//                     "fields": {"sizeDelta": {"x": 200, "y": 40}}}]}]}
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            var asset = LoadAsset(path);
            return asset == null ? null : Pick(asset, systemTypeInstance);
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest(Load(path, type));

        // The asset itself if it has the type; for a prefab, its root or the root's component of that type.
        internal static Object Pick(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset))
            {
                return asset;
            }
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            return null;
        }

        internal static Type FindType(string fullName)
        {
            lock (s_Types)
            {
                if (s_Types.TryGetValue(fullName, out var cached))
                {
                    return cached;
                }
                Type found = null;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    found = assembly.GetType(fullName);
                    if (found != null)
                    {
                        break;
                    }
                }
                if (found == null)
                {
                    Debug.LogError("Resources: no type named '" + fullName + "'");
                }
                s_Types[fullName] = found;
                return found;
            }
        }

        internal static void Reset()
        {
            s_Loaded.Clear();
        }

        private static Object LoadAsset(string path)
        {
            path = path.Replace('\\', '/').Trim('/');
            if (s_Loaded.TryGetValue(path, out var loaded) && loaded)
            {
                return loaded;
            }
            var file = FindFile(path + ".json");
            if (file == null)
            {
                return null;
            }
            var json = JObject.Parse(File.ReadAllText(file));
            var name = Path.GetFileName(path);
            var asset = json["type"] != null ? LoadDataAsset(json, name) : LoadPrefab(json);
            if (asset != null)
            {
                s_Loaded[path] = asset;
            }
            return asset;
        }

        private static Object LoadDataAsset(JObject json, string name)
        {
            var type = FindType((string)json["type"]);
            if (type == null)
            {
                return null;
            }
            var asset = (Object)Cloner.CreateInstance(type);
            asset.name = (string)json["name"] ?? name;
            FillFields(asset, json["fields"] as JObject);
            if (asset is ScriptableObject so)
            {
                Engine.ScriptableObjectCreated(so);
            }
            return asset;
        }

        private static GameObject LoadPrefab(JObject json)
        {
            var fills = new List<KeyValuePair<object, JObject>>();
            var root = BuildObject(json, null, fills);
            var previous = ObjectReferenceConverter.s_PrefabRoot;
            ObjectReferenceConverter.s_PrefabRoot = root;
            try
            {
                foreach (var fill in fills)
                {
                    FillFields(fill.Key, fill.Value);
                }
            }
            finally
            {
                ObjectReferenceConverter.s_PrefabRoot = previous;
            }
            return root;
        }

        private static GameObject BuildObject(JObject json, Transform parent, List<KeyValuePair<object, JObject>> fills)
        {
            var go = new GameObject((string)json["name"] ?? "GameObject", true, false);
            go.m_ActiveSelf = (bool?)json["active"] ?? true;
            go.layer = (int?)json["layer"] ?? 0;
            go.tag = (string)json["tag"];
            if (parent != null)
            {
                go.transform.m_Parent = parent;
                parent.m_Children.Add(go.transform);
            }
            if (json["components"] is JArray components)
            {
                foreach (JObject entry in components)
                {
                    var type = FindType((string)entry["type"]);
                    if (type == null)
                    {
                        continue;
                    }
                    Component component;
                    if (type == typeof(RectTransform) || type == typeof(Transform))
                    {
                        if (type == typeof(RectTransform) && !(go.transform is RectTransform))
                        {
                            go.ReplaceTransform(new RectTransform());
                        }
                        component = go.transform;
                    }
                    else
                    {
                        component = (Component)Activator.CreateInstance(type, true);
                        component.m_GameObject = go;
                        go.m_Components.Add(component);
                    }
                    if (component is Behaviour behaviour)
                    {
                        behaviour.m_Enabled = (bool?)entry["enabled"] ?? true;
                    }
                    if (entry["fields"] is JObject fields)
                    {
                        fills.Add(new KeyValuePair<object, JObject>(component, fields));
                    }
                }
            }
            if (json["children"] is JArray children)
            {
                foreach (JObject child in children)
                {
                    BuildObject(child, go.transform, fills);
                }
            }
            return go;
        }

        // Sets serialized fields by name; for the engine stand-in's own types also public settable properties.
        private static void FillFields(object target, JObject fields)
        {
            if (fields == null)
            {
                return;
            }
            var type = target.GetType();
            var serialized = Cloner.SerializedFields(type);
            foreach (var pair in fields)
            {
                try
                {
                    var field = serialized.Find(f => f.Name == pair.Key);
                    if (field != null)
                    {
                        field.SetValue(target, pair.Value.ToObject(field.FieldType, UnityJson.Serializer));
                        continue;
                    }
                    var property = type.Assembly == typeof(Object).Assembly ? type.GetProperty(pair.Key, BindingFlags.Instance | BindingFlags.Public) : null;
                    if (property != null && property.CanWrite)
                    {
                        property.SetValue(target, pair.Value.ToObject(property.PropertyType, UnityJson.Serializer));
                        continue;
                    }
                    Debug.LogWarning("Resources: " + type.FullName + " has no serialized field '" + pair.Key + "'");
                }
                catch (Exception e)
                {
                    Debug.LogError("Resources: cannot set " + type.FullName + "." + pair.Key + ": " + e.Message);
                }
            }
        }

        // The file at the relative path, matching names without regard to case if the exact path is missing.
        private static string FindFile(string relativePath)
        {
            var exact = Path.Combine(Root, relativePath);
            if (File.Exists(exact))
            {
                return exact;
            }
            var current = Root;
            var parts = relativePath.Split('/');
            for (var i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(current))
                {
                    return null;
                }
                var entries = i == parts.Length - 1 ? Directory.GetFiles(current) : Directory.GetDirectories(current);
                var match = Array.Find(entries, e => string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase));
                if (match == null)
                {
                    return null;
                }
                current = match;
            }
            return current;
        }
    }
}
