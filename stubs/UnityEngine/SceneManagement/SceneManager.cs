// Stand-in for Unity's SceneManagement: the loaded scenes and their root objects, loading, unloading and the scene events.
// Scene 0 is loaded at start, empty, and active (the Player builds its objects).
// Build settings: scene names by build index come from Resources/Scenes/BuildSettings.json, a JSON array of names
// (["Main", "Game"]); without it scene 0 is "Main", a scene loaded by a new name gets the next index and a scene
// loaded by an unknown index is named "Scene<index>".
// Scene content: loading a scene named N instantiates the prefab Resources/Scenes/N.json (the Resources prefab form)
// as a root object of that scene, named as in the file; without the file the scene is empty.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        internal SceneManager.SceneData Data => SceneManager.Get(m_Handle);

        public string name => Data?.Name;

        public int buildIndex => Data?.BuildIndex ?? -1;

        public bool isLoaded => Data != null && Data.Loaded;

        public GameObject[] GetRootGameObjects()
        {
            // A scene with no data gives an empty array here; Unity throws an ArgumentException
            // for a scene that is invalid or not loaded.
            var data = Data;
            if (data == null)
            {
                return new GameObject[0];
            }
            var roots = new GameObject[data.Roots.Count];
            for (var i = 0; i < roots.Length; i++)
            {
                roots[i] = data.Roots[i].gameObject;
            }
            return roots;
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;

        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;

        public bool Equals(Scene other) => m_Handle == other.m_Handle;

        public override bool Equals(object other) => other is Scene s && Equals(s);

        public override int GetHashCode() => m_Handle;

        public override string ToString() => name ?? "(invalid scene)";
    }

    public class SceneManager
    {
        internal sealed class SceneData
        {
            internal int Handle;
            internal string Name;
            internal string Path;
            internal int BuildIndex;
            internal bool Loaded;
            internal readonly List<Transform> Roots = new List<Transform>();
        }

        private static readonly List<SceneData> s_Scenes = new List<SceneData>();
        private static readonly Dictionary<int, SceneData> s_ByHandle = new Dictionary<int, SceneData>();
        private static List<string> s_BuildScenes;
        private static readonly List<Transform> s_NoScene = new List<Transform>();
        private static SceneData s_DontDestroyOnLoad;
        private static SceneData s_Active;
        private static int s_NextHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount
        {
            get
            {
                EnsureStarted();
                return s_Scenes.Count;
            }
        }

        public static Scene GetActiveScene()
        {
            EnsureStarted();
            return ToScene(s_Active);
        }

        public static bool SetActiveScene(Scene scene)
        {
            var data = scene.Data;
            if (data == null || !data.Loaded || data == s_DontDestroyOnLoad)
            {
                return false;
            }
            var previous = ToScene(s_Active);
            s_Active = data;
            if (previous != scene)
            {
                activeSceneChanged?.Invoke(previous, scene);
            }
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            EnsureStarted();
            return ToScene(s_Scenes[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            EnsureStarted();
            return ToScene(s_Scenes.Find(s => s.Name == name || s.Path == name));
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            EnsureStarted();
            return ToScene(s_Scenes.Find(s => s.BuildIndex == buildIndex));
        }

        /// <summary>
        /// Unity logs an error and returns null for a name not in the build settings; this stub
        /// adds the name and loads it.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => LoadSceneAsync(BuildIndexOf(sceneName), mode);

        // Reaches progress 0.9 on the next frame, then loads once allowSceneActivation is true.
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            EnsureStarted();
            return new AsyncOperation(op =>
            {
                if (op.progress < 0.9f)
                {
                    op.progress = 0.9f;
                    return false;
                }
                if (!op.allowSceneActivation)
                {
                    return false;
                }
                Load(sceneBuildIndex, mode);
                return true;
            });
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var data = scene.Data;
            return new AsyncOperation(op =>
            {
                Unload(data);
                return true;
            });
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            var data = scene.Data;
            // A child object or an invalid scene is ignored silently here; Unity throws an
            // ArgumentException for either.
            if (data == null || go.transform.m_Parent != null)
            {
                return;
            }
            Roots(go.m_Scene).Remove(go.transform);
            go.m_Scene = scene;
            data.Roots.Add(go.transform);
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            EnsureStarted();
            MoveGameObjectToScene(root, ToScene(s_DontDestroyOnLoad));
        }

        internal static SceneData Get(int handle) => handle != 0 && s_ByHandle.TryGetValue(handle, out var data) ? data : null;

        internal static List<Transform> Roots(Scene scene) => Get(scene.m_Handle)?.Roots ?? s_NoScene;

        // Root objects of the loaded scenes and of the DontDestroyOnLoad scene.
        internal static List<GameObject> AllRootObjects(bool includeUnloaded = false)
        {
            EnsureStarted();
            var roots = new List<GameObject>();
            var scenes = new List<SceneData>(s_Scenes) { s_DontDestroyOnLoad };
            foreach (var scene in scenes)
            {
                foreach (var t in scene.Roots)
                {
                    roots.Add(t.gameObject);
                }
            }
            return roots;
        }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_ByHandle.Clear();
            s_Active = null;
            s_DontDestroyOnLoad = null;
            s_NoScene.Clear();
            s_BuildScenes = null;
        }

        private static void EnsureStarted()
        {
            if (s_Active != null)
            {
                return;
            }
            if (s_BuildScenes == null)
            {
                var file = System.IO.Path.Combine(Resources.Root, "Scenes", "BuildSettings.json");
                s_BuildScenes = System.IO.File.Exists(file)
                    ? Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(System.IO.File.ReadAllText(file))
                    : new List<string> { "Main" };
            }
            s_DontDestroyOnLoad = NewScene("DontDestroyOnLoad", -1);
            s_Active = NewScene(s_BuildScenes[0], 0);
            s_Scenes.Add(s_Active);
        }

        private static SceneData NewScene(string name, int buildIndex)
        {
            var data = new SceneData
            {
                Handle = ++s_NextHandle,
                Name = name,
                Path = "Assets/Scenes/" + name + ".unity",
                BuildIndex = buildIndex,
                Loaded = true
            };
            s_ByHandle[data.Handle] = data;
            return data;
        }

        // Scenes are known by the names they were loaded with; a new name gets the next build index.
        private static int BuildIndexOf(string sceneName)
        {
            EnsureStarted();
            var index = s_BuildScenes.IndexOf(sceneName);
            if (index < 0)
            {
                s_BuildScenes.Add(sceneName);
                index = s_BuildScenes.Count - 1;
            }
            return index;
        }

        private static void Load(int buildIndex, LoadSceneMode mode)
        {
            EnsureStarted();
            while (s_BuildScenes.Count <= buildIndex)
            {
                s_BuildScenes.Add("Scene" + s_BuildScenes.Count);
            }
            var data = NewScene(s_BuildScenes[buildIndex], buildIndex);
            if (mode == LoadSceneMode.Single)
            {
                foreach (var old in s_Scenes.ToArray())
                {
                    Unload(old, true);
                }
            }
            s_Scenes.Add(data);
            var content = Resources.Load<GameObject>("Scenes/" + data.Name);
            if (content != null)
            {
                var active = s_Active;
                s_Active = data;
                Object.Instantiate(content).name = content.name;
                s_Active = active;
            }
            if (mode == LoadSceneMode.Single)
            {
                SetActiveScene(ToScene(data));
            }
            sceneLoaded?.Invoke(ToScene(data), mode);
        }

        private static void Unload(SceneData data, bool force = false)
        {
            if (data == null || !data.Loaded || (!force && s_Scenes.Count <= 1))
            {
                return;
            }
            foreach (var root in data.Roots.ToArray())
            {
                Object.DestroyImmediate(root.gameObject);
            }
            data.Loaded = false;
            s_Scenes.Remove(data);
            if (s_Active == data && s_Scenes.Count > 0)
            {
                s_Active = s_Scenes[0];
            }
        }

        private static Scene ToScene(SceneData data) => new Scene { m_Handle = data?.Handle ?? 0 };
    }
}
